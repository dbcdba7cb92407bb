namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// How the contact editor was closed, through ContactViewModel's Command property.
    /// </summary>
    public enum ContactViewModelCommands
    {
        Cancel,
        Save
    }
}
