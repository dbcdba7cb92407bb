namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What a message's context menu asks its conversation to do with it.
    /// </summary>
    public enum MessageViewModelCommands
    {
        Delete,
        Forward,
        Reply
    }
}
