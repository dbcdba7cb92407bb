namespace WinWELNEFENDataLibrary.Enums
{
    public enum MessageStorageLocation
    {
        /// <summary>
        /// Inbox is 0, the default for an unset location.
        /// </summary>
        Inbox = 0,
        OutBox = 1,
        SentItem = 2,
        Draft = 3
    }
}
