namespace WinWELNEFENCommon.Enums
{
    /// <summary>
    /// How serious a handled exception is; ExceptionHandler picks the message box icon from it
    /// (High: error, Medium: warning, Low: information). It is never stored.
    /// </summary>
    public enum ExceptionPriority
    {
        High = 0,
        Medium = 1,
        Low = 2,

        // Other spellings used in the client, mapped onto the three levels above.
        Critical = High,
        Error = High,
        StandardError = Medium,
        MEDIUM = Medium,
        Normal = Medium,
        LowError = Low
    }
}
