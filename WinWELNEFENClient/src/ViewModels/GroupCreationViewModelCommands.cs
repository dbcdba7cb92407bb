namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What the group editor asks the contact groups window to do, through its Command property.
    /// </summary>
    public enum GroupCreationViewModelCommands
    {
        addMember,
        cancelGroupCreation,
        saveGroup,
        saveGroupCompose,
        // The window view-model's name for addMember, the value the group editor raises.
        addNewMember = addMember
    }
}
