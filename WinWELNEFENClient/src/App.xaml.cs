/*
 * Starts the WPF client. The constructor turns on production mode for shared data and the logger.
 * OnStartup sets up crash reporting and then runs InitWELNEFENApp, which does four things in
 * order: it logs the start, logs dispatcher exceptions, and allows only one instance; either it
 * signals a running instance over a named pipe and exits, or it starts a pipe server on a
 * background worker; it hooks the Exit and Startup handlers; and it loads the database and
 * settings. Current_Startup opens the provisions view when there is no login token, otherwise it
 * builds and shows the main window. Current_Exit hides WELNEFENMainView.ni, logs, and ends the
 * process.
 */
using HockeyApp;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENClient.Views;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;
using System.IO;
using System.Linq;
using System.Management;
using System.Diagnostics.PerformanceData;
using System.Windows.Controls;

namespace WinWELNEFENClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>


    public partial class App : System.Windows.Application
    {
        public static int msgIdentifier = 0;
        private bool isQaServer = false;

        public App()
        {
            // The constructor runs before OnStartup, so the production flags are in place before
            // the first log entry is written.
            SharedDataService.IsProduction = true;
            // The bool is copied here, so if SharedDataService.IsProduction changes later, Logger
            // keeps the old value.
            Logger.IsProduction = SharedDataService.IsProduction;
        }

        // this is event handler
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Only a lock ends the process; unlock, logon and the other switch reasons are
            // ignored.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                Environment.Exit(0);
            }
        }


        /// <summary>
        /// Crash reporting is configured first so that failures during InitWELNEFENApp can be reported,
        /// and base.OnStartup runs last so the Startup handler added inside InitWELNEFENApp is already
        /// attached when the event fires.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Create new HockeyApp Client
            HockeyClientWPF.Instance.Configure("YOUR_HOCKEYAPP_APP_ID", "1.0.16.0", "", "", null, "https://rink.hockeyapp.net", null, false);
            // Init app
            this.InitWELNEFENApp();
            base.OnStartup(e);
        }


        protected void InitWELNEFENApp()
        {
            Logger.Log(new LogEntry("----------------------Application Started-----------------------------------"));
            Logger.Log(new LogEntry("Desktop Application version: " + Assembly.GetExecutingAssembly().GetName().Version));
            Dispatcher.CurrentDispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            // The array includes this process, so a length of 2 means one earlier instance is
            // already running.
            Process[] processCollection = Process.GetProcessesByName("WinWELNEFENClient");
            if (processCollection.Length > 1)
            {
                // This process has not shown a window yet, so a non-zero main window handle points
                // to an already running instance.
                IntPtr activeInstance = processCollection.Where(x => x.MainWindowHandle.ToInt32() > 0).Select(x => x.MainWindowHandle).FirstOrDefault();

                if (activeInstance != IntPtr.Zero)
                {
                    // as it's a single instance opened and already running... we kill present instance and pop up the already running instance on the screen.
                    NamedPipesClient.SendMessageToPipeServer();
                }
                // This process exits whether or not a windowed instance was found to signal.
                Environment.Exit(0);
            }
            else
            {
                //Start listening as a named pipes server
                BackgroundWorker bw = new BackgroundWorker();
                // DoWork runs on a thread-pool thread, so the pipe server does not block UI
                // startup.
                bw.DoWork += (sender, e) =>
                {
                    NamedPipesSrv.StartPipeServer();
                };
                bw.RunWorkerAsync();

            }

            Application.Current.Exit += new ExitEventHandler(Current_Exit);

            Application.Current.Startup += new StartupEventHandler(Current_Startup);
            // This runs before base.OnStartup raises Startup, so the settings load finishes before
            // Current_Startup picks a view.
            if (AppStart.InitDatabaseAndSettings(isQaServer))
            {
                SharedDataService.IsBrowseOffline = true;
            }
        }


        void Current_Startup(object sender, StartupEventArgs e)
        {


            //Checking user logged in, else open provisions View
            if (string.IsNullOrEmpty(UserSettings.LoginToken))
            {
                // WPF opens StartupUri as the first window once the Startup handlers return.
                this.StartupUri = new Uri(@"Views\ProvisionsView.xaml", UriKind.Relative);
            }
            else
            {
                WELNEFENMainViewModel welnefenMainVM = new WELNEFENMainViewModel();
                // The settings view model is attached before the main view model is shared and
                // bound to the view.
                welnefenMainVM.SettingsMainVM = new SettingsMainViewModel();
                SharedDataService.SetWELNEFENMainViewModel(welnefenMainVM);
                WELNEFENMainView welnefenMainView = new WELNEFENMainView();
                welnefenMainView.DataContext = welnefenMainVM;
                // This branch sets no StartupUri, so the main window is assigned and shown by
                // hand.
                Application.Current.MainWindow = welnefenMainView;
                welnefenMainView.Show();

            }
        }

        void Current_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // The null check covers an exit that happens before the main view has set this
                // static member, such as from the provisions view.
                if (WELNEFENMainView.ni != null)
                {
                    WELNEFENMainView.ni.Visible = false;
                    WELNEFENMainView.ni.Icon = null;
                }

                Logger.Log(new LogEntry("----------------------Application Ended-------------------------------------"));

                Logger.ClearLogQueue();
                // This ends the process with code 0 whatever ApplicationExitCode holds.
                Environment.Exit(0);

            }
            catch (Exception exp)
            {
                // When a step fails, it is logged and Environment.Exit is skipped, so normal WPF
                // shutdown finishes the exit instead.
                Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace));
            }
        }

        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is left false, so after logging the exception still counts as unhandled.
            Logger.Log(new LogEntry(e.Exception.Message + " : " + e.Exception.StackTrace));

        }
    }
}
