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
        /// <summary>
        /// Process-wide counter shared through the static field; nothing in this class reads or
        /// writes it after initialization.
        /// </summary>
        public static int msgIdentifier = 0;
        /// <summary>
        /// Selects the QA defaults for server URL, provision URL, port and SSL below; it is never
        /// set to true in this class.
        /// </summary>
        private bool isQaServer = false;

        public App()
        {
            // Set before anything logs, because the logger copies the flag on the next line and
            // later log calls depend on it.
            SharedDataService.IsProduction = true;
            Logger.IsProduction = SharedDataService.IsProduction;
        }

        // this is event handler
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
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
            // Only exceptions raised on the startup dispatcher are logged here; the handler does
            // not set Handled, so the application still terminates after logging.
            Dispatcher.CurrentDispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            // Matching is by process name, so this process is included in the array; a length
            // above 1 means another copy is already running.
            Process[] processCollection = Process.GetProcessesByName("WinWELNEFENClient");
            if (processCollection.Length > 1)
            {
                // The other copy is signalled only if it owns a visible main window; either way
                // this copy exits without touching the database or settings.
                IntPtr activeInstance = processCollection.Where(x => x.MainWindowHandle.ToInt32() > 0).Select(x => x.MainWindowHandle).FirstOrDefault();

                if (activeInstance != IntPtr.Zero)
                {
                    // as it's a single instance opened and already running... we kill present instance and pop up the already running instance on the screen.
                    NamedPipesClient.SendMessageToPipeServer();
                }
                Environment.Exit(0);
            }
            else
            {
                //Start listening as a named pipes server
                BackgroundWorker bw = new BackgroundWorker();
                // The pipe server runs on a background worker so that waiting for messages from
                // later copies never blocks the UI thread.
                bw.DoWork += (sender, e) =>
                {
                    NamedPipesSrv.StartPipeServer();
                };
                bw.RunWorkerAsync();

            }

            // Exit and Startup are subscribed here, before base.OnStartup raises Startup, so
            // Current_Startup runs during this same launch.
            Application.Current.Exit += new ExitEventHandler(Current_Exit);

            Application.Current.Startup += new StartupEventHandler(Current_Startup);
            //check for database ,if exists run the application else create new database.

            if (!DBManager.IsDatabaseExists())
            {
                DBManager.CreateSchema();
            }
            else
            {
                // The schema is created or upgraded before any UserSettings read below, because
                // the settings are read through the database.
                if(DBManager.IsDBSchemaDifferent())
                    DBManager.UpdateSchema();
            }


            // Settings are stored as the strings "true" and "false", so the comparisons here are
            // exact string matches, not boolean parses.
            if (UserSettings.IsDeviceDisconnected == "true")
            {
                if (CommandManager.IsSettingsExisits("BROWSEOFFLINE") && UserSettings.BrowseOffline == "true")
                {
                    SharedDataService.IsBrowseOffline = true;
                }

                // When offline browsing is off, a disconnect wipes every cached folder, the
                // database folder and finally the whole application data folder; each delete is
                // attempted on its own, and a failure is logged without stopping the rest.
                if (CommandManager.IsSettingsExisits("BROWSEOFFLINE") && UserSettings.BrowseOffline == "false")
                {
                    var folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\ContactImages";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }


                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Thumbnails";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }

                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Images";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }

                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Video";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }


                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Audio";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }



                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Link";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }


                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\vCard";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                    }

                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Temp";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }


                    }

                    // Repeats the Temp delete just above; if the first attempt succeeded, the
                    // existence check makes this one do nothing.
                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Temp";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }


                    }

                    folderPath = DBManager.GetDbPath();
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }

                        try
                        {
                            // Tables are cleared only when the database is reported missing after
                            // its folder was deleted, so a database that survived the folder
                            // delete keeps its data here.
                            if (!DBManager.IsDatabaseExists())
                            {
                                DBManager.DeleteAllDataFromAllTables();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }


                    }

                    // The root folder holds all the subfolders above, so deleting it also removes
                    // any of them whose own delete failed earlier.
                    folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient";
                    if (Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.Delete(folderPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Unable to Delete Folder : " + ex.Message + "StackTrace" + ex.StackTrace));
                        }


                    }

                    // Because the root folder may have held the database, the schema is rebuilt
                    // here so that the settings writes below have tables to write to.
                    try
                    {
                        if (!DBManager.IsDatabaseExists())
                        {
                            DBManager.CreateSchema();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry("CreateSchema : " + ex.Message + "StackTrace" + ex.StackTrace));
                    }



                }
            }


            // Cached folders are recreated on every launch, whether this is a first run or follows
            // the wipe above, since later code expects them to exist; CreateDirectory also creates
            // any missing parent folders.
            var folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\ContactImages";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Thumbnails";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Images";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Video";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Audio";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Link";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\vCard";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            folderPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Verizon\WinWELNEFENClient\Messages\Attachments\Temp";
            if (!Directory.Exists(folderPath1))
            {
                Directory.CreateDirectory(folderPath1);

            }

            // A value cannot equal both hosts at once, so one of the two inequalities is always
            // true, and the URL is overwritten and saved on every launch.
            if (string.IsNullOrEmpty(UserSettings.ServerURL) || (UserSettings.ServerURL != "messages.carrier.example") || (UserSettings.ServerURL != "qa.carrier.example"))
            {
                if (!isQaServer)
                {
                    UserSettings.ServerURL = "messages.carrier.example";
                }
                else
                {
                    UserSettings.ServerURL = "qa.carrier.example";
                }

                UserSettings.SaveServerURLSettings();
            }

            // As with ServerURL, this condition is always true, so the provision URL is reset to
            // its default on every launch.
            if (string.IsNullOrEmpty(UserSettings.ProvisionURL) || (UserSettings.ProvisionURL != "services.carrier.example") || (UserSettings.ProvisionURL != "qa.carrier.example"))
            {
                if (!isQaServer)
                {
                    UserSettings.ProvisionURL = "services.carrier.example";
                }
                else
                {
                    UserSettings.ProvisionURL = "qa.carrier.example";
                }
                UserSettings.SaveProvisionURLSettings();
            }

            // Port 993 goes with SSL enabled and 8143 with SSL disabled; the two branches below
            // are meant to be kept in step by isQaServer.
            if (string.IsNullOrEmpty(UserSettings.ServerPort))
            {
                if (!isQaServer)
                {
                    UserSettings.ServerPort = "993";
                }
                else
                {
                    UserSettings.ServerPort = "8143";
                }
                UserSettings.SaveServerPortSettings();
            }

            // This is checked with key existence rather than an empty value, so a saved "false" is
            // kept and not overwritten by the default.
            if (!CommandManager.IsSettingsExisits("ENABLESSL"))
            {
                if (!isQaServer)
                {
                    UserSettings.EnableSSLKeyValue = "true";
                }
                else
                {
                    UserSettings.EnableSSLKeyValue = "false";
                }
                UserSettings.SaveEnableSSLSettings();
            }
            if (string.IsNullOrEmpty(UserSettings.AddressBookServerURL))
            {
                UserSettings.AddressBookServerURL = "ab.carrier.example";
                UserSettings.SaveAddressBookServerURLSettings();
            }

            if (string.IsNullOrEmpty(UserSettings.RootAttachmentPath))
            {
                // The root path is saved only once; the attachment folders above are always
                // rebuilt under the application data folder, whatever is stored here.
                UserSettings.RootAttachmentPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString()+@"\Verizon\WinWELNEFENClient\Messages\Attachments";
                UserSettings.SaveRootAttachmentPathSettings();
            }

            // Existence checks leave user choices alone and only fill in keys that are missing,
            // such as after the wipe above or on a first run.
            if (!CommandManager.IsSettingsExisits("ISDEVICEDISCONNECTED"))
            {
                UserSettings.IsDeviceDisconnected = "false";
                UserSettings.SaveIsDeviceDisconnectedSettings();
            }

            if (!CommandManager.IsSettingsExisits("BROWSEOFFLINE"))
            {
                UserSettings.BrowseOffline = "false";
                UserSettings.SaveBrowseOfflineSettings();
            }


            if (!CommandManager.IsSettingsExisits("ISNOTIFICATIONON"))
            {
                UserSettings.IsNotificationOn = "true";
                UserSettings.SaveIsNotificationOnSettings();
            }

            if (!CommandManager.IsSettingsExisits("ISRECEIVEMSGSOUNDON"))
            {
                UserSettings.IsReceiveMsgSoundOn = "false";
                UserSettings.SaveIsReceiveMsgSoundOnSettings();
            }
            if (!CommandManager.IsSettingsExisits("ISSENDMSGSOUNDON"))
            {
                UserSettings.IsSendMsgSoundOn = "false";
                UserSettings.SaveIsSendMsgSoundOnSettings();
            }

            if (!CommandManager.IsSettingsExisits("ISSIGNATUREON"))
            {
                UserSettings.IsSignatureOn = "false"; ;
                UserSettings.SaveIsSignatureOnSettings();
            }

            if (!CommandManager.IsSettingsExisits("SIGNATUREMSG"))
            {
                UserSettings.SignatureMsg = string.Empty;
                UserSettings.SaveSignatureMsgSettings();
            }


            if (!CommandManager.IsSettingsExisits("ADDRESSBOOKLASTUPDATEDATETIME"))
            {
                UserSettings.AddressBookLastUpdateDateTime = string.Empty;
                UserSettings.SaveAddressBookLastUpdatDateTimeSettings();
            }

            if (!CommandManager.IsSettingsExisits("LASTCHECKUPDATEDATETIME"))
            {
                UserSettings.LastCheckUpdateDateTime = string.Empty;
                UserSettings.SaveLastCheckUpdateDateTime();
            }

            if (!CommandManager.IsSettingsExisits("DONOTSHOWBUAMESSAGE"))
            {
                UserSettings.DoNotShowBUAMessage = false;
                UserSettings.SaveDoNotShowBUAMessage();
            }

            // Clearing the address book timestamp on a first run or a version change forces the
            // next address book sync to be a full one.
            if(!CommandManager.IsSettingsExisits("CURRRENTAPPVERSION"))
            {
                // The version assigned in this branch is never followed by a save call, unlike the
                // timestamp; the same holds for the else branch.
                UserSettings.CurrentAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                UserSettings.AddressBookLastUpdateDateTime = string.Empty;
                UserSettings.SaveAddressBookLastUpdatDateTimeSettings();
            }
            else
            {
                if(UserSettings.CurrentAppVersion != Assembly.GetExecutingAssembly().GetName().Version.ToString())
                {
                    UserSettings.AddressBookLastUpdateDateTime = string.Empty;
                    UserSettings.SaveAddressBookLastUpdatDateTimeSettings();
                    UserSettings.CurrentAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
            }
        }


        /// <summary>
        /// WPF reads StartupUri only after the Startup event has been raised, so setting it here
        /// still chooses the first window; with a login token the main window is built and shown
        /// directly instead.
        /// </summary>
        void Current_Startup(object sender, StartupEventArgs e)
        {


            //Checking user logged in, else open provisions View
            if (string.IsNullOrEmpty(UserSettings.LoginToken))
            {
                this.StartupUri = new Uri(@"Views\ProvisionsView.xaml", UriKind.Relative);
            }
            else
            {
                WELNEFENMainViewModel welnefenMainVM = new WELNEFENMainViewModel();
                welnefenMainVM.SettingsMainVM = new SettingsMainViewModel();
                // The view model is registered with SharedDataService before the view is created,
                // so code running during view construction can reach it.
                SharedDataService.SetWELNEFENMainViewModel(welnefenMainVM);
                WELNEFENMainView welnefenMainView = new WELNEFENMainView();
                welnefenMainView.DataContext = welnefenMainVM;
                Application.Current.MainWindow = welnefenMainView;
                welnefenMainView.Show();

            }
        }

        void Current_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // The tray icon is hidden and released before exit so that no leftover icon stays
                // in the notification area.
                if (WELNEFENMainView.ni != null)
                {
                    WELNEFENMainView.ni.Visible = false;
                    WELNEFENMainView.ni.Icon = null;
                }

                Logger.Log(new LogEntry("----------------------Application Ended-------------------------------------"));

                // Queued log entries are flushed before Environment.Exit, which ends the process
                // immediately and would otherwise drop them.
                Logger.ClearLogQueue();
                Environment.Exit(0);

            }
            catch (Exception exp)
            {
                Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace));
            }
        }

        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Log(new LogEntry(e.Exception.Message + " : " + e.Exception.StackTrace));

        }
    }
}
