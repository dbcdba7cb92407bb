namespace WinWELNEFENClient.IMAPCommunicationLayer
{
    /// <summary>
    /// Result codes of the IMAPAdapter calls; Success is SyncManager's CMD_SUCCESS.
    /// </summary>
    public enum ReturnCode
    {
        Success = 0
    }
}
