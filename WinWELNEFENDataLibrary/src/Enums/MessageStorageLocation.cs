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
        Draft = 3,

        // Other spellings used in the client, with the value of the member they name.
        DeviceOutbox = OutBox,
        SENTMESSAGE = SentItem
    }
}
