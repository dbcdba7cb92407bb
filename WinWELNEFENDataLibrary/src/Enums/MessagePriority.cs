namespace WinWELNEFENDataLibrary.Enums
{
    /// <summary>
    /// Stored as an int in Message.Priority. Null is 0, the default of a new record, and means
    /// "not set": CommandManager.UpdateMessage leaves the Priority column alone for it.
    /// </summary>
    public enum MessagePriority
    {
        Null = 0
    }
}
