/*
 * Drives the application's main window. It connects the view model's conversation loading, IMAP
 * events and notification pop-ups to the UI, and it keeps the app running in the system tray
 * instead of closing. Start-up runs in two stages: the constructor starts update checks, crash
 * upload and network polling, then Window_Loaded starts loading conversations, and their
 * LoadCompleted handler starts listeners, sync, pending sends, the tray icon and close-to-hide.
 * Connectivity polling, update checks and notification lookups run on BackgroundWorker threads and
 * post UI changes back through the application Dispatcher. The static tray icon ni, the
 * mediagalleryViewModel field and SharedDataService hold the state the handlers share.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinWELNEFENClient.CustomControls;
using WinWELNEFENClient.IMAPCommunicationLayer;
using System.Windows.Threading;
using System.Drawing;
using WinWELNEFENClient.Provisioning;
using WinWELNEFENDataLibrary.DataLayer;
using System.Net.NetworkInformation;
using WinWELNEFENDataLibrary.Models;
using System.Windows.Forms;
using WinWELNEFENCommon;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENClient.ViewModels.Enums;
using WinWELNEFENClient.ViewModels;
using System.Collections.Generic;
using HockeyApp;
using System.Threading;
using WinWELNEFENClient.Utilities;
using Application = System.Windows.Application;
using Message = WinWELNEFENDataLibrary.Models.Message;

namespace WinWELNEFENClient.Views
{
    public partial class WELNEFENMainView : Window
    {
        /// <summary>
        /// Static, so every instance of this window reads the same icon. ShowTrayIcon assigns a new
        /// NotifyIcon each time it runs.
        /// </summary>
        public static NotifyIcon ni = null;

        /// <summary>
        /// Icon file beside the entry executable, resolved once per process. If the file is
        /// missing, the Icon constructor in ShowTrayIcon throws, the exception is logged and the
        /// rest of the tray setup is skipped.
        /// </summary>
        private static string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\launcher_home_icon_16.ico";
        private BusyIndicatorControl busyCtl;
        /// <summary>
        /// Snapshot of the notification setting, taken in IMAPAdapter_MessageUpdate and read later
        /// in Updateconworker_RunWorkerCompleted. With several lookups in flight, the most recent
        /// snapshot is the one every completion sees.
        /// </summary>
        private bool bNotificationFlag;
        /// <summary>
        /// View model cached by Window_Loaded. Most other handlers cast DataContext directly
        /// instead of reading this field.
        /// </summary>
        private WELNEFENMainViewModel data;
        /// <summary>
        /// Caches for the reflected getters resolved by EffectiveValueEntryValueGetMethod and
        /// EffectiveValuesGetMethod. Each stays null until the first successful lookup.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;
        /// <summary>
        /// Backing field for ContactsListView, filled on first access.
        /// </summary>
        private AddressListView _contactsListView;
        /// <summary>
        /// Set by the gallery Show methods and set back to null by the close paths after they
        /// unsubscribe. vm_AttachmentDeleted and the close paths depend on it matching the gallery
        /// currently shown.
        /// </summary>
        private MediaGalleryViewModel mediagalleryViewModel;
        /// <summary>
        /// Guards QuitWELNEFENClick so that a repeated Quit request does nothing while the
        /// confirmation prompt is open.
        /// </summary>
        private bool isQuitmessageShown;

        public WELNEFENMainView()
        {
                // InitializeComponent must run first, so that named elements such as PopUpMenu and
                // the window's resources exist before any handler below can touch them.
                InitializeComponent();
                // A link clicked in a message bubble, in a conversation window, opens here.
                EventManager.RegisterClassHandler(typeof(ConversationWindow), System.Windows.Documents.Hyperlink.RequestNavigateEvent, new System.Windows.Navigation.RequestNavigateEventHandler(Hyperlink_RequestNavigate));
                // Version-file check against the download site. It returns early when the stored
                // last-check time is less than 14 whole days old; see CheckUpdates.
                CheckUpdates();
                // The provisioning server's update check, whose result is handled in bw_BuildUpdateCompleted.
                BackgroundWorker bwUpdate = new BackgroundWorker();
                bwUpdate.DoWork += bw_BuildUpdate;
                bwUpdate.RunWorkerCompleted += bw_BuildUpdateCompleted;
                bwUpdate.RunWorkerAsync();

                // On unload, the window's stored dependency-property values are cleared through
                // reflection; see Usercontrol_Unloaded.
                this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
                // A new DataContext gets the AttachmentDeleted subscription, so gallery items are
                // removed when their messages are deleted.
                this.DataContextChanged += new DependencyPropertyChangedEventHandler(WELNEFENMainView_DataContextChanged);

                // Uploads crash reports that the crash client saved in earlier runs, if there are
                // any. The returned task is not awaited, so start-up continues at once.
                if (HockeyClientWPF.Instance.CrashesAvailable)
                {
                    HockeyClientWPF.Instance.SendCrashesNowAsync();
                }
                // The first check sets the taskbar overlay before any network change event
                // arrives.
                CheckNetworkConnectivity();

                // Availability and address changes both lead to the same re-check. NetworkChange
                // raises these events off the UI thread, and each event starts its own polling
                // worker.
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
        }

        /// <summary>
        /// To open the Bubble customization in
        /// flyout panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnBubble_Click(object sender, RoutedEventArgs e)
        {
            // The menu popup closes before the flyout is requested, as in the other menu buttons.
            PopUpMenu.IsOpen = false;
            // Exact type check: a subclass of WELNEFENMainViewModel would not be served.
            if (DataContext.GetType() == typeof(WELNEFENMainViewModel))
                ((WELNEFENMainViewModel)DataContext).OnShowBubbleCustomizationView();
        }

        /// <summary>
        /// To open the Font customization in
        /// flyout panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnFont_Click(object sender, RoutedEventArgs e)
        {
            PopUpMenu.IsOpen = false;
            if (DataContext.GetType() == typeof(WELNEFENMainViewModel))
                ((WELNEFENMainViewModel)DataContext).OnShowFontCustomizationView();
        }

        /// <summary>
        /// To open the Background customization in
        /// flyout panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnBackground_Click(object sender, RoutedEventArgs e)
        {
            PopUpMenu.IsOpen = false;
            if (DataContext.GetType() == typeof(WELNEFENMainViewModel))
                ((WELNEFENMainViewModel)DataContext).OnShowBackgroundCustomizationView();
        }

        /// <summary>
        /// An availability change re-runs the full polling loop rather than trusting the event's
        /// own flag.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            CheckNetworkConnectivity();
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            CheckNetworkConnectivity();
        }

        /// <summary>
        /// Polls connectivity on a worker thread at most nine times, because ++i &lt; 10 lets i run
        /// from 1 to 9. Each attempt updates the taskbar overlay, and each failed attempt waits 3
        /// seconds. With no network, the worker ends after nine checks and about 27 seconds of
        /// sleeping, and the disconnected overlay stays in place.
        /// </summary>
        private void CheckNetworkConnectivity()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += ((sender1, e1) =>
            {
                int i = 0;
                bool isConnected = false;
                while (++i < 10)
                {
                    // Blocking check. It runs on the worker together with Thread.Sleep below, so
                    // the UI thread never waits on it.
                    isConnected = CommonUtility.IsConnectedToInternet();
                    WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry("RetryCount=" + i + "   isConnected=" + isConnected));
                    DisplayNetworkConnectivityIcon(isConnected);
                    if(isConnected)
                        break;
                    Thread.Sleep(3000);
                }
            });

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Called from the polling worker, so the overlay change is posted to the UI dispatcher,
        /// because TaskbarItemInfo belongs to the window's thread. True clears the overlay and
        /// false shows the DisconnectedImage resource. BeginInvoke returns at once, so this log
        /// line can be written before the overlay actually changes.
        /// </summary>
        private void DisplayNetworkConnectivityIcon(Boolean isConnected)
        {
            try
            {
                 WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry("DisplayNetworkConnectivityIcon => isConnected=" + isConnected));

                 if (isConnected) // Remove the image on the task bar if there is a network connection
                 {
                     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(
                             () =>
                             {
                                 try
                                 {
                                     TaskbarItemInfo.Overlay = null;
                                 }
                                 catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
                             }));
                 }
                 else // Display image on task bar if there is no network connection
                 {
                     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(
                             () =>
                             {
                                 try
                                 {
                                     // Resource lookup through this.Resources. A missing key gives
                                     // null, and the cast then leaves the overlay cleared instead
                                     // of throwing.
                                     TaskbarItemInfo.Overlay = (ImageSource)this.Resources["DisconnectedImage"];
                                 }
                                 catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
                             }));
                 }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        private void WELNEFENMainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The hard cast throws if the new DataContext is another type, and a null DataContext
            // throws on the member access. Removing the handler before adding it keeps a single
            // handler when the same view model is assigned again.
            var vm = (WELNEFENMainViewModel)DataContext;
            vm.AttachmentDeleted -= vm_AttachmentDeleted;
            vm.AttachmentDeleted += vm_AttachmentDeleted;
        }

        private void AvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
        }

        /// <summary>
        /// Removes the deleted message's media item from the open gallery's filtered list and full
        /// list. It does nothing unless the main view model reports the gallery open and a gallery
        /// view model exists. SingleOrDefault throws if two items share the message id; that, like
        /// any other failure here, is logged and both lists stay as they were.
        /// </summary>
        void vm_AttachmentDeleted(object sender, MessageEventArgs e)
        {
            try
            {
                var viewModel = (WELNEFENMainViewModel)DataContext;
                if (viewModel.IsGalleryOpen && mediagalleryViewModel != null)
                {
                    var allMediaItems = mediagalleryViewModel.AllMediaItems;
                    var mediaItemToDelete = allMediaItems.Where(mi => mi.MessageId == e.Message.Id).SingleOrDefault();
                    if (mediaItemToDelete != null)
                    {
                        // The filtered list is handled first, then the full list. The Contains
                        // checks let each removal be skipped when the item is present in only one
                        // of the lists.
                        if (mediagalleryViewModel.FilteredMediaItems.Contains(mediaItemToDelete))
                        {
                            mediagalleryViewModel.FilteredMediaItems.Remove(mediaItemToDelete);
                        }
                        if (mediagalleryViewModel.AllMediaItems.Contains(mediaItemToDelete))
                        {
                            mediagalleryViewModel.AllMediaItems.Remove(mediaItemToDelete);
                        }
                    }
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        /// <summary>
        /// Runs on the UI thread after bw_BuildUpdate. A null result means the provisioning request
        /// threw or returned nothing, and then no setting changes.
        /// </summary>
        void bw_BuildUpdateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProvisioningResult result = null;
            try
            {
                if (e.Result == null)
                { return; }

                result = (ProvisioningResult)e.Result;
                if (result != null)
                    CheckUpdate_HandleResult(result);
            }
            catch (Exception exp)
            {
                // Cast or handling failures go to the shared ExceptionHandler at medium priority
                // instead of only to the log.
                ExceptionHandler.HandleException(exp, "Error while checking for the software updates.", ExceptionPriority.Medium);
            }
        }

        /// <summary>
        /// Applies the provisioning answer to the stored update settings. An OK status with both
        /// severity and TTL stores the severity and an expiry of now plus TTL days; for example,
        /// TTL "7" stores the date seven days ahead as text. An ERROR status stores severity 0 and
        /// a 14-day expiry, but only when no expiry is stored yet. Both branches then re-run
        /// CheckUpdates, which still applies its own 14-day gate, and any other status changes
        /// nothing.
        /// </summary>
        private void CheckUpdate_HandleResult(ProvisioningResult result)
        {
            try
            {
                if (result == null || result.status == null)
                { return; }
                switch (result.status)
                {
                    case "OK": if (result.severity != null && result.TTL != null)
                        {
                            // Convert.ToInt32 throws for non-numeric text. The exception is
                            // logged, and settings after the failing conversion are not written.
                            WinWELNEFENDataLibrary.Models.UserSettings.Severity = Convert.ToInt32(result.severity);
                            int ttl = Convert.ToInt32(result.TTL);
                            DateTime newTtlValue = DateTime.Now.AddDays(ttl);
                            // Stored with DateTime.ToString in the current culture, so any reader
                            // has to parse it with the same culture.
                            WinWELNEFENDataLibrary.Models.UserSettings.TTL = newTtlValue.ToString();
                            CheckUpdates();
                        }
                        break;

                    case "ERROR":
                        if (string.IsNullOrEmpty(WinWELNEFENDataLibrary.Models.UserSettings.TTL))
                        {
                            WinWELNEFENDataLibrary.Models.UserSettings.Severity = 0;
                            WinWELNEFENDataLibrary.Models.UserSettings.TTL = DateTime.Now.AddDays(14).ToString();
                            CheckUpdates();
                        }

                        break;
                }
            }
            catch (Exception exp)
            {
                Logger.Log(new LogEntry("Error while checking for the software updates." + exp + ExceptionPriority.Medium));
            }
        }
        void bw_BuildUpdate(object sender, DoWorkEventArgs e)
        {
            try
            {
                Version version = Assembly.GetEntryAssembly().GetName().Version;
                string versionString = version.ToString();

                string[] versionparts = versionString.Split(new char[] { '.' });

                // Indexing [2] assumes the version text has at least three dot-separated parts,
                // which Version.ToString gives for a version built from four parts.
                string newVersion = "1.0.0." + versionparts[2];

                e.Result = ProvisioningRequests.CheckUpdate(newVersion);
                // The CheckUpdate setting becomes true once the request has returned without
                // throwing, whatever the answer was.
                if(!UserSettings.CheckUpdate)
                    UserSettings.CheckUpdate = true;
            }
            catch (Exception exp)
            {
                Logger.Log(new LogEntry(exp + " Exception While checking for the software updates. \n Stack Trace : " + exp.StackTrace + ExceptionPriority.Medium));
            }
        }
       
        
        /// <summary>
        /// Uses reflection to fetch the window's internal array of effective dependency-property
        /// values and sets every slot to null. A null array throws InvalidOperationException. That
        /// exception, and any failure in the reflection lookups, is caught here, so none of them
        /// escape the Unloaded event.
        /// </summary>
        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                {
                    throw new InvalidOperationException();
                }

                for (int i = 0; i <= effectiveValues.Length - 1; i++)
                {
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }

        }
        
        /// <summary>
        /// Lazily finds the non-public Value getter of a type named EffectiveValueEntry. It scans
        /// the types of every loaded assembly and takes the first type with that name, then looks
        /// for the declared non-public instance property Value and caches its getter. Each lookup
        /// step that finds nothing throws InvalidOperationException, and nothing is cached until
        /// every step succeeds.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    Type effectiveValueEntryType = (from assembly in AppDomain.CurrentDomain.GetAssemblies()
                                                    from type in assembly.GetTypes()
                                                    where type.Name == "EffectiveValueEntry"
                                                    select type).FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }
                    PropertyInfo effectiveValueEntryValueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (effectiveValueEntryValueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValueEntryValueGetMethod = effectiveValueEntryValueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Lazily resolves the non-public EffectiveValues getter declared on DependencyObject and
        /// caches it for Usercontrol_Unloaded. A missing property or getter throws
        /// InvalidOperationException, and the lookup is tried again on each later call until it
        /// succeeds.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    Type type = typeof(System.Windows.DependencyObject);
                    PropertyInfo effectiveValuesProperty = type.GetProperty("EffectiveValues", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValuesGetMethod;
            }
        }

        /// <summary>
        /// Gets the ConversationListView control.
        /// </summary>
        private ConversationListView ConversationListView
        {
            // Returns the list control declared in the window's markup;
            // Notifications_PropertyChanged uses it to scroll to the last message.
            get { return ctrlConversationListView; }
        }

        /// <summary>
        /// Gets the AddressListView control.
        /// </summary>
        private AddressListView ContactsListView
        {
            get
            {
                // Created on first access and reused afterwards. Nothing in this class disposes of
                // it.
                if (this._contactsListView == null)
                    this._contactsListView = new AddressListView();
                return this._contactsListView;
            }
        }

        /// <summary>
        /// Will hide the window instead of closing
        /// since the application is always in minimized state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WELNEFENMainView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
            
                // The window is minimized before it is hidden, so it comes back minimized; that is
                // why the restore paths check for Minimized.
                this.WindowState = WindowState.Minimized;
                this.Hide();
                // Only windows whose exact type is ConversationWindow are closed. Other windows,
                // such as settings or feedback, stay open.
                foreach (Window window in App.Current.Windows)
                {
                    if (window.GetType() == typeof(ConversationWindow))
                        window.Close();
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry("Error occured while Closing the Window: " + exp.Message + exp.StackTrace)); }
            // Cancelling after the try block keeps the window alive even if the hide or close
            // steps threw. This handler is attached only in
            // ConversationListViewModel_LoadCompleted, so a close before the conversations have
            // loaded is not cancelled.
            e.Cancel = true;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to the shell, which opens it in the default handler.
            // Handled stops the navigation from routing any further.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        void Window_Closed(object sender, EventArgs e)
        {
            // Ending the main window ends the whole application, including any conversation or
            // settings windows.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Event Handler for the Loaded event of Window control
        /// sets data context of the Window control to WELNEFENMainViewModel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext is another type, and the as operator only adds
            // null handling. LoadCompleted is subscribed before LoadConversationsFormDB runs so
            // that completion cannot be missed, and start-up continues in
            // ConversationListViewModel_LoadCompleted.
            data = ((WELNEFENMainViewModel)DataContext) as WELNEFENMainViewModel;
            if (data != null)
            {
                data.IsBusy = true;
                data.ConversationListViewModel.LoadCompleted += new EventHandler(ConversationListViewModel_LoadCompleted);
                data.ConversationListViewModel.LoadConversationsFormDB();
                data.PropertyChanged += WELNEFENMainViewModel_PropertyChanged;

                //Store WELNEFENMainViewModel in SingleTon Class
                SharedDataService.SetWELNEFENMainViewModel(data);
            }
            // The indeterminate taskbar progress stays until the IsFullsyncDone change sets it
            // back to None.
            this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
        }

        /// <summary>
        /// Second start-up stage, run once conversations are loaded. In order, it starts the idle
        /// listeners, clears the current view, subscribes to IMAP message, update and typing
        /// events, creates and watches the shared notifications model, loads auto-reply info,
        /// starts a sync, sends pending messages on a worker, shows the tray icon and turns closing
        /// into hiding. A null DataContext stops it before any of this.
        /// </summary>
        void ConversationListViewModel_LoadCompleted(object sender, EventArgs e)
        {
            WELNEFENMainViewModel welnefenVm = ((WELNEFENMainViewModel)DataContext);
            if (welnefenVm == null)
                return;
            (welnefenVm).StartIdle();
            (welnefenVm).StartXIDLE();
            welnefenVm.CurrentView = ViewNames.None;
            // IMAP handlers are attached only after conversations exist, because the message and
            // typing handlers look conversations up.
            IMAPAdapter.MessageUpdate += IMAPAdapter_MessageUpdate;
            IMAPAdapter.OnXUpdate += IMAPAdapter_OnXUpdate;
            //To send Type and None sync Typing Indicator messages
            IMAPAdapter.OnXType += IMAPAdapter_OnXType;

            // Created before any IMAP-triggered pop-up can complete, because
            // Updateconworker_RunWorkerCompleted and Notifications_PropertyChanged read it through
            // SharedDataService.
            SharedDataService.Notifications = new NotificationViewModel();
            SharedDataService.Notifications.PropertyChanged += Notifications_PropertyChanged;

            welnefenVm.SettingsMainVM.MessagingSettingsVM.GetAutoReplyInfo();
            (welnefenVm).PerformSync();

            BackgroundWorker bw = new BackgroundWorker();
            // The view model's SendPendingMessages is itself the DoWork handler, so pending sends
            // run off the UI thread.
            bw.DoWork += welnefenVm.SendPendingMessages;
            bw.RunWorkerAsync();

            // ni exists only from this point. The IsFullsyncDone handling and the quit path use
            // it.
            ShowTrayIcon();
            Closing += new System.ComponentModel.CancelEventHandler(WELNEFENMainView_Closing);
        }

        /// <summary>
        /// Reacts to the shared notifications model. Selecting a notification restores and raises
        /// this window, opens that notification's conversation window and scrolls the list to the
        /// last message. ShowAll only restores and raises the window. The work runs synchronously
        /// on the UI dispatcher, because these changes can come from the pop-up's own thread.
        /// </summary>
        void Notifications_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {                
                Application.Current.Dispatcher.Invoke
                        (new Action(delegate
                  {
                      try
                      {
                          if (e.PropertyName == "SelectedNotification")
                          {
                              // Clearing the selection raises the same property change, and it is
                              // ignored here.
                              if (SharedDataService.Notifications.SelectedNotification == null)
                                  return;
                              this.Show();
                              //IF Minimized, then show in Restored state
                              if (this.WindowState == WindowState.Minimized)
                                  this.WindowState = WindowState.Normal;

                              this.BringIntoView();
                              this.Activate();
                              // Setting Topmost to true and then false lifts the window above the
                              // others without leaving it pinned on top.
                              this.Topmost = true;
                              this.Focus();
                              this.Topmost = false;
                              this.Focus();
                              this.BringIntoView();
                              // Exact type check, as in the other handlers. A null DataContext
                              // throws here and is logged.
                              if (DataContext.GetType() != typeof(WELNEFENMainViewModel))
                                  return;
                              //Show conversation window
                              ConversationViewModel vm = ((WELNEFENMainViewModel)DataContext).ConversationListViewModel.GetConversation(SharedDataService.Notifications.SelectedNotification.ConversationID);
                              // If no conversation has that id, no conversation window opens and
                              // the main window simply stays raised.
                              if (vm == null)
                                  return;
                              ((WELNEFENMainViewModel)DataContext).ConversationListViewModel.SelectedConversation = vm;
                              vm.ShowConversationWindow();
                              this.Topmost = false;
                              ConversationListView.ScrollToLastMessage();
                          }
                          else if (e.PropertyName == "ShowAll")
                          {
                              //Put the window to top and show all notifications
                              this.Show();
                              //IF Minimized, then show in Restored state
                              if (this.WindowState == WindowState.Minimized)
                                  this.WindowState = WindowState.Normal;

                              this.BringIntoView();
                              this.Activate();
                              this.Topmost = true;
                              this.Focus();
                              this.Topmost = false;
                          }
                      }
                      catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
                  }));
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        void IMAPAdapter_OnXUpdate(object sender, XUpdateEventArgs e)
        {
            // Records the uids announced by the server's update event. IMAPAdapter_MessageUpdate
            // raises a pop-up only for uids in this list.
            SharedDataService.AddToXUpdateMessagesList(e.uidList);
        }

        void IMAPAdapter_MessageUpdate(object sender, FetchMessageEventArgs e)
        {
            // A fetched message gets a pop-up only when it has priority 1, is neither deleted nor
            // seen, and was announced through OnXUpdate. A match starts a lookup worker;
            // afterwards the uid is removed from the announced list whether or not it matched, so
            // one announcement leads to at most one lookup.
            if (e.priority == 1 && !e.bDeleted && !e.bSeen && SharedDataService.XUpdateMessageExists(e.uid))
            {
                // Read now and checked when the worker completes, so a setting change in between
                // does not affect this lookup.
                bNotificationFlag = SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.NotificationSettingsVM.IsNotificationOn;

                BackgroundWorker Updateconworker = new BackgroundWorker();
                Updateconworker.DoWork += Updateconworker_DoWork;
                Updateconworker.RunWorkerCompleted += Updateconworker_RunWorkerCompleted;
                // Updateconworker_DoWork reads only index 1, the uid.
                object[] vars = new object[2] { e.conversationID, e.uid };
                Updateconworker.RunWorkerAsync(vars);
            }//To add the popup message
            SharedDataService.DeleteXUpdateMessage(e.uid);//To delete the xuids if there a new message
        }

        void Updateconworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Adds the looked-up notifications on the UI thread and opens the pop-up if it is
                // not already showing. Nothing happens when the lookup returned null or
                // notifications were off when the message arrived.
                if (e.Result != null && bNotificationFlag)
                {
                    List<Notification> notifications = (List<Notification>)e.Result;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            // For each new notification, earlier ones for the same local
                            // conversation are removed first, so this path leaves at most one
                            // entry per conversation. A null list skips the adds, but the pop-up
                            // can still open.
                            if (SharedDataService.Notifications.Notifications != null)
                                foreach (Notification newNotification in notifications)
                                {
                                    SharedDataService.Notifications.Notifications.RemoveAll(x => x.LocalConversationID == newNotification.LocalConversationID);
                                    SharedDataService.Notifications.AddNewNotification(newNotification);
                                }
                            // if Alert window is not shown, show the window
                            if (!SharedDataService.Notifications.IsShowing)
                            {
                                // IsShowing is set before the thread starts, so a completion that
                                // arrives in the meantime only adds to the list instead of opening
                                // a second pop-up.
                                SharedDataService.Notifications.IsShowing = true;
                                // The pop-up runs on its own STA thread with its own dispatcher
                                // loop. Closing the view shuts that dispatcher down, which ends
                                // Dispatcher.Run and therefore the thread. While the error-report
                                // window is showing, no pop-up opens and IsShowing is reset so
                                // that a later message can try again.
                                Thread t1 = new Thread(() =>
                                {
                                    if (!SharedDataService.IsReportErrorWindowShowing)
                                    {
                                        var view = new NotificationView();
                                        view.DataContext = SharedDataService.Notifications;
                                        view.Show();
                                        view.Closed += (s1, e1) => view.Dispatcher.InvokeShutdown();
                                        System.Windows.Threading.Dispatcher.Run();
                                    }
                                    else
                                        SharedDataService.Notifications.IsShowing = false;
                                });
                                // A background thread, so an open pop-up does not keep the process
                                // alive at shutdown.
                                t1.IsBackground = true;
                                t1.SetApartmentState(ApartmentState.STA);
                                t1.Start();
                            }
                        }
                        catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
                    }), DispatcherPriority.Normal,null);
                }
            }
            catch (Exception exp)
            {
                Logger.Log(new LogEntry(exp.Message + "Stack trace: " + exp.StackTrace));
            }
        }
        void Updateconworker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Looks up notifications for the uid held in ajuArray[1]. A null argument or any
                // exception gives a null result, and the completion handler ignores it.
                if (e.Argument == null)
                {
                    e.Result = null;
                    return;
                }
                object[] ajuArray = (object[])e.Argument;
                e.Result = QueryManager.GetNotification(ajuArray[1].ToString());
            }
            catch (Exception ex)
            {
                e.Result = null;
                WinWELNEFENCommon.Utilities.ExceptionHandler.HandleException(ex, "Error occured while processing notification.");
            }
        }

        /// <summary>
        /// Handles the typing indicator for both TYPE and NONE
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IMAPAdapter_OnXType(object sender, XTypeEventArgs e)
        {
            try
            {
                // Events without a conversation id, and events for an unknown conversation or one
                // whose window is closed, are ignored.
                if (!String.IsNullOrWhiteSpace(e.conversationID))
                {
                    ConversationViewModel cvm = SharedDataService.GetConversation(e.conversationID);
                    if (cvm != null && !cvm.IsWindowClosed)
                    {
                        // Any message other than exactly TYPING=ON counts as typing stopped. The
                        // sender's number is shown as the matching recipient's Name when a
                        // recipient's address equals it, and TypeingIndicatorMDNs holds each
                        // typing sender once.
                        if (e.XTypeMessage == "TYPING=ON")
                        {
                            string displayText = string.Empty;
                            string mdnEQJid = e.senderMdn;

                            AddressViewModel model = cvm.Recipients.Cast<AddressViewModel>().Where(av => av.Address.Content == e.senderMdn).FirstOrDefault();

                            if (model != null)
                                mdnEQJid = model.Name;

                            if (!cvm.TypeingIndicatorMDNs.Contains(mdnEQJid))
                                cvm.TypeingIndicatorMDNs.Add(mdnEQJid);

                            displayText = string.Empty;

                            // Builds the label by putting a comma before each name and then
                            // dropping the first comma. For example, names N1 and N2 give ",N1,N2"
                            // and then "N1,N2 is typing...". An empty list leaves an empty string
                            // with no suffix.
                            foreach (string typeIndct in cvm.TypeingIndicatorMDNs)
                            {
                                displayText = displayText + "," + typeIndct;
                            }
                            if (displayText.StartsWith(","))
                            {
                                displayText = displayText.Remove(0, 1);
                                displayText += " is typing...";
                            }
                            if (cvm.TypeingIndicatorMDNs.Count > 0)
                            {
                                // Posted to the dispatcher so that the bound indicator properties
                                // change on the UI thread. displayText is captured as it stands
                                // now.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action
                                   (delegate()
                                   {
                                       try
                                       {
                                           if (cvm.TypeingIndicatorMDNs.Count > 0)
                                           {
                                               cvm.TypeingIndicator = true;
                                           }
                                           else
                                           { cvm.TypeingIndicator = false; }
                                           cvm.TypeingIndicatorMDN = displayText;

                                       }
                                       catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
                                   }));
                            }
                        }
                        else
                        {
                            string displayText = string.Empty;
                            string mdnEQJid = e.senderMdn;

                            AddressViewModel model = cvm.Recipients.Cast<AddressViewModel>().Where(av => av.Address.Content == e.senderMdn).FirstOrDefault();

                            if (model != null)
                                mdnEQJid = model.Name;

                            // Removal uses the same name mapping as the start branch. Removing a
                            // name that is not in the list changes nothing, but the label is still
                            // rebuilt and posted.
                            if (cvm.TypeingIndicatorMDNs.Contains(mdnEQJid))
                                cvm.TypeingIndicatorMDNs.Remove(mdnEQJid);

                            displayText = string.Empty;

                            foreach (string typeIndct in cvm.TypeingIndicatorMDNs)
                            {
                                displayText = displayText + "," + typeIndct;
                            }
                            if (displayText.StartsWith(","))
                            {
                                displayText = displayText.Remove(0, 1);
                                displayText += " is typing...";
                            }
                            // The stop branch posts without a count check, so removing the last
                            // typer sets TypeingIndicator to false and clears the label.
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(
                               delegate()
                               {
                                   try
                                   {
                                       if (cvm.TypeingIndicatorMDNs.Count > 0)
                                       {
                                           cvm.TypeingIndicator = true;
                                       }
                                       else
                                       { cvm.TypeingIndicator = false; }
                                       cvm.TypeingIndicatorMDN = displayText;
                                   }
                                   catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
                               }));
                        }
                    }
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "Stacktrace:" + exp.StackTrace)); }
        }

        void WELNEFENMainViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Routes main view model changes. CurrentView opens or closes one of the gallery
            // variants, IsFullsyncDone reports the sync outcome in a tray balloon, and the
            // SendToBack command drops Topmost. The CurrentView checks are separate ifs, but only
            // one of them can match a single current value.
            if (DataContext.GetType() != typeof(WELNEFENMainViewModel))
                return;
            try
            {
                if (!string.IsNullOrEmpty(e.PropertyName))
                {
                    switch (e.PropertyName)
                    {
                        case "CurrentView": if (((WELNEFENMainViewModel)DataContext).CurrentView == ViewNames.Gallery)
                                ShowMediaGalleryView();
                            if (((WELNEFENMainViewModel)DataContext).CurrentView == ViewNames.GalleryFromConversationList)
                            {
                                //If media gallory is open , close it
                                ((WELNEFENMainViewModel)DataContext).IsGalleryOpen = false;
                                // Clears every conversation's gallery flag, after the main
                                // IsGalleryOpen, before the selected conversation's gallery is
                                // built.
                                foreach (ConversationViewModel cvm in ((WELNEFENMainViewModel)DataContext).ConversationListViewModel.ConversationViewModels)
                                {
                                    cvm.IsgalleryOpen = false;
                                }
                                ShowMediaGalleryViewFromConversationSelectedList();
                            }
                            if (((WELNEFENMainViewModel)DataContext).CurrentView == ViewNames.GalleryFromBubble)
                            {
                                //If media gallory is open , close it
                                foreach (ConversationViewModel cvm in ((WELNEFENMainViewModel)DataContext).ConversationListViewModel.ConversationViewModels)
                                {
                                    cvm.IsgalleryOpen = false;
                                }
                                // The carousel opens after the same per-conversation flags are
                                // cleared, and ShowMediaGalleryViewInCarousel then sets the
                                // selected conversation's flag back to true.
                                ShowMediaGalleryViewInCarousel();
                            }
                            if (((WELNEFENMainViewModel)DataContext).CurrentView == ViewNames.HideGalleryFromConversationList)
                                HideMediaGalleryViewFromConversationSelectedList();
                            break;
                        // Runs whether sync succeeded or failed. Both outcomes stop the taskbar
                        // progress started in Window_Loaded and refresh the conversation list
                        // view.
                        case "IsFullsyncDone":
                            ni.BalloonTipTitle = "Message Synchronization Notification";
                            if (((WELNEFENMainViewModel)DataContext).IsFullsyncDone)
                            {
                                ni.BalloonTipIcon = ToolTipIcon.Info;
                                ni.BalloonTipText = "Completed Successfully!";
                                this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                            }
                            else
                            {
                                ni.BalloonTipIcon = ToolTipIcon.Error;
                                ni.BalloonTipText = "Message Synchronization failed! Check log for more details.";
                                this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                            }
                            // The argument is the balloon timeout in milliseconds.
                            ni.ShowBalloonTip(5);
                            ((WELNEFENMainViewModel)DataContext).ConversationListViewModel.RefreshCollectionView();
                            break;
                        case "Command": if (((WELNEFENMainViewModel)DataContext).Command == WELNEFENViewModelCommands.SendToBack)
                            {
                                this.Topmost = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        private void ShowMediaGalleryViewInCarousel()
        {
            // Opens the gallery in carousel mode on the selected conversation, positioned at the
            // message held in SharedDataService.MsgVmForCarousel. It acts only when the list
            // reports the gallery as enabled. It widens the window to 926, turns off edit mode,
            // closes the list-level gallery, marks the conversation's gallery open and restores a
            // minimized window.
            if (DataContext.GetType() != typeof(WELNEFENMainViewModel))
                return;
            try
            {
                WELNEFENMainViewModel vm = (WELNEFENMainViewModel)DataContext;
                if (vm.ConversationListViewModel.IsMediaGalleryEnabled)
                {
                    //Widen the window
                    this.Width = 926;
                    vm.ConversationListViewModel.IsMediaGalleryEnabled = true;
                    vm.ConversationListViewModel.IsInEditModeEnabled = false;
                    if (vm.ConversationListViewModel.IsMediaGalleryOpen)
                        vm.ConversationListViewModel.IsMediaGalleryOpen = false;
                    vm.ConversationListViewModel.SelectedConversation.IsgalleryOpen = true;
                    mediagalleryViewModel = new MediaGalleryViewModel(vm.ConversationListViewModel.SelectedConversation);
                    if (mediagalleryViewModel.FilteredMediaItems != null)
                    {
                        // A selected item is set only when the filtered list exists.
                        mediagalleryViewModel.SetSelectedMediaItem(SharedDataService.MsgVmForCarousel);
                    }
                    // Starts on photos and videos, with Everything remembered as the previous
                    // filter.
                    mediagalleryViewModel.CurrentMediaType = "Photos and Videos";
                    mediagalleryViewModel.PreviousMediaType = "Everything";
                    mediagalleryViewModel.CurrentViewMode = GalleryViewModes.Carousel;
                    mediagalleryViewModel.PropertyChanged += MediagalleryViewModel_PropertyChanged;
                    ctrlMediaGalleryView.DataContext = mediagalleryViewModel;
                    vm.IsGalleryOpen = true;
                    Show();
                    if (this.WindowState == WindowState.Minimized)
                        this.WindowState = WindowState.Normal;
                    BringIntoView();
                    ctrlMediaGalleryView.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        /// <summary>
        /// To show MediaGalleryView
        /// </summary>
        private void ShowMediaGalleryView()
        {
            // Toggles the gallery built from MediaGalleryViewModel(true), using IsGalleryOpen as
            // its state. When it is true, whichever gallery is open is closed and the 302 width
            // comes back; when it is false, a new gallery view model is built and the window
            // widens to 926. In both cases the list keeps the gallery enabled,
            // PreviousSelectedConversation is cleared, and the window is Topmost only while this
            // runs.
            if (DataContext == null)
                return;
            if (DataContext.GetType() != typeof(WELNEFENMainViewModel))
                return;
            try
            {
                this.Topmost = true;
                WELNEFENMainViewModel vm = (WELNEFENMainViewModel)DataContext;
                if (vm.IsGalleryOpen)
                {
                    //Restore window
                    this.Width = 302;  // 125 + 168 + 9
                    vm.IsGalleryOpen = false;
                    vm.ConversationListViewModel.IsMediaGalleryEnabled = true;
                    vm.ConversationListViewModel.IsInEditModeEnabled = true;
                    // Unsubscribing before dropping the reference means the old gallery can no
                    // longer raise Compose or CloseMSB here.
                    mediagalleryViewModel.PropertyChanged -= MediagalleryViewModel_PropertyChanged;
                    ctrlMediaGalleryView.DataContext = null;
                    mediagalleryViewModel = null;
                    ctrlMediaGalleryView.Visibility = Visibility.Collapsed;
                    if (vm.ConversationListViewModel.SelectedConversation != null)
                        vm.ConversationListViewModel.SelectedConversation.IsgalleryOpen = false;
                    vm.ConversationListViewModel.IsMediaGalleryOpen = false;

                }
                else
                {
                    //Widen the window
                    this.Width = 926;
                    mediagalleryViewModel = new MediaGalleryViewModel(true);
                    vm.ConversationListViewModel.IsMediaGalleryEnabled = true;
                    vm.ConversationListViewModel.IsInEditModeEnabled = false;

                    mediagalleryViewModel.PropertyChanged += MediagalleryViewModel_PropertyChanged;
                    if (vm.ConversationListViewModel.SelectedConversation != null)
                        vm.ConversationListViewModel.SelectedConversation.IsgalleryOpen = false;

                    ctrlMediaGalleryView.DataContext = mediagalleryViewModel;
                    vm.IsGalleryOpen = true;
                    ctrlMediaGalleryView.Visibility = Visibility.Visible;
                }
                vm.ConversationListViewModel.PreviousSelectedConversation = null;
                this.Topmost = false;
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        private void ShowMediaGalleryViewFromConversationSelectedList()
        {
            // Opens the gallery for the selected conversation when the list reports the gallery as
            // enabled, widening to 926 and turning off edit mode. When the gallery is disabled,
            // only the brief Topmost toggle takes place.
            if (DataContext.GetType() != typeof(WELNEFENMainViewModel))
                return;
            try
            {
                this.Topmost = true;
                WELNEFENMainViewModel vm = (WELNEFENMainViewModel)DataContext;
                if (vm.ConversationListViewModel.IsMediaGalleryEnabled)
                {
                    //Widen the window
                    this.Width = 926;
                    vm.ConversationListViewModel.IsMediaGalleryEnabled = true;
                    vm.ConversationListViewModel.IsInEditModeEnabled = false;
                    // The new view model replaces whatever mediagalleryViewModel held before.
                    mediagalleryViewModel = new MediaGalleryViewModel(vm.ConversationListViewModel.SelectedConversation);
                    mediagalleryViewModel.PropertyChanged += MediagalleryViewModel_PropertyChanged;

                    ctrlMediaGalleryView.DataContext = mediagalleryViewModel;
                    vm.IsGalleryOpen = true;
                    ctrlMediaGalleryView.Visibility = Visibility.Visible;
                }
                this.Topmost = false;
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        private void HideMediaGalleryViewFromConversationSelectedList()
        {
            // Closes the conversation gallery and restores the narrow layout. A null
            // mediagalleryViewModel throws at the unsubscribe and is logged, by which time the
            // width and flags have already been restored.
            if (DataContext.GetType() != typeof(WELNEFENMainViewModel))
                return;
            try
            {
                WELNEFENMainViewModel vm = (WELNEFENMainViewModel)DataContext;
                //Restore window
                this.Width = 302;  // 125 + 168 + 9
                vm.ConversationListViewModel.IsMediaGalleryEnabled = true;
                vm.ConversationListViewModel.IsInEditModeEnabled = true;
                vm.IsGalleryOpen = false;
                mediagalleryViewModel.PropertyChanged -= MediagalleryViewModel_PropertyChanged;
                ctrlMediaGalleryView.DataContext = null;
                mediagalleryViewModel = null;
                ctrlMediaGalleryView.Visibility = Visibility.Collapsed;
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        void MediagalleryViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Compose hands the gallery's chosen item to the main view model to start a
                // message. CloseMSB goes through ShowMediaGalleryView, which closes the gallery
                // while IsGalleryOpen is true.
                switch (e.PropertyName)
                {
                    case "Compose":
                        if (DataContext.GetType() != typeof(WELNEFENMainViewModel))
                            return;
                        WELNEFENMainViewModel vm = (WELNEFENMainViewModel)DataContext;
                        vm.ComposeFromMediaGallery(mediagalleryViewModel.MediaItemToCompose);
                        break;
                    case "CloseMSB":
                        ShowMediaGalleryView();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        private void TaskOpenClick(object sender, EventArgs e)
        {
            // Tray Open item. It restores and raises the window the same way a left click on the
            // tray icon does.
            try
            {
                this.Show();
                if (this.WindowState == WindowState.Minimized)
                    this.WindowState = WindowState.Normal;
                this.BringIntoView();
                this.Activate();
                this.Topmost = true;
                this.Focus();
                this.Topmost = false;
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        private void QuitWELNEFENClick(object sender, EventArgs e)
        {
            // Repeat requests made while the prompt is open are dropped by the flag. The flag is
            // reset after the answer, including after Shutdown has been requested.
            if (!this.isQuitmessageShown)
            {
                this.isQuitmessageShown = true;
                var result = System.Windows.MessageBox.Show("Do you really want to quit Message+ ?", "Message+", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The icon is hidden and cleared before Dispose so it leaves the tray together
                    // with the app. Dispose errors are ignored, so Shutdown still runs.
                    ni.Visible = false;
                    ni.Icon = null;

                    try
                    {
                        ni.Dispose();
                    }
                    catch
                    { }
                    Application.Current.Shutdown();
                }
                this.isQuitmessageShown = false;
            }
        }

        private void ReportErrorClick(object sender, EventArgs e)
        {
            ((WELNEFENMainViewModel)DataContext).OnReportError();
        }

        private void ShowTrayIcon()
        {

            // Builds the tray icon. A left click restores and raises the window, and the context
            // menu offers Open, Report a Problem outside production, a separator and Quit. An
            // exception is logged and leaves the icon or menu only partly built.
            try
            {
                // ni is static and replaced each time this runs. The IsFullsyncDone handling,
                // ShowNotification and QuitWELNEFENClick all use it, so this must have run first.
                ni = new NotifyIcon();
                ni.Icon = new System.Drawing.Icon(path);
                ni.Visible = true;
                ni.Text = "Message+";
                ni.MouseClick += new System.Windows.Forms.MouseEventHandler((sender, args) =>
                {
                    if (args.Button == System.Windows.Forms.MouseButtons.Left)
                    {
                        this.Show();
                        if (this.WindowState == WindowState.Minimized)
                            this.WindowState = WindowState.Normal;
                        this.BringIntoView();
                        this.Activate();
                        this.Topmost = true;
                        // focus if not focused
                        this.Focus();
                        this.Topmost = false;
                    }
                });

                ni.ContextMenu = new System.Windows.Forms.ContextMenu();
                var ni_open = new System.Windows.Forms.MenuItem("Open Message+", new EventHandler(TaskOpenClick));
                ni.ContextMenu.MenuItems.Add(ni_open);
                if (!SharedDataService.IsProduction)
                {
                    var ni_iov = new System.Windows.Forms.MenuItem("Report a Problem", new EventHandler(ReportErrorClick));
                    ni.ContextMenu.MenuItems.Add(ni_iov);
                }
                // Windows Forms draws a MenuItem whose text is "-" as a separator line.
                var ni_separater = new System.Windows.Forms.MenuItem("-");
                ni.ContextMenu.MenuItems.Add(ni_separater);
                var ni_quit = new System.Windows.Forms.MenuItem("Quit Message+", new EventHandler(QuitWELNEFENClick));
                ni.ContextMenu.MenuItems.Add(ni_quit);
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }
        private void ShowNotification(Message msg)
        {
            // Shows a balloon for a message and attaches a click handler that raises the window
            // and opens the message's conversation. A body longer than 25 characters is cut to its
            // first 25 plus "...", so a 40-character body shows 28 characters. A blank body shows
            // a new-MMS text instead, and a null message shows no balloon.
            try
            {
                // The handler captures msg, so clicking the balloon opens that message's
                // conversation.
                ni.BalloonTipClicked += new EventHandler((sender, args) =>
                    {
                        this.Show();
                        if (this.WindowState == WindowState.Minimized)
                            this.WindowState = WindowState.Normal;
                        this.BringIntoView();
                        this.Activate();
                        this.Topmost = true;
                        // focus if not focused
                        this.Focus();
                        ConversationViewModel cm = ((WELNEFENMainViewModel)DataContext).ConversationListViewModel.GetConversation(msg.ConversationId);
                        if (cm != null)
                            cm.ShowConversationWindow();
                        this.Topmost = false;
                    });
                if (msg != null)
                {
                    ni.BalloonTipTitle = "New Message from " + msg.SenderMDN;
                    if (!String.IsNullOrWhiteSpace(msg.Body))
                    {
                        string bodyMessage = string.Empty;
                        //text message
                        if (msg.Body.Length > 25)
                        {
                            bodyMessage = (msg.Body).Substring(0, 25) + "...";
                        }
                        else
                        {
                            bodyMessage = msg.Body;
                        }
                        ni.BalloonTipText = bodyMessage;
                        ni.BalloonTipIcon = ToolTipIcon.Info;
                    }
                    else
                    {
                        ni.BalloonTipText = "New MMS from " + msg.SenderMDN;
                        ni.BalloonTipIcon = ToolTipIcon.Info;
                    }
                    // The beep plays together with the balloon, and only when there is a message
                    // to show.
                    System.Media.SystemSounds.Beep.Play();

                    ni.ShowBalloonTip(5);
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }
        private void CheckUpdates()
        {
            string versionUrl = "https://downloads.example/downloads/WELNEFENDesktopVersion.txt";
            string packageUrl = "https://downloads.example/downloads/Message+.exe";

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(
            delegate(object sender, DoWorkEventArgs e)
            {
                try
                {
                    string lastCheckUpdateDatetime = "";
                    lastCheckUpdateDatetime = WinWELNEFENDataLibrary.Models.UserSettings.LastCheckUpdateDateTime;

                    if (lastCheckUpdateDatetime != "")
                    {
                        // Parsed with the current culture, matching how DateTime.Now.ToString()
                        // saved it below. A parse failure is logged, and the check is skipped.
                        DateTime lastCheckDatetime = DateTime.Parse(lastCheckUpdateDatetime);
                        int difference = (DateTime.Now.Subtract(lastCheckDatetime)).Days;
                        // Days counts whole days only, so 13 days and 23 hours still gives 13 and
                        // the check is skipped.
                        if (difference < 14)
                            //less than 14 days since the last check
                            return;
                    }

                    // The request, response stream and reader all run synchronously on the worker
                    // thread.
                    WebRequest request = WebRequest.Create(versionUrl);
                    WebResponse response = request.GetResponse();
                    Stream data = response.GetResponseStream();
                    StreamReader reader = new StreamReader(data);
                    string desktopVersion = reader.ReadToEnd();
                    WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry("Version info in WELNEFENDesktopVersion.txt:" + desktopVersion));
                    string[] splittedUrl = desktopVersion.Split(new char[] { '.' });
                    // Text that is not exactly four dot-separated parts is logged as invalid. A
                    // part that is not a number makes Convert.ToInt32 throw, and that is logged
                    // too.
                    if (splittedUrl.Length == 4)
                    {
                        Version currentVersion = Assembly.GetEntryAssembly().GetName().Version;
                        Version remoteVersion = new Version(Convert.ToInt32(splittedUrl[0]), Convert.ToInt32(splittedUrl[1]), Convert.ToInt32(splittedUrl[2]), Convert.ToInt32(splittedUrl[3]));
                        if (currentVersion < remoteVersion)
                        {
                            //New version available
                            //Pickup from download URL
                            WinWELNEFENDataLibrary.Models.UserSettings.LastCheckUpdateDateTime = DateTime.Now.ToString();
                            WinWELNEFENDataLibrary.Models.UserSettings.SaveLastCheckUpdateDateTime();

                            // The prompt is shown from the worker thread. OK opens the installer
                            // URL through the shell.
                            var result = System.Windows.MessageBox.Show("Update for a new version of the Message+ application is available. Do you want to upgrade now ?", "Message+", MessageBoxButton.OKCancel);
                            if (result == MessageBoxResult.OK)
                                Process.Start(packageUrl);
                        }
                    }
                    else
                    {
                        WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry("Invalid version info in WELNEFENDesktopVersion.txt"));
                    }
                }
                catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + exp.StackTrace)); }
            }
            );
            bw.RunWorkerAsync();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Drags the window by the grid when the left button is down and the window is in
                // the normal state, closing the selected conversation's preview first. DragMove
                // throws if the left button is no longer pressed, and that is logged.
                if (e.LeftButton == MouseButtonState.Pressed && this.WindowState == WindowState.Normal)
                {
                    var vm = (WELNEFENMainViewModel)DataContext;
                    if ((vm != null) && (vm.ConversationListViewModel.SelectedConversation != null))
                        vm.ConversationListViewModel.SelectedConversation.ClosePreviewWindowCommand.Execute(null);

                    DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry("Error occured while Dragging the Window: " + exp.Message + exp.StackTrace)); }
            catch { }
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                // Minimizes but keeps a taskbar button, unlike CloseButton_Click, which hides the
                // window so that only the tray can bring it back.
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = true;
                e.Handled = true;
            }
            catch (Exception exp) { Logger.Log(new LogEntry("Error occured while Minimizing the Window: " + exp.Message + exp.StackTrace)); }
            catch { }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same effect as cancelling a close: the window is minimized and hidden, and it
                // stays reachable from the tray icon.
                this.WindowState = WindowState.Minimized;
                this.Hide();
                e.Handled = true;
            }
            catch (Exception exp) { Logger.Log(new LogEntry("Error occured while Minimizing the Window: " + exp.Message + exp.StackTrace)); }
        }

        /// <summary>
        /// To open the Contacts in
        /// flyout panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnContacts_Click(object sender, RoutedEventArgs e)
        {
            PopUpMenu.IsOpen = false;
            if (DataContext.GetType() == typeof(WELNEFENMainViewModel))
            {
                ((WELNEFENMainViewModel)DataContext).OnShowContacts();
                // Set before GetAddressBook, so the flag is already in place when the address book
                // is requested.
                SharedDataService.IsBUACalledFromContacts = true;
                 ((WELNEFENMainViewModel)DataContext).GetAddressBook();
            }
        }

        /// <summary>
        /// To open the Sync stuffs in
        /// flyout panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            PopUpMenu.IsOpen = false;
            if (DataContext.GetType() == typeof(WELNEFENMainViewModel))
                ((WELNEFENMainViewModel)DataContext).OnSync();
        }

        /// <summary>
        /// Closes the menu; the button's ReportErrorCommand sends the report.
        /// </summary>
        private void btnReportError_Click(object sender, RoutedEventArgs e)
        {
            PopUpMenu.IsOpen = false;
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                PopUpMenu.IsOpen = true;
                // Focus moves to the first menu button so the opened menu takes keyboard input.
                btnContacts.Focus();
              
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
           
        }

        /// <summary>
        /// To open the Settings stuffs in
        /// flyout panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        SettingsMainView _settingsView;
        /// <summary>
        /// _bWindowFlag is true while a settings window created here is open, and its Closed
        /// handler resets it. settings_timer and timer are one-second timers, created on first use
        /// and reused, that clear Topmost after a window has been raised.
        /// </summary>
        Boolean _bWindowFlag = false;
        DispatcherTimer settings_timer;
        DispatcherTimer timer;

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            PopUpMenu.IsOpen = false;
            try
            {
                // The first click creates the settings window on SettingsMainVM, shows it topmost
                // and starts the timer that lowers it after one second. Later clicks, while it is
                // open, find it by the Name "Settings" and restore and raise it the same way.
                if (_bWindowFlag == false)
                {
                    _settingsView = new SettingsMainView();
                    _settingsView.DataContext = ((WELNEFENMainViewModel)DataContext).SettingsMainVM;
                    //Set Topmost False for the other Windows
                    foreach (Window window in App.Current.Windows)
                    {
                        // Only windows of exactly this main view type are lowered, so the settings
                        // window can sit above them.
                        if (window.GetType() == typeof(WELNEFENMainView))
                            window.Topmost = false;
                    }
                    _settingsView.Topmost = true;
                    _settingsView.Show();
                    _settingsView.Closed += new System.EventHandler(_settingsView_Closed);

                    _bWindowFlag = true;

                    //Set Topmost true for the Selected Window for some Time
                    if (settings_timer == null)
                    {
                        settings_timer = new DispatcherTimer();
                        settings_timer.Interval = new TimeSpan(0, 0, 0, 1); //(Days, Hours, Minutes, Seconds)
                        settings_timer.Tick += new EventHandler(settings_timer_Tick1);
                    }
                    settings_timer.Start();
                }
                else
                {
                    foreach (Window window in App.Current.Windows)
                    {
                        if (window.Name == "Settings")
                        {
                            window.Activate();
                            if (window.WindowState == WindowState.Minimized)
                            {
                                window.WindowState = WindowState.Normal;
                            }

                            window.Topmost = true;
                            window.Show();

                            //Set Topmost true for the Selected Window for some Time
                            if (settings_timer == null)
                            {
                                settings_timer = new DispatcherTimer();
                                settings_timer.Interval = new TimeSpan(0, 0, 0, 1); //(Days, Hours, Minutes, Seconds)
                                settings_timer.Tick += new EventHandler(settings_timer_Tick1);
                            }
                            settings_timer.Start();
                        }
                    }
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }
        }

        //Set TopMost=False for the Settings Window
        void settings_timer_Tick1(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once for each Start.
            settings_timer.Stop();
            try
            {
                if (_settingsView != null)
                    _settingsView.Topmost = false;
            }
            catch (Exception) { }
        }

        //Set TopMost=False for the Settings Window
        void timer_Tick1(object sender, EventArgs e)
        {
            // Stops the timer shared with Window_PreviewMouseDown, and then lowers the settings
            // window rather than this one.
            timer.Stop();
            try
            {
                if (_settingsView != null)
                    _settingsView.Topmost = false;
            }
            catch (Exception) { }
        }

        void _settingsView_Closed(object sender, EventArgs e)
        {
            // Lets the next click create a fresh settings window.
            _bWindowFlag = false;            
        }

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            MinimizeWindow(sender, e);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            CloseButton_Click(sender, e);
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // A maximize request is turned back into Normal, so the window does not stay
            // maximized. Topmost is raised around the change and lowered again afterwards.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.Topmost = true;
                this.WindowState = System.Windows.WindowState.Normal;
                this.Topmost = false;
            }
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any press while the window is in the normal state makes it topmost for about one
            // second, after which timer_Tick lowers it. The check already requires Normal, so
            // assigning Normal here leaves the state as it is.
            if (this.WindowState == WindowState.Normal)
            {
                this.Topmost = true;
                this.WindowState = WindowState.Normal;


                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 1); //(Days, Hours, Minutes, Seconds)
                    timer.Tick += new EventHandler(timer_Tick);
                }
                timer.Start();

            }
        }

        //Set TopMost=False for this Window
        void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            try
            {
                this.Topmost = false;
            }
            catch (Exception) { }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press that reaches this handler drops Topmost straight away.
            this.Topmost = false;
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus drops Topmost, so the window does not stay above others while not in
            // use.
            this.Topmost = false;
        }

        FeedbackWindow _feedbackWindow = null; 

        private void btnFeedbck_Click(object sender, RoutedEventArgs e)
        {
            PopUpMenu.IsOpen = false;
            try
            {
                // _feedbackWindow is null when no feedback window is open. The first click creates
                // and shows one, and later clicks find the open FeedbackWindow and restore and
                // raise it. Its Closed handler clears the field so that the next click creates a
                // new window.
                if (_feedbackWindow == null)
                {
                    _feedbackWindow = new FeedbackWindow();
                    _feedbackWindow.Closed -= _feedbackWindow_Closed;
                    _feedbackWindow.Closed += _feedbackWindow_Closed;
                    //Set Topmost False for the other Windows
                    foreach (Window window in App.Current.Windows)
                    {
                        if (window.GetType() == typeof(WELNEFENMainView))
                            window.Topmost = false;
                    }
                    // Setting Topmost on and then off brings the new window to the front without
                    // pinning it there.
                    _feedbackWindow.Topmost = true;
                    _feedbackWindow.Show();
                    _feedbackWindow.Topmost = false;
                }
                else
                {
                    //bring window to front
                    foreach (Window window in App.Current.Windows)
                    {
                        if (window.GetType() == typeof(FeedbackWindow))
                        {
                            window.Activate();
                            if (window.WindowState == WindowState.Minimized)
                            {
                                window.WindowState = WindowState.Normal;
                            }
                            window.Topmost = true;
                            window.Show();
                        }
                    }
                }
            }
            catch (Exception exp) { Logger.Log(new LogEntry(exp.Message + "StackTrace :  " + exp.StackTrace)); }

        }

        void _feedbackWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the reference is what lets btnFeedbck_Click create a new window the next
            // time.
            _feedbackWindow = null;
        }
    }
}
