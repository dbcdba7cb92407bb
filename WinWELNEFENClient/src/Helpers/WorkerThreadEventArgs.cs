using System;

namespace WinWELNEFENClient.Helpers
{
    /// <summary>
    /// Argument of the work methods run on a worker thread; it carries nothing yet.
    /// </summary>
    public class WorkerThreadEventArgs : EventArgs
    {
    }
}
