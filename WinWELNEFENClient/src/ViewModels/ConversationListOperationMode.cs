namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What the conversation list is doing: showing, searching, or selecting conversations to delete or mark read.
    /// </summary>
    public enum ConversationListOperationMode
    {
        None,
        Search,
        Edit
    }
}
