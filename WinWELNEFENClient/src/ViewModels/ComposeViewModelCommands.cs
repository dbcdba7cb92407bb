namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What ComposeViewModel asks the main view-model to do, through its Command property.
    /// </summary>
    public enum ComposeViewModelCommands
    {
        Cancel,
        Contacts,
        Send
    }
}
