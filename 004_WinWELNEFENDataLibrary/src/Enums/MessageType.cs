namespace WinWELNEFENDataLibrary.Enums
{
    public enum MessageType
    {
        /// <summary>
        /// SMS is 0 implicitly, so an unset type reads as SMS.
        /// </summary>
        SMS,
        MMS
    };
}
