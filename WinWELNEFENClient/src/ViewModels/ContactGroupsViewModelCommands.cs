namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What the contacts and groups list asks its window to do, through its Command property.
    /// </summary>
    public enum ContactGroupsViewModelCommands
    {
        ComposeMessage,
        DeleteContact,
        DeleteGroup,
        EditContact,
        NewContact,
        NewGroup,
        // The window view-model's name for NewGroup, the value the list raises.
        AddNewGroup = NewGroup
    }
}
