namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// How the contact picker was closed, through ContactsSelectionViewModel's Command property.
    /// </summary>
    public enum ContactsSelectionViewModelCommands
    {
        Cancel,
        Select
    }
}
