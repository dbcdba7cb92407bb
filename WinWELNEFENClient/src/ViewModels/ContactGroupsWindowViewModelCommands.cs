namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Which view the contact groups window shows next, through its view-model's Command property.
    /// </summary>
    public enum ContactGroupsWindowViewModelCommands
    {
        AddNewMember,
        ComposeView,
        SaveComposeView,
        ShowGroupsView,
        ShowNewGroupCreationView
    }
}
