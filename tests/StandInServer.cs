using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using VzMessagingClientLib;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// Runs stubs/StandInServer (the solution builds it beside the tests) on a free loopback port,
    /// with the given MDNs able to log in with Token, and ends it afterwards. With https it also
    /// serves the HTTPS services and the messaging server over TLS, whose self-signed certificate
    /// this process then trusts: HTTPS by its thumbprint, and, as the sync library asks for a
    /// certificate with no problem, in Mono's trusted roots of the user until the server ends.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const string Token = "token";
        /// <summary>
        /// The latest version the server's update check offers.
        /// </summary>
        public const string Latest = "1.0.17.0";
        public readonly int Port = FreePort();
        public readonly int TlsPort = FreePort();
        /// <summary>
        /// The HTTPS port; Host ("localhost:PORT") is what UserSettings.ProvisionURL and
        /// AddressBookServerURL take.
        /// </summary>
        public readonly int HttpsPort;
        public string Host => "localhost:" + HttpsPort;
        private static readonly HashSet<string> Trusted = new HashSet<string>();
        private readonly List<string> _output = new List<string>();
        private readonly Process _process;
        private readonly byte[] _certificate;

        public StandInServer(params string[] mdns) : this(false, mdns)
        {
        }

        public StandInServer(bool https, params string[] mdns) : this(https ? FreePort() : 0, mdns)
        {
        }

        /// <summary>
        /// With the HTTPS services on the given port (0: none), for a client endpoint fixed in tests' App.config.
        /// </summary>
        public StandInServer(int httpsPort, params string[] mdns)
        {
            HttpsPort = httpsPort;
            string testDir = Path.GetDirectoryName(typeof(StandInServer).Assembly.Location);
            string dll = Path.Combine(testDir, "..", "..", "..", "..", "stubs", "StandInServer", "bin", new DirectoryInfo(testDir).Parent.Name, "net10.0", "StandInServer.dll");
            string accounts = string.Join(" ", Array.ConvertAll(mdns, mdn => "--account " + mdn + "=" + Token));
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.GetFullPath(dll) + "\" --imap-port " + Port + " --https-port " + HttpsPort + " --imaps-port " + TlsPort + " --latest-version " + Latest + " " + accounts) { UseShellExecute = false, RedirectStandardOutput = true });
            _process.StandardOutput.ReadLine();
            if (httpsPort > 0)
            {
                // "HTTPS listening on ..., certificate THUMBPRINT"
                string line = _process.StandardOutput.ReadLine();
                lock (Trusted)
                {
                    Trusted.Add(line.Substring(line.LastIndexOf(' ') + 1));
                }
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => { lock (Trusted) return errors == SslPolicyErrors.None || Trusted.Contains(certificate.GetCertHashString()); };
                _certificate = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(dll), "localhost.cer"));
                Roots("Import", _certificate);
                new Thread(ReadOutput) { IsBackground = true }.Start();
            }
        }

        private void ReadOutput()
        {
            for (string line; (line = _process.StandardOutput.ReadLine()) != null;)
            {
                lock (_output)
                {
                    _output.Add(line);
                    Monitor.PulseAll(_output);
                }
            }
        }

        /// <summary>
        /// The PIN the server last printed for the MDN (it cannot text it), or null after 5 s.
        /// </summary>
        public string Pin(string mdn)
        {
            return Printed("PIN " + mdn + " ")?.Split(' ')[2];
        }

        /// <summary>
        /// The last line the server printed that starts with the prefix, or null after 5 s.
        /// </summary>
        public string Printed(string prefix)
        {
            lock (_output)
            {
                string line;
                while ((line = _output.FindLast(l => l.StartsWith(prefix))) == null && Monitor.Wait(_output, 5000))
                {
                }
                return line;
            }
        }

        /// <summary>
        /// A SyncManager as IMAPAdapter makes it, with the settings pointing at this server.
        /// </summary>
        public SyncManager Manager(string mdn, string token = Token, bool tls = false)
        {
            return new SyncManager("localhost", mdn, token, tls ? TlsPort : Port, tls, false);
        }

        /// <summary>
        /// Imports the certificate into, or removes it from, the store of trusted roots Mono's TLS
        /// reads (~/.config/.mono/new-certs), which X509Store does not write; Mono.Security keeps it.
        /// </summary>
        private static void Roots(string change, byte[] certificate)
        {
            Type manager = Type.GetType("Mono.Security.X509.X509StoreManager, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            Type type = manager.Assembly.GetType("Mono.Security.X509.X509Certificate");
            object stores = manager.GetProperty("NewCurrentUser").GetValue(null);
            object roots = stores.GetType().GetProperty("TrustedRoot").GetValue(stores);
            roots.GetType().GetMethod(change, new[] { type }).Invoke(roots, new[] { Activator.CreateInstance(type, certificate) });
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
            if (_certificate != null)
            {
                Roots("Remove", _certificate);
            }
            _process.Kill();
            _process.Dispose();
        }
    }
}
