namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Where MessageViewModelPager stands: reading the message ids, or fetching a page.
    /// </summary>
    public enum MessageViewModelPagerStatus
    {
        Initializing,
        Initialized,
        InitializingError,
        PageFetching,
        PageFetchComplete,
        PageFetchingError
    }
}
