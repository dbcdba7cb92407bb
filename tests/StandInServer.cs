using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VzMessagingClientLib;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// Runs stubs/StandInServer (the solution builds it beside the tests) on a free loopback port,
    /// with the given MDNs able to log in with Token, and ends it afterwards.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const string Token = "token";
        public readonly int Port = FreePort();
        private readonly Process _process;

        public StandInServer(params string[] mdns)
        {
            string testDir = Path.GetDirectoryName(typeof(StandInServer).Assembly.Location);
            string dll = Path.Combine(testDir, "..", "..", "..", "..", "stubs", "StandInServer", "bin", new DirectoryInfo(testDir).Parent.Name, "net10.0", "StandInServer.dll");
            string accounts = string.Join(" ", Array.ConvertAll(mdns, mdn => "--account " + mdn + "=" + Token));
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.GetFullPath(dll) + "\" --imap-port " + Port + " " + accounts) { UseShellExecute = false, RedirectStandardOutput = true });
            _process.StandardOutput.ReadLine();
        }

        /// <summary>
        /// A SyncManager as IMAPAdapter makes it, with the settings pointing at this server.
        /// </summary>
        public SyncManager Manager(string mdn, string token = Token)
        {
            return new SyncManager("localhost", mdn, token, Port, false, false);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }
}
