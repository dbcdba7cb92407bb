using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using Ionic.Zip;
using SQLite;
using WinWELNEFENClient.Utilities;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;
using Xunit;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// App's start and the tray's "Report a Problem" below their windows: App and the main window
    /// derive from WPF types, so App's start-up work is run through AppStart, which App calls, and
    /// the report through its view-model. The application data folder is a temporary one.
    /// </summary>
    public class StartTests : TempDatabase, IDisposable
    {
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "welnefen-appdata-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public StartTests() : base(false)
        {
            // Mono's ApplicationData folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
            // As in a new process: nothing read yet.
            UserSettings.IsDeviceDisconnected = UserSettings.BrowseOffline = null;
        }

        private static string Setting(string key) => QueryManager.GetSettingValueByKey(key);

        [Fact]
        public void StartCreatesTheDatabaseWritesDefaultsOnceAndUpgradesAnOlderSchema()
        {
            Assert.False(AppStart.InitDatabaseAndSettings(false));
            Assert.True(DBManager.IsDatabaseExists());
            Assert.Equal("true", Setting("ISNOTIFICATIONON"));
            Assert.Equal("false", Setting("ISDEVICEDISCONNECTED"));
            Assert.Equal(typeof(AppStart).Assembly.GetName().Version.ToString(), Setting("CURRRENTAPPVERSION"));
            Assert.True(Directory.Exists(Path.Combine(_appData, @"Dalradex\WinWELNEFENClient\Messages\Attachments\Images")));

            UserSettings.IsNotificationOn = "false";
            UserSettings.SaveIsNotificationOnSettings();
            using (var db = new SQLiteConnection(DBManager.GetDbPath()))
            {
                db.Execute("drop table SyncSnapshot");
                db.Execute("update SchemaVersion set Version = ?", "4.6");
            }
            AppStart.InitDatabaseAndSettings(false);
            Assert.False(DBManager.IsDBSchemaDifferent());
            using (var db = new SQLiteConnection(DBManager.GetDbPath()))
            {
                Assert.NotEmpty(db.GetTableInfo("SyncSnapshot"));
            }
            Assert.Equal("false", Setting("ISNOTIFICATIONON"));
        }

        [Fact]
        public void DisconnectedPcKeepsItsDataOfflineAndIsWipedOtherwise()
        {
            AppStart.InitDatabaseAndSettings(false);
            UserSettings.LoginToken = "t";
            UserSettings.SaveLoginTokenSettings();

            CommonUtility.DisconnectDevice(true);
            Assert.True(AppStart.InitDatabaseAndSettings(false));
            Assert.Equal("t", Setting("LOGINTOKEN"));

            CommonUtility.DisconnectDevice();
            Assert.False(AppStart.InitDatabaseAndSettings(false));
            Assert.Null(Setting("LOGINTOKEN"));
            Assert.Equal("false", Setting("ISDEVICEDISCONNECTED"));
            Assert.False(DBManager.IsDBSchemaDifferent());
        }

        [Fact]
        public void SecondCopysMessageReachesTheListeningFirstCopy()
        {
            var first = new Thread(NamedPipesSrv.StartPipeServer) { IsBackground = true };
            first.Start();
            Assert.False(first.Join(300));
            NamedPipesClient.SendMessageToPipeServer();
            // The message read, the first copy goes on to show its window, which is WPF: under Mono
            // that step fails and the server returns.
            Assert.True(first.Join(5000));
        }

        [Fact]
        public void ErrorReportReachesTheStandInWholeAndARetryAfterAFailureIsNoFailure()
        {
            string folder = Path.Combine(_appData, @"Dalradex\WinWELNEFENClient");
            Directory.CreateDirectory(Path.Combine(folder, "Log"));
            File.WriteAllText(Path.Combine(folder, "Log", "Log.txt"), "the log");
            // Under Mono, System.Web, once the settings' calls have reached it, puts its web configuration
            // system in place of the client's, and that one does not read tests.dll.config: put the client's back.
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
            // The port of the endpoint in tests' App.config.
            using (var server = new StandInServer(47443))
            {
                var report = Activator.CreateInstance(typeof(CommonUtility).Assembly.GetType("WinWELNEFENClient.ViewModels.ReportErrorViewModel"));
                report.GetType().GetProperty("Email").SetValue(report, "tester@example.com");
                report.GetType().GetProperty("Description").SetValue(report, "It stopped.");
                // What the report window is told when the send ends: hasError and the message.
                string closed = null;
                Action<bool, bool, string> onClose = (cancelled, hasError, message) => closed = hasError + " " + message;
                EventInfo closeRequest = report.GetType().GetEvent("OnCloseRequest");
                closeRequest.AddEventHandler(report, Delegate.CreateDelegate(closeRequest.EventHandlerType, onClose.Target, onClose.Method));

                // No Data folder yet: the zip cannot be made.
                report.GetType().GetMethod("OnSendReport").Invoke(report, null);
                Assert.True(SpinWait.SpinUntil(() => closed != null, 30000));
                Assert.Equal("True Unable to compress the error logs", closed);

                Directory.CreateDirectory(Path.Combine(folder, "Data"));
                File.WriteAllText(Path.Combine(folder, "Data", "Dalradex.dat"), "the database");
                closed = null;
                report.GetType().GetMethod("OnSendReport").Invoke(report, null);
                Assert.True(SpinWait.SpinUntil(() => closed != null, 30000));
                Assert.Equal("False ", closed);

                string[] printed = server.Printed("REPORT ").Split(' ');
                Assert.Equal("tester@example.com", printed[2]);
                Assert.Equal(new[] { "WELNEFEN Desktop App", "tester@example.com", "It stopped." }, File.ReadAllLines(Path.ChangeExtension(printed[1], ".txt")));
                using (var zip = ZipFile.Read(printed[1]))
                {
                    Assert.Equal("the database", new StreamReader(zip["Data/Dalradex.dat"].OpenReader()).ReadToEnd());
                    Assert.Equal("the log", new StreamReader(zip["Log/Log.txt"].OpenReader()).ReadToEnd());
                }
            }
        }

        public new void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
            try
            {
                Directory.Delete(_appData, true);
            }
            catch (IOException)
            {
            }
            base.Dispose();
        }
    }
}

namespace ErroreportingServiceReference
{
    /// <summary>
    /// Mono's WCF finds the contract an endpoint's configuration names by scanning the loaded
    /// assemblies' types, which fails on the client's WPF types; this twin of the client's
    /// IErrorReportingService, with its configuration name and operation, is found first.
    /// </summary>
    [System.ServiceModel.ServiceContract(ConfigurationName = "ErroreportingServiceReference.IErrorReportingService", Namespace = "http://tempuri.org/", Name = "IErrorReportingService")]
    public interface IErrorReportingService
    {
        [System.ServiceModel.OperationContract]
        bool SaveErrorReport(string appName, string fromEmail, string errorDecsription, byte[] errorReportZip);
    }
}
