namespace WinWELNEFENDataLibrary.Enums
{
    /// <summary>
    /// No explicit values, so inserting or reordering members shifts the numbers of every member
    /// after it.
    /// </summary>
    public enum EventAction
    {
        Send,
        Retrieve,
        Resend,
        Delete,
        RetreiveAttachment,
        RetrieveFullImage,
        MarkAsRead,

        /// <summary>
        /// Use this type only to delete all message in a conversation.
        /// </summary>
        DeleteConversation
    }
}
