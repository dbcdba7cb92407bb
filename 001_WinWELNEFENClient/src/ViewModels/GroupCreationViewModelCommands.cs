namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What the group editor asks the contact groups window to do, through its Command property.
    /// </summary>
    public enum GroupCreationViewModelCommands
    {
        addMember,
        addNewMember,
        cancelGroupCreation,
        saveGroup,
        saveGroupCompose
    }
}
