namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What WELNEFENMainViewModel asks its view to do, through its Command property.
    /// </summary>
    public enum WELNEFENViewModelCommands
    {
        HideAppbar,
        SendToBack
    }
}
