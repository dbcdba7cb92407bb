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
        DeleteConversation,

        // Other spellings used in the client. They name existing members, so no value shifts; a
        // new member added after them needs an explicit value.
        SEND_MESSAGE = Send,
        SendFailed = Resend,
        DELETE_MESSAGE = Delete,
        MarkRead = MarkAsRead,
        MARK_AS_READ = MarkAsRead,
        DELETE_CONVRSTN = DeleteConversation
    }
}
