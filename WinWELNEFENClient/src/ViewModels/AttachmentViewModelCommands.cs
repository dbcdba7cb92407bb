namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What an attachment tells the message it belongs to, through its Command property.
    /// </summary>
    public enum AttachmentViewModelCommands
    {
        Removed
    }
}
