namespace WinWELNEFENDataLibrary.Enums
{
    public enum MessageType
    {
        /// <summary>
        /// SMS is 0 implicitly, so an unset type reads as SMS.
        /// </summary>
        SMS,
        MMS,

        // Other spellings used in the client: one-to-one text is SMS, group or attachment is MMS.
        COMMON = SMS,
        UnKnown = SMS,
        GroupMMS = MMS,
        GroupMessage = MMS
    };
}
