namespace WinWELNEFENCommon.Utilities
{
    /// <summary>
    /// Log lines of the socket and protocol layer, written through Logger like every other entry.
    /// </summary>
    public static class NativeLog
    {
        public static void PrintMessage(string message)
        {
            Logger.Log(new LogEntry(message));
        }

        public static void PrintError(string message)
        {
            Logger.Log(new LogEntry("Error: " + message));
        }
    }
}
