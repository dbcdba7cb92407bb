using System;
using System.IO.Pipes;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Utilities
{
    /// <summary>
    /// A second copy of the client asks the running one (NamedPipesSrv) to show its window.
    /// </summary>
    public static class NamedPipesClient
    {
        public static void SendMessageToPipeServer()
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", NamedPipesSrv.PipeName, PipeDirection.Out))
                {
                    client.Connect(3000);
                    client.WriteByte(1);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
}
