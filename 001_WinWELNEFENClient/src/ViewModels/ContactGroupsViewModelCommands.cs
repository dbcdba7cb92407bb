namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What the contacts and groups list asks its window to do, through its Command property.
    /// </summary>
    public enum ContactGroupsViewModelCommands
    {
        AddNewGroup,
        ComposeMessage,
        DeleteContact,
        DeleteGroup,
        EditContact,
        NewContact,
        NewGroup
    }
}
