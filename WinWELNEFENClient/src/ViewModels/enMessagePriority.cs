namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// FetchMessageEventArgs.priority of a message brought in by a push notification.
    /// </summary>
    public enum enMessagePriority
    {
        Urgent = 1
    }
}
