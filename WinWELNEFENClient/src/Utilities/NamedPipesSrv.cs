using System;
using System.IO.Pipes;
using System.Windows;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Utilities
{
    /// <summary>
    /// The running copy of the client listens here; a later copy (NamedPipesClient) asks it to
    /// show its window, then ends itself (App.InitWELNEFENApp).
    /// </summary>
    public static class NamedPipesSrv
    {
        public const string PipeName = "WinWELNEFENClient";

        /// <summary>
        /// Serves one request after another for the life of the process; runs on a worker.
        /// </summary>
        public static void StartPipeServer()
        {
            while (true)
            {
                try
                {
                    using (NamedPipeServerStream server = new NamedPipeServerStream(PipeName, PipeDirection.In))
                    {
                        server.WaitForConnection();
                        server.ReadByte();
                    }
                    ShowMainWindow();
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                    return;
                }
            }
        }

        private static void ShowMainWindow()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Window window = Application.Current.MainWindow;
                if (window == null)
                    return;
                window.Show();
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
                window.Activate();
            }));
        }
    }
}
