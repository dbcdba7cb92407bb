namespace WinWELNEFENDataLibrary.Enums
{
    /// <summary>
    /// Other is 0, so an unset encoding is treated as Other rather than Base64.
    /// </summary>
    public enum MessageContentEncoding
    {
        Other = 0,
        Base64 = 1,
        QuotedPrintable = 2,

        // Other spellings used in the client, with the value of the member they name.
        base64 = Base64,
        // UTF-8 text carried as Base64; the body decoder has to decode it.
        UTF8 = Base64,
        ascii = Other,
        Text = Other
    }
}
