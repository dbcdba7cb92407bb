// Stand-in for the HockeyApp crash-reporting client for WPF (not served by any registry here). It
// sends nothing over the network: Configure makes an unhandled exception write a crash report under
// %LOCALAPPDATA%\HockeyApp\<app id>; CrashesAvailable tells whether reports are waiting there, and
// SendCrashesNowAsync hands them to System.Diagnostics.Trace and deletes them.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace HockeyApp
{
    public class HockeyClientWPF
    {
        private string crashFolder;

        public static HockeyClientWPF Instance { get; } = new HockeyClientWPF();

        public bool CrashesAvailable
        {
            get { return crashFolder != null && Directory.Exists(crashFolder) && Directory.GetFiles(crashFolder).Length > 0; }
        }

        /// <summary>Only the app id and version are used: the other values name the real service and its options.</summary>
        public void Configure(string appIdentifier, string appVersion, string storeRegion, string userId,
            Func<Exception, string> descriptionLoader, string apiBase, string contactInformation, bool keepRunningAfterException)
        {
            crashFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HockeyApp", appIdentifier);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Directory.CreateDirectory(crashFolder);
                File.WriteAllText(Path.Combine(crashFolder, DateTime.UtcNow.Ticks + ".log"),
                    "Version: " + appVersion + Environment.NewLine + DateTime.UtcNow.ToString("o") + Environment.NewLine + e.ExceptionObject);
            };
        }

        public Task<bool> SendCrashesNowAsync()
        {
            return Task.Run(() =>
            {
                if (!CrashesAvailable)
                    return false;
                foreach (string file in Directory.GetFiles(crashFolder))
                {
                    Trace.WriteLine("Crash report " + Path.GetFileName(file) + Environment.NewLine + File.ReadAllText(file));
                    File.Delete(file);
                }
                return true;
            });
        }
    }
}
