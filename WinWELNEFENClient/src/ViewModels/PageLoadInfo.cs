namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Which page of messages a conversation loads next.
    /// </summary>
    public enum PageLoadInfo
    {
        None,
        LoadFirstPage,
        LoadLastPage,
        LoadPage
    }
}
