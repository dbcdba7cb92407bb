namespace WinWELNEFENDataLibrary.Enums
{
    /// <summary>
    /// Other is 0, so an unset encoding is treated as Other rather than Base64.
    /// </summary>
    public enum MessageContentEncoding
    {
        Other = 0,
        Base64 = 1,
        QuotedPrintable = 2
    }
}
