/*
 * Drives the main window: it owns the conversation list and compose view models, shares static
 * contacts and addresses view models, and turns their commands into new windows or CurrentView
 * changes. Construction loads contacts and addresses, subscribes to network events, and checks the
 * address book at once and then hourly. An address book fetch runs through GetAddressBook, a
 * delayed worker that calls the web service, a status handler, and a save worker that merges
 * contacts and stores the update stamp. Message sync runs IMAPAdapter.PerformSync on a worker
 * whose completion sets the full-sync flags and clears IsBusy through the UI dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using WinWELNEFENClient.Views;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENClient.Helpers;
using System.Threading;
using System.Windows.Threading;
using System.Timers;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Enums;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using WinWELNEFENClient.Converters;
using WinWELNEFENClient.IMAPCommunicationLayer;
using WinWELNEFENClient.Utilities;
using System.Web.Script.Serialization;
using WinWELNEFENCommon.Utilities;
using System.ServiceModel;
using WinWELNEFENClient.Enums;
using WinWELNEFENClient.ViewModels.Enums;
using WinWELNEFENClient.WebAddressBook;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Every bindable setter in this class stores its backing field first and then calls the
    /// inherited RaisePropertyChanged with a lambda naming the property, so a binding that re-reads
    /// on notification sees the new value.
    /// </summary>
    public class WELNEFENMainViewModel : BaseViewModel
    {
        #region Constructor
        /// <summary>
        /// Raised again with this view model as sender each time the conversation list view model
        /// reports a deleted attachment, so listeners of the main view model get those
        /// notifications without subscribing to the list.
        /// </summary>
        public event EventHandler<MessageEventArgs> AttachmentDeleted;
        public bool IsErrorMessageShown = false;
        /// <summary>
        /// Holds the one open contacts window. OnShowContacts creates it only when this is null,
        /// and ContactsWindow_Closed resets it to null so the next call builds a new one.
        /// </summary>
        ContactsWindow ContactsWindow;
        /// <summary>
        /// These three theme editor windows share one pattern: the matching
        /// OnShow...CustomizationView method creates a window only when its field is null, and that
        /// window's Closed handler unsubscribes itself and clears the field.
        /// </summary>
        WinWELNEFENClient.Views.ThemeEditor.ThemeBackgroundView ThemeBackgroundView;
        WinWELNEFENClient.Views.ThemeEditor.ThemeConverstionView ThemeConverstionView;
        WinWELNEFENClient.Views.ThemeEditor.ThemeFontSelectionView ThemeFontSelectionView;
        /// <summary>
        /// Created by StartWebAddressBookSyncTimer. As a DispatcherTimer it raises Tick on the
        /// dispatcher of the thread that created it, so WebAddressBookSyncTimer_Tick runs there.
        /// </summary>
        DispatcherTimer WebAddressBookSyncTimer;

        /// <summary>
        /// Retry budget for RetryGetAddressBook. Each ERROR or GatewayTimeout status
        /// post-decrements it, so with the starting value 5 the values 5, 4, 3, 2 and 1 each
        /// schedule a retry and the sixth failure in a row only logs. An OK status resets it to 5
        /// when it has dropped. Being static, it is shared by every instance.
        /// </summary>
        private static int nMaxRetryCount = 5;
        /// <summary>
        /// Builds the shared contacts and addresses view models, wires child and network events,
        /// sets the offline indicator from an immediate connectivity check, and runs one address
        /// book check at once, before the hourly timer first ticks.
        /// </summary>
        public WELNEFENMainViewModel()
        {
            //Create Contacts ViewModel and load contacts from database on application startup.
            _contactsViewModel = new ContactsViewModel();
            _contactsViewModel.ReloadContacts();

            // Both static backing fields are assigned directly, so each construction replaces any
            // instance the lazy static getters created earlier with a freshly loaded one.
            _addressesViewModel = new AddressesViewModel();
            _addressesViewModel.LoadAddresses();
            ConversationListViewModel = new ConversationListViewModel();
            // The handler watches the list's Command property and opens compose windows or
            // switches CurrentView. See _conversationListViewModel_PropertyChanged.
            ConversationListViewModel.PropertyChanged += new PropertyChangedEventHandler(_conversationListViewModel_PropertyChanged);
            // Removing before adding leaves at most one subscription of this handler. Removing a
            // delegate that is not subscribed does nothing.
            ConversationListViewModel.AttachmentDeleted -= new EventHandler<MessageEventArgs>(ConversationListViewModel_AttachmentDeleted);
            ConversationListViewModel.AttachmentDeleted += new EventHandler<MessageEventArgs>(ConversationListViewModel_AttachmentDeleted);
            // NetworkChange events are static and raised on thread-pool threads. The delegates
            // keep this instance reachable, and the handlers reach the UI only through a
            // BackgroundWorker and the application dispatcher.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(AvailabilityChanged);
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            // Synchronous check on the constructing thread. Its result only chooses the initial
            // NoInternetAccess value and whether pending events are processed now; later changes
            // arrive through the two network handlers.
            bool isconnected = CommonUtility.IsConnectedToInternet();
            if (isconnected)
            {
                NoInternetAccess = Visibility.Collapsed;
                try
                {
                    // Pending events are processed off the constructing thread. No completion
                    // handler is attached, so the worker is started and not followed up.
                    System.ComponentModel.BackgroundWorker bwnetcon = new System.ComponentModel.BackgroundWorker();
                    bwnetcon.DoWork += new DoWorkEventHandler(proceseventsworker_DoWork);
                    bwnetcon.RunWorkerAsync();
                }
                catch (System.Exception ex)
                {
                    // Only failures while creating or starting the worker reach this catch. An
                    // exception thrown inside DoWork is captured by the BackgroundWorker instead.
                    Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                }
            }
            else
            {
                // Offline at startup: neither event processing nor sync starts here. That is left
                // to the network handlers once connectivity returns.
                NoInternetAccess = Visibility.Visible;
            }

            //Web Address Book sync timer
            StartWebAddressBookSyncTimer();
            // Called once directly because a DispatcherTimer first ticks only after a full
            // interval, here an hour. The handler ignores its sender and arguments.
            WebAddressBookSyncTimer_Tick(this, EventArgs.Empty);
        }
        private object lockobj = new object();
        /// <summary>
        /// Creates and starts the address book timer. The TimeSpan arguments are days, hours,
        /// minutes, seconds and milliseconds, so the interval is one hour.
        /// </summary>
        private void StartWebAddressBookSyncTimer()
        {
            WebAddressBookSyncTimer = new DispatcherTimer();
            WebAddressBookSyncTimer.Interval = new TimeSpan(0, 1, 0, 0, 0);
            WebAddressBookSyncTimer.Tick += new EventHandler(WebAddressBookSyncTimer_Tick);
            WebAddressBookSyncTimer.Start();
        }

        /// <summary>
        /// Decides whether to fetch the address book. With no stored last-update stamp it always
        /// fetches. Otherwise it fetches only when the stamp is more than 24 hours old: a stamp 25
        /// hours back gives TotalHours 25 and fetches, while one 23 hours back is skipped until a
        /// later tick.
        /// </summary>
        private void WebAddressBookSyncTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                    if (string.IsNullOrWhiteSpace(WinWELNEFENDataLibrary.Models.UserSettings.AddressBookLastUpdateDateTime))
                    {
                        // Cleared so that a NotFound result from this fetch shows the backup
                        // assistant only when the user has not opted out. When the flag is true
                        // the assistant is shown unconditionally, as for a request from the
                        // contacts window.
                        SharedDataService.IsBUACalledFromContacts = false;
                        GetAddressBook();
                    }
                    else
                    {
                        try
                        {
                            // The stored stamp must match this pattern exactly, with a 24-hour
                            // clock. A null format provider means the current culture, and any
                            // mismatch throws FormatException, which is logged and skips the fetch
                            // for this tick.
                            DateTime dt = DateTime.ParseExact(WinWELNEFENDataLibrary.Models.UserSettings.AddressBookLastUpdateDateTime, "yyyy-MM-dd HH:mm:ss", null);
                            // Subtract compares raw ticks, so the parsed stamp is treated as local
                            // time just like DateTime.Now.
                            if (DateTime.Now.Subtract(dt).TotalHours > 24)
                            {
                                GetAddressBook();
                            }
                        }
                        catch (FormatException fe)
                        {
                            Logger.Log(new LogEntry(fe.Message + "StackTrace :  " + fe.StackTrace));
                        }
                    }
            }
            catch (System.Exception ex)
            {
                // Catches everything else, so an exception never propagates out of the tick
                // handler into the dispatcher.
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        /// <summary>
        /// Passes the conversation list's event arguments through unchanged; only the sender
        /// becomes this view model.
        /// </summary>
        void ConversationListViewModel_AttachmentDeleted(object sender, MessageEventArgs e)
        {
            AttachmentDeleted(this, e);
        }


        /// <summary>
        /// Gets or sets whether the Gallery View is open, when app is in background
        /// </summary>
        public bool IsGalleryOpen
        {
            get;
            set;
        }


        /// <summary>
        /// Visibility of the offline indicator: Visible after a failed connectivity check,
        /// Collapsed after a successful one. Apart from the constructor, it is set only inside
        /// Dispatcher.BeginInvoke callbacks, so the notification is raised on the UI thread.
        /// </summary>
        public Visibility NoInternetAccess
        {
            get { return _NoInternetAccess; }
            set
            {
                _NoInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
            }
        }
        #endregion

        /// <summary>
        /// Gets The User's Nick Name.
        /// </summary>
        public string UserNickName
        {
            get
            {
                // Built on every read from the current UserSettings.NickName and never announced
                // through PropertyChanged, so a binding sees a new nick name only when it
                // re-reads. A null nick name yields just the suffix.
                return UserSettings.NickName + "'s Messages";
            }
        }

        /// <summary>
        /// Gets or sets ConversationListViewModel.
        /// </summary>
        public ConversationListViewModel ConversationListViewModel { get; set; }

        /// <summary>
        /// Gets or sets SettingsMainViewModel.
        /// </summary>
        public SettingsMainViewModel SettingsMainVM { get; set; }

        /// <summary>
        /// Gets or sets ComposeViewModel.
        /// </summary>
        public ComposeViewModel ComposeViewModel
        {
            // Creates the compose view model on first read and subscribes this class's handler.
            // Unlike the setter, the lazy creation raises no change notification.
            get
            {
                if (_composeViewModel == null)
                {
                    _composeViewModel = new ComposeViewModel();
                    _composeViewModel.PropertyChanged -= new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                    _composeViewModel.PropertyChanged += new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                }
                return _composeViewModel;
            }
            set
            {
                _composeViewModel = value;
                // The assigned value must not be null, because it is dereferenced right here to
                // subscribe the handler. Remove-then-add keeps a single subscription on the new
                // instance.
                _composeViewModel.PropertyChanged -= new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                _composeViewModel.PropertyChanged += new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                RaisePropertyChanged(() => this.ComposeViewModel);
            }
        }

        /// <summary>
        /// Gets or sets MediaGalleryViewModel.
        /// </summary>
        public MediaGalleryViewModel MediaGalleryViewModel
        {
            get
            {
                return _mediaGalleryViewModel;
            }
            set
            {
                _mediaGalleryViewModel = value;
                RaisePropertyChanged(() => this.MediaGalleryViewModel);
            }
        }

        /// <summary>
        /// Gets or sets CurrentView.
        /// </summary>
        public ViewNames CurrentView
        {
            get
            {
                return _currentView;
            }
            // Raises PropertyChanged even when the value is unchanged, so assigning the same view
            // again still notifies bindings.
            set
            {
                _currentView = value;
                RaisePropertyChanged(() => CurrentView);
            }
        }

        /// <summary>
        /// Gets or sets whether ComposeDataSet is set.
        /// </summary>
        public bool IsComposeDataSet
        {
            // Set to true just before a forward or reply compose window is opened from the
            // conversation list. This class never sets it back to false.
            get
            {
                return _isComposeDataSet;
            }
            set
            {
                _isComposeDataSet = value;
                RaisePropertyChanged(() => IsComposeDataSet);
            }
        }
        /// <summary>
        /// Static, so every WELNEFENMainViewModel and every static caller see the same instance.
        /// </summary>
        static AddressesViewModel _addressesViewModel;
        /// <summary>
        /// Gets AddressesViewModel.
        /// </summary>
        public static AddressesViewModel AddressesViewModel
        {
            // Lazily creates and loads the addresses view model when the static field is null, for
            // example when a static caller reads it before any instance has been constructed.
            // Otherwise the constructor has already filled the field.
            get
            {
                if (_addressesViewModel == null)
                {
                    _addressesViewModel = new AddressesViewModel();
                    _addressesViewModel.LoadAddresses();
                }
                return _addressesViewModel;
            }
            set
            {
                // No null check: assigning null makes the next read create and load a new
                // instance.
                _addressesViewModel = value;
            }
        }

        /// <summary>
        /// Static backing field shared by all instances. The constructor creates it and calls
        /// ReloadContacts, whereas the lazy getter below only constructs it without reloading.
        /// </summary>
        static ContactsViewModel _contactsViewModel;
        /// <summary>
        /// Gets ContactsViewModel.
        /// </summary>
        public static ContactsViewModel ContactsViewModel
        {
            get
            {
                if (_contactsViewModel == null)
                {
                    _contactsViewModel = new ContactsViewModel();
                }
                return _contactsViewModel;
            }
        }

        /// <summary>
        /// Gets or sets whether IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            // OnSync sets this to true before PerformSync. The sync completion handler and the
            // failure paths clear it through Application.Current.Dispatcher.BeginInvoke at Send
            // priority, so the notification is raised on the UI thread.
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Gets or sets whether fullsync is done.
        /// </summary>
        public bool IsFullsyncDone
        {
            // Written together with SharedDataService.IsFullSyncCompleted in
            // bw_RunWorkerCompleted. It is true only when the sync worker's result was true.
            get
            {
                return _isFullsyncDone;
            }
            set
            {
                _isFullsyncDone = value;
                RaisePropertyChanged(() => IsFullsyncDone);
            }
        }

        /// <summary>
        /// Gets or sets LockVisibility.
        /// </summary>
        public Visibility LockVisibility
        {
            // Each of these six visibility properties starts Collapsed through its backing field
            // declared at the end of the class, and raises a notification on every set.
            get
            {
                return _lockVisibility;
            }
            set
            {
                _lockVisibility = value;
                RaisePropertyChanged(() => LockVisibility);
            }
        }

        /// <summary>
        /// Gets or sets UnLockVisibility.
        /// </summary>
        public Visibility UnLockVisibility
        {
            get
            {
                return _unlockVisibility;
            }
            set
            {
                _unlockVisibility = value;
                RaisePropertyChanged(() => UnLockVisibility);
            }
        }

        /// <summary>
        /// Gets or sets DeleteVisibility.
        /// </summary>
        public Visibility DeleteVisibility
        {
            get
            {
                return _deleteVisibility;
            }
            set
            {
                _deleteVisibility = value;
                RaisePropertyChanged(() => DeleteVisibility);
            }
        }

        /// <summary>
        /// Gets or sets CopyMessageVisibility.
        /// </summary>
        public Visibility CopyMessageVisibility
        {
            get
            {
                return _copyVisibility;
            }
            set
            {
                _copyVisibility = value;
                RaisePropertyChanged(() => CopyMessageVisibility);
            }
        }

        /// <summary>
        /// Gets or sets ReplyToSenderVisibility.
        /// </summary>
        public Visibility ReplyToSenderVisibility
        {
            get
            {
                return _replyToSenderVisibility;
            }
            set
            {
                _replyToSenderVisibility = value;
                RaisePropertyChanged(() => ReplyToSenderVisibility);
            }
        }

        /// <summary>
        /// Gets or sets ForwardMessageVisibility.
        /// </summary>
        public Visibility ForwardMessageVisibility
        {
            get
            {
                return _forwardMessageVisibility;
            }
            set
            {
                _forwardMessageVisibility = value;
                RaisePropertyChanged(() => ForwardMessageVisibility);
            }
        }

        /// <summary>
        /// Gets or sets Command.
        /// </summary>
        public WELNEFENViewModelCommands Command
        {
            get
            {
                return _command;
            }
            // Most command handlers assign HideAppbar when they finish. Because there is no
            // equality check, the view is notified each time, even when the value is already
            // HideAppbar.
            set
            {
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }
        #region Commands

        /// <summary>
        /// Gets or sets NewMessageCommand.
        /// </summary>
        public DelegateCommand NewMessageCommand
        {
            // Like every DelegateCommand property here, the command is created on first read and
            // cached, and its can-execute lambda returns true, so the command is always enabled.
            get
            {
                if (_newMessageCommand == null)
                {
                    _newMessageCommand = new DelegateCommand(OnCompose, () => true);
                }
                return _newMessageCommand;
            }
            set
            {
                _newMessageCommand = value;
            }
        }

        /// <summary>
        /// Show the compose view.
        /// </summary>
        public void OnCompose()
        {
            // Builds a new compose view model on every call instead of reusing the lazily created
            // ComposeViewModel property, so each new message gets its own window and state.
            ComposeViewModel vm = new ComposeViewModel();
            vm.PropertyChanged -= new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
            vm.PropertyChanged += new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);

            ShowComposeView(vm);
        }

        /// <summary>
        /// Gets or sets DeleteConversationCommand.
        /// </summary>
        public DelegateCommand DeleteConversationCommand
        {
            get
            {
                if (_deleteConversationCommand == null)
                {
                    _deleteConversationCommand = new DelegateCommand(OnDeleteConversation, () => true);
                }
                return _deleteConversationCommand;
            }
            set
            {
                _deleteConversationCommand = value;
            }
        }

        /// <summary>
        /// Delete the selected conversation.
        /// </summary>
        void OnDeleteConversation()
        {
            try
            {
                // HideAppbar is assigned before the early return as well, so the app bar closes
                // even when no conversation is selected.
                Command = WELNEFENViewModelCommands.HideAppbar;
                if (ConversationListViewModel.SelectedConversation == null)
                    return;
                // A blocking Yes/No prompt that names the conversation's recipients. Only Yes
                // deletes; HideAppbar is assigned again afterwards either way.
                MessageBoxResult Result = System.Windows.MessageBox.Show("Do you want to delete the selected conversation : "
                                                                + ConversationListViewModel.SelectedConversation.RecepientNamesShortString + " ?",
                                                                "Message+", MessageBoxButton.YesNo);
                if (Result == MessageBoxResult.Yes)
                {
                    // The deletion is delegated to the conversation list view model, and no
                    // conversation is passed to it.
                    ConversationListViewModel.OnDeleteConversation();
                }
                Command = WELNEFENViewModelCommands.HideAppbar;
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Gets or sets CopyMessageTextCommand.
        /// </summary>
        public DelegateCommand CopyMessageTextCommand
        {
            get
            {
                if (_copyMessageTextCommand == null)
                {
                    _copyMessageTextCommand = new DelegateCommand(OnCopyMessageText, () => true);
                }

                return _copyMessageTextCommand;
            }
            set
            {
                _copyMessageTextCommand = value;
            }
        }

        /// <summary>
        /// Copy the selected message.
        /// </summary>
        void OnCopyMessageText()
        {
            try
            {
                // Both a selected conversation and a selected message are required. If either is
                // null the method returns without hiding the app bar. Reply, forward and message
                // info use the same guards.
                if (ConversationListViewModel.SelectedConversation == null)
                    return;
                if (ConversationListViewModel.SelectedConversation.SelectedMessage == null)
                    return;
                ConversationListViewModel.SelectedConversation.SelectedMessage.OnCopyMessageText();
                Command = WELNEFENViewModelCommands.HideAppbar;
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Gets or sets ReplyToSenderCommand.
        /// </summary>
        public DelegateCommand ReplyToSenderCommand
        {
            get
            {
                if (_replyToSenderCommand == null)
                {
                    _replyToSenderCommand = new DelegateCommand(OnReplyToSender, () => true);
                }
                return _replyToSenderCommand;
            }
            set
            {
                _replyToSenderCommand = value;
            }
        }

        /// <summary>
        /// Reply to the sender of the selected message.
        /// </summary>
        public void OnReplyToSender()
        {
            try
            {
                // The reply is delegated to the selected message view model's OnReply. When the
                // list's Command becomes ReplyToSender, _conversationListViewModel_PropertyChanged
                // is what opens a reply window.
                if (ConversationListViewModel.SelectedConversation == null)
                    return;
                if (ConversationListViewModel.SelectedConversation.SelectedMessage == null)
                    return;
                ConversationListViewModel.SelectedConversation.SelectedMessage.OnReply();
                Command = WELNEFENViewModelCommands.HideAppbar;
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Gets or sets ForwardMessageCommand.
        /// </summary>
        public DelegateCommand ForwardMessageCommand
        {
            get
            {

                if (_forwardMessageCommand == null)
                {
                    _forwardMessageCommand = new DelegateCommand(OnForwardMessage, () => true);
                }
                return _forwardMessageCommand;
            }
            set
            {
                _forwardMessageCommand = value;
            }
        }

        /// <summary>
        /// Forward the selected message to a recipient.
        /// </summary>
        public void OnForwardMessage()
        {
            try
            {
                // Forwarding is delegated to the selected message's OnForward. A ForwardMessage
                // command on the list is handled in _conversationListViewModel_PropertyChanged,
                // which copies any attachment into a new compose window.
                if (ConversationListViewModel.SelectedConversation == null)
                    return;
                if (ConversationListViewModel.SelectedConversation.SelectedMessage == null)
                    return;
                ConversationListViewModel.SelectedConversation.SelectedMessage.OnForward();
                Command = WELNEFENViewModelCommands.HideAppbar;

            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }



        }



        private DelegateCommand _forwardMessageCommand;

        /// <summary>
        /// Gets or sets ShowMessageInfoCommand.
        /// </summary>
        public DelegateCommand ShowMessageInfoCommand
        {
            get
            {
                if (_showMessageInfoCommand == null)
                {
                    _showMessageInfoCommand = new DelegateCommand(OnShowdMessageInfo, () => true);
                }
                return _showMessageInfoCommand;
            }
            set
            {
                _showMessageInfoCommand = value;
            }
        }

        /// <summary>
        /// Show message info of the selected message.
        /// </summary>
        void OnShowdMessageInfo()
        {
            try
            {
                if (ConversationListViewModel.SelectedConversation == null)
                    return;
                if (ConversationListViewModel.SelectedConversation.SelectedMessage == null)
                    return;
                // The guard checks the selected message, but the info call goes to the selected
                // conversation's OnShowShowMessageInfo, which receives no argument.
                ConversationListViewModel.SelectedConversation.OnShowShowMessageInfo();
                Command = WELNEFENViewModelCommands.HideAppbar;
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Gets or sets ShowConversationInfoCommand.
        /// </summary>
        public DelegateCommand ShowConversationInfoCommand
        {
            get
            {
                if (_showConversationInfoCommand == null)
                {
                    _showConversationInfoCommand = new DelegateCommand(OnShowdConversationInfo, () => true);
                }
                return _showConversationInfoCommand;
            }
            set
            {
                _showConversationInfoCommand = value;
            }
        }

        /// <summary>
        /// Show Info of the selected conversation
        /// </summary>
        void OnShowdConversationInfo()
        {
            // Unlike the other handlers, this one also checks the list view model for null and has
            // no try block. When a conversation is selected it only hides the app bar.
            if (ConversationListViewModel == null)
                return;
            if (ConversationListViewModel.SelectedConversation == null)
                return;
            Command = WELNEFENViewModelCommands.HideAppbar;
        }

        /// <summary>
        /// Gets or sets DeleteMessageCommand.
        /// </summary>
        public DelegateCommand DeleteMessageCommand
        {
            get
            {
                if (_deleteMessageCommand == null)
                {
                    _deleteMessageCommand = new DelegateCommand(OnDeleteMessage, () => true);
                }
                return _deleteMessageCommand;
            }
            set
            {
                _deleteMessageCommand = value;
            }
        }

        /// <summary>
        /// Delete the selected message.
        /// </summary>
        void OnDeleteMessage()
        {
            try
            {
                if (ConversationListViewModel.SelectedConversation == null)
                    return;
                if (ConversationListViewModel.SelectedConversation.SelectedMessage == null)
                    return;
                // The prompt reads Message.SenderMDN. A selected message whose Message is null
                // therefore lands in the catch below, and nothing is deleted.
                MessageBoxResult Result = System.Windows.MessageBox.Show("Do you want to delete the selected Message from "
                                                        + ConversationListViewModel.SelectedConversation.SelectedMessage.Message.SenderMDN + " ?",
                                                        "Message+", MessageBoxButton.YesNo);
                if (Result == MessageBoxResult.Yes)
                {
                    ConversationListViewModel.SelectedConversation.SelectedMessage.OnDelete();
                }
                Command = WELNEFENViewModelCommands.HideAppbar;
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Gets or sets ReportErrorCommand.
        /// </summary>
        public DelegateCommand ReportErrorCommand
        {
            get
            {
                if (_ReportErrorCommand == null)
                {
                    _ReportErrorCommand = new DelegateCommand(OnReportError, () => true);
                }
                return _ReportErrorCommand;
            }
            set
            {
                _ReportErrorCommand = value;
            }
        }

        /// <summary>
        /// Opens the report dialog on a new STA thread with its own dispatcher loop, independent of
        /// the main UI thread. While the shared IsReportErrorWindowShowing flag is set, further
        /// clicks start a thread that shows nothing and ends.
        /// </summary>
        public void OnReportError()
        {
            Thread t1 = new Thread(() =>
            {
                try
                {
                    if (!SharedDataService.IsReportErrorWindowShowing)
                    {
                        SharedDataService.IsReportErrorWindowShowing = true;
                        var view = new ReportErrorView();
                        ((ReportErrorViewModel)view.DataContext).OnCloseRequest += viewModel_OnCloseRequest;
                        view.Show();
                        // Dispatcher.Run blocks this thread and pumps messages for the window
                        // until its dispatcher shuts down. Without it, a window created on this
                        // thread would receive no input.
                        System.Windows.Threading.Dispatcher.Run();
                    }
                }
                catch (System.Exception exp)
                {
                    Logger.Log(new LogEntry("Error in ReportErrorClick: " + exp.Message + exp.StackTrace));
                }
            });
            // WPF windows can be created only on STA threads, so creating the view on a default
            // thread would throw.
            t1.SetApartmentState(ApartmentState.STA);
            t1.Start();
        }

        /// <summary>
        /// Gets or sets SyncCommand.
        /// </summary>
        public DelegateCommand SyncCommand
        {
            get
            {
                if (_SyncCommand == null)
                {
                    _SyncCommand = new DelegateCommand(OnSync, () => true);
                }
                return _SyncCommand;
            }
            set
            {
                _SyncCommand = value;
            }
        }

        /// <summary>
        /// Perform a sync: refreshes the address book, syncs messages from the server and processes pending events.
        /// </summary>
        public void OnSync()
        {
            try
            {
                // Cleared so that a NotFound result from this manual sync follows the user's
                // DoNotShowBUAMessage setting.
                SharedDataService.IsBUACalledFromContacts = false;
                GetAddressBook();
            
                // A message sync starts only when a sync status row exists and reports a completed
                // full sync. Otherwise only the address book refresh and the pending-event
                // processing below run.
                SyncStatus status = QueryManager.GetSyncStatus();
                if(status != null)
                {
                    if (status.IsFullSyncDone)
                    {

                        // Raised before the worker starts. bw_RunWorkerCompleted, or a failure
                        // path, clears it later.
                        IsBusy = true;
                        PerformSync();

                    }
                }

                // Pending events are processed on a separate worker that runs alongside the sync
                // worker, and nothing orders the two.
                BackgroundWorker proceseventsworker = new BackgroundWorker();
                proceseventsworker.DoWork += new DoWorkEventHandler(proceseventsworker_DoWork);
                proceseventsworker.RunWorkerAsync();
               
                

            }
            catch (System.Exception ex)
            {
                // Reached only for failures on the calling thread, such as GetSyncStatus throwing.
                // The busy flag is cleared directly, without the dispatcher.
                IsBusy = false;
                Logger.Log(new LogEntry( ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Starts adap.ProcessNotification on a worker, starts the adapter's timer and a new
        /// SendPrecessor's timer, and starts an hourly address book timer. The Forms timer is
        /// created once and restarted on later calls, but each call starts another worker and
        /// another SendPrecessor.
        /// </summary>
        public void StartIdle()
        {
            try
            {
                BackgroundWorker idleWorker = new BackgroundWorker();
                idleWorker.DoWork += new DoWorkEventHandler(idleWorker_DoWork);
                idleWorker.RunWorkerAsync();
                adap.StartTimer();
                SendPrecessor spre = new SendPrecessor();
                spre.StartTimer();
                if (ContacttestTimer == null)
                {
                    ContacttestTimer = new System.Windows.Forms.Timer();
                    // 3,600,000 ms is one hour. A Windows Forms timer raises Tick through the
                    // message loop of the thread that created it.
                    ContacttestTimer.Interval = 3600000;
                    ContacttestTimer.Tick += new System.EventHandler(ContacttestTimer_Tick);
                }
                ContacttestTimer.Start();
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Hourly refresh started by StartIdle. It logs its origin and clears
        /// IsBUACalledFromContacts so that a NotFound result respects the opt-out setting.
        /// </summary>
        void ContacttestTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                Logger.Log(new LogEntry("GetAddressBook called from Test Timer."));
                SharedDataService.IsBUACalledFromContacts = false;
                GetAddressBook();
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }
        /// <summary>
        /// One IMAPAdapter instance shared by the StartIdle and StartXIDLE workers. The static
        /// IMAPAdapter calls elsewhere, PerformSync, SendMessage and ProcessPendingEvents, do not
        /// go through it.
        /// </summary>
        IMAPAdapter adap = new IMAPAdapter();

        /// <summary>
        /// Runs on a BackgroundWorker thread. The worker always passes event arguments, so the null
        /// check matters only for direct calls.
        /// </summary>
        private void idleWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e == null) return;
            adap.ProcessNotification();
        }

         
        /// <summary>
        /// Runs adap.StartXIDLE on a worker with no completion handler; only failures while
        /// creating or starting the worker reach the catch.
        /// </summary>
        public void StartXIDLE()
        {
            try
            {
                BackgroundWorker xidleWorker = new BackgroundWorker();
                xidleWorker.DoWork += new DoWorkEventHandler(xIdle_DoWork);
                xidleWorker.RunWorkerAsync();
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        private void xIdle_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e == null) return;
            adap.StartXIDLE();
        }

        /// <summary>
        /// Perform a message sync from the server in the background.
        /// </summary>
        public void PerformSync()
        {
            
            try
            {
                // DoWork runs PerformSyncFromServer, which stores IMAPAdapter.PerformSync's result
                // in e.Result for bw_RunWorkerCompleted. RunWorkerCompleted is raised on the
                // synchronization context captured by RunWorkerAsync, so on the UI thread when
                // this is started from it.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(PerformSyncFromServer);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                // Send is the highest dispatcher priority, so the busy indicator drops as soon as
                // the UI thread is free.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                {
                    try
                    {
                        IsBusy = false;
                    }
                    catch (System.Exception e)
                    {
                        Logger.Log(new LogEntry(e.Message + "StackTrace :  " + e.StackTrace));
                    }
                }));
            }
        }

        /// <summary>
        /// Sends the pending messages
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// DoworkEventArgs
        /// </param>
        public void SendPendingMessages(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Sleeps ten seconds on the worker thread before reading the events. As a DoWork
                // handler, this does not block the caller.
                Thread.Sleep(10000);

                List<Event> lstevents = QueryManager.GetAllEvents();
                // Every Send or SendFailed event gets its own worker, so sends run concurrently in
                // no fixed order. Events with other actions are skipped.
                foreach (Event ev in lstevents)
                {
                    if (ev.Action == EventAction.Send || ev.Action == EventAction.SendFailed)
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler(SendMessageFromEvent);
                        // The event id is boxed as the worker argument and unboxed in
                        // SendMessageFromEvent.
                        bw.RunWorkerAsync(ev.Id);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Dowork event of a backgroundworker to send message from event.
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// DoworkEventArgs
        /// </param>
        private void SendMessageFromEvent(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The argument must be a boxed int. Anything else throws InvalidCastException,
                // which is caught and turns the result into 0.
                int eventId = (int)e.Argument;
                e.Result = IMAPAdapter.SendMessage(eventId);
            }
            catch (System.Exception ex)
            {
                e.Result = 0;
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Method for handling compose from media gallery.
        /// </summary>
        /// <param name="mediaItem">
        /// Media Item For Compose.
        /// </param>
        public void ComposeFromMediaGallery(MediaItem mediaItem)
        {
            // One new compose view model per call. The handler is attached before any branch, so
            // Send and Contacts commands from gallery-started messages are handled too.
            ComposeViewModel vm = new ComposeViewModel();
            vm.PropertyChanged -= new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
            vm.PropertyChanged += new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
            try
            {
                // Images go through the image editor in attach mode, other files are copied and
                // attached, and links become the message text.
                if (mediaItem.MediaType == AttachmentType.Image)
                {
                    FileInfo fileInfo = new FileInfo(mediaItem.FilePath);

                    vm.ImgEditorVM = new ImageEditorViewModel();
                    var extn = Path.GetExtension(mediaItem.FilePath);
                    // The comparison is case-sensitive, so only the lowercase .svg extension is
                    // refused, and it is refused before any window opens.
                    if (extn == ".svg")
                    {
                        System.Windows.MessageBox.Show("The .svg format is not supported.", "Message+");
                        return;
                    }
                    vm.ImgEditorVM.OriginalPath = mediaItem.FilePath;
                    vm.ImgEditorVM.ImageEditorAction = ImageEditorAction.None;

                    //for attach button
                    vm.ImgEditorVM.ImgEditorMode = ImageEditorMode.Attach;
                    ShowComposeView(vm);
                    vm.ShowImageEditorWindow();
                }
                else if (mediaItem.MediaType != AttachmentType.Link)
                {
                    // The copy keeps only the source's extension. For example, report.pdf becomes
                    // the day, month and year digits, an underscore, then hours, minutes, seconds
                    // and milliseconds digits, followed by .pdf.
                    var timeOfNow = String.Format("{0}", DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));
                    var newFileName = timeOfNow + Path.GetExtension(mediaItem.FileName);

                    // A missing source file shows a message and opens no compose window.
                    if(!File.Exists(mediaItem.FilePath))
                    {
                        System.Windows.MessageBox.Show("The selected Attachment is not available. It is moved/deleted/Not downloaded.", "Message+");
                        return;
                    }


                    var fileinfo = new FileInfo(mediaItem.FilePath);
                    var newPath = Path.Combine(fileinfo.DirectoryName, newFileName);
                    // The copy goes into the source's folder, so the compose attachment refers to
                    // its own file. CopyTo without an overwrite flag throws if a file with that
                    // timestamp name already exists.
                    fileinfo.CopyTo(newPath);

                    // copy thumbnail
                    string newThumbnailPath = string.Empty;
                    // Paths starting with the pack prefix point to embedded resources, not files
                    // on disk, so they are reused instead of copied; so is the empty path of a
                    // synced attachment, which has no thumbnail.
                    if (!string.IsNullOrEmpty(mediaItem.ThumbnailPath) && !mediaItem.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.OrdinalIgnoreCase))
                    {
                        FileInfo thumbnailFileinfo = new FileInfo(mediaItem.ThumbnailPath);
                        // The thumbnail copy reuses the same timestamp with a thumb_ prefix,
                        // pairing it with the attachment copy.
                        newThumbnailPath = Path.Combine(thumbnailFileinfo.DirectoryName, "thumb_" + timeOfNow + Path.GetExtension(mediaItem.ThumbnailPath));
                        thumbnailFileinfo.CopyTo(newThumbnailPath);
                    }
                    else
                    {
                        newThumbnailPath = mediaItem.ThumbnailPath;
                    }
                    // Passes the new file name, both new paths and the original media type to the
                    // compose view model before its window is shown.
                    vm.AddAttachment(newFileName, newPath, newThumbnailPath, mediaItem.MediaType);
                    ShowComposeView(vm);
                }
                else if (mediaItem.MediaType == AttachmentType.Link)
                {
                    // For links the URL is read from MIMEId. A null, empty or whitespace value
                    // shows a message and opens no window.
                    if (!string.IsNullOrWhiteSpace(mediaItem.MIMEId))
                    {
                        string linkWithoutSchema = string.Empty;
                        if (mediaItem.MIMEId.Contains("http://"))
                        {
                            linkWithoutSchema = mediaItem.MIMEId.Replace("http://", "");
                        }
                        else
                        {
                            linkWithoutSchema = mediaItem.MIMEId;
                        }
                        vm.MessageText = linkWithoutSchema;
                        ShowComposeView(vm);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Unable to retrieve link from the attachment. ", "Message+");
                    }
                }

            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(String.Format("Error on compose icon click in MSB\n{0}", ex.ToString())));
            }
        }
        /// <summary>
        /// Handler for upload the dummy contacts for testing
        /// </summary>
        void UploadDummyContacts()
        {
            // Creates 1,999 contacts, i from 3001 through 4999, each named from its index and
            // given an email address, then saved and synced, with a two-second pause after each
            // one. A run therefore takes just over an hour.
            for (int i = 3001; i < 5000; i++)
            {
                Contact con = new Contact();
                ContactViewModel cvm = new ContactViewModel(con);
                cvm.FirstName = "Dummy" + i;
                cvm.LastName = "L" + i;
                cvm.AddressContent = cvm.FirstName + "@test.com";
                cvm.SelectedContentType = "Email";
                cvm.SaveAddressCommand.Execute(null);

                cvm.SaveContact();
                cvm.SnycToWebAddressBook();
                Thread.Sleep(2000);

            }

            Thread.Sleep(10000);

            // Shows how many entries of ContactViewModel.webres are true. Cast<bool> throws if any
            // entry is not a bool.
            System.Windows.MessageBox.Show(ContactViewModel.webres.Cast<bool>().Where(b => b).Count().ToString());
        }

        /// <summary>
        /// Opens the Contacts View.
        /// </summary>
        public void OnShowContacts()
        {
            try
            {
                // The contacts window is single-instance. The first call creates it and hooks
                // Closed to clear the field; later calls only activate it, restore it if
                // minimized, and raise it again.
                if (ContactsWindow == null)
                {
                    ContactsWindow = new ContactsWindow();
                    ContactsWindow.Closed += new EventHandler(ContactsWindow_Closed);
                    // Main windows lose Topmost so that the contacts window, made Topmost next,
                    // can sit above them.
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window.GetType() == typeof(WELNEFENMainView))
                        {
                            window.Topmost = false;
                        }
                    }
                    ContactsWindow.Topmost = true;
                    ContactsWindow.Show();

                    ContactsWindow.BringIntoView();
                    // DataContext is set after Show, to the static shared ContactsViewModel, so
                    // every contacts window shows the same contact data.
                    ContactsWindow.DataContext = ContactsViewModel;

                    //Setting Topmost=false as it would continue showing after doing a Alt+Tab and Shift+Alt+Tab
                    if (timer == null)
                    {
                        timer = new System.Windows.Threading.DispatcherTimer();
                        // Created once with a one-second interval and restarted on each call.
                        // timer_Tick1 then clears Topmost on the contacts window.
                        timer.Interval = new System.TimeSpan(0, 0, 0, 1);
                        timer.Tick += new EventHandler(timer_Tick1);
                    }
                    timer.Start();
                }
                else
                {
                    ContactsWindow.Activate();
                    if (ContactsWindow.WindowState == System.Windows.WindowState.Minimized)
                        ContactsWindow.WindowState = System.Windows.WindowState.Normal;
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window.GetType() == typeof(WELNEFENMainView))
                        {
                            window.Topmost = false;
                        }
                    }
                    ContactsWindow.Topmost = true;
                    ContactsWindow.Show();
                    if (timer == null)
                    {
                        timer = new System.Windows.Threading.DispatcherTimer();
                        timer.Interval = new System.TimeSpan(0, 0, 0, 1);
                        timer.Tick += new EventHandler(timer_Tick1);
                    }
                    timer.Start();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Stops the timer first, so it fires once per start. Any exception while clearing Topmost
        /// is ignored.
        /// </summary>
        void timer_Tick1(object sender, EventArgs e)
        {
            timer.Stop();
            try
            {
                if (ContactsWindow != null)
                {
                    ContactsWindow.Topmost = false;
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Handler for save to contact
        /// </summary>
        /// <param name="cvm">
        /// ContactViewModel which represents the contact to be saved
        /// </param>
        public void SaveToContact(ContactViewModel cvm)
        {
            try
            {
                // Null view models are ignored. Otherwise the dialog is modal, so this call
                // returns only after the new-contact window closes.
                if (cvm == null)
                    return;

                NewContactView newContactView = null;

                newContactView = new NewContactView();
                newContactView.DataContext = cvm;
                newContactView.Topmost = true;
                newContactView.ShowDialog();

            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Worker completed event of a backgroundworker PerformSync.
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// RunWorkerCompletedEventArgs
        /// </param>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // hasSynced stays false when the worker left no result. PerformSyncFromServer
                // writes false on failure, so only a true result from IMAPAdapter.PerformSync
                // marks the full sync complete.
                bool hasSynced = false;
                if (e.Result != null && e.Result != null)
                    hasSynced = (bool)e.Result;
                if (hasSynced)
                {
                    SharedDataService.IsFullSyncCompleted = true;
                    IsFullsyncDone = true;

                }
                else
                {
                    SharedDataService.IsFullSyncCompleted = false;
                    IsFullsyncDone = false;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace)); 
            }
            finally
            {
                // The finally queues the busy reset whatever the result and whatever happened
                // above.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                {
                    try
                    {
                        IsBusy = false;
                    }
                    catch (System.Exception ex2)
                    {
                        Logger.Log(new LogEntry(ex2.Message + "StackTrace :  " + ex2.StackTrace));
                    }
                }));
            }
        }

        /// <summary>
        /// Queues IsBusy = false on the UI dispatcher, and stops synctimer in the finally so each
        /// start of the timer produces one tick.
        /// </summary>
        private void synctimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                {
                    try
                    {
                        IsBusy = false;
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                    }
                }));
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                {
                    try
                    {
                        IsBusy = false;
                    }
                    catch (System.Exception ex2)
                    {
                        Logger.Log(new LogEntry(ex2.Message + "StackTrace :  " + ex2.StackTrace));
                    }
                }));
            }
            finally
            {
                synctimer.Stop();
            }
        }

        /// <summary>
        /// Dowork event of the background worker Perform Sync.
        /// </summary>
        /// <param name="sender">
        /// Sender Object
        /// </param>
        /// <param name="e">
        /// DoworkEventArgs
        /// </param>
       private void PerformSyncFromServer(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread. The returned value becomes e.Result, which
                // bw_RunWorkerCompleted casts to bool.
                e.Result = IMAPAdapter.PerformSync();
            }
            catch (System.Exception ex)
            {
                // On failure the result is false and a busy reset is queued here.
                // bw_RunWorkerCompleted still runs afterwards, reads the false result and queues
                // its own reset.
                e.Result = false;
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                {
                    try
                    {
                        IsBusy = false;
                    }
                    catch (System.Exception ex2)
                    {
                         
                        Logger.Log(new LogEntry(ex2.Message + "StackTrace :  " + ex2.StackTrace));
                    }
                }));
            }
        }

        /// <summary>
        /// Reloads the conversation list from the database and logs any failure.
        /// </summary>
        void notificationWorker_DoWork(ref WorkerThreadEventArgs e)
        {
            try
            {
                this.ConversationListViewModel.LoadConversationsFormDB();
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace)); 
            }
        }

        /// <summary>
        /// Opens compose to these recipients: a contact or group of the contacts window, or the
        /// recipients of a conversation.
        /// </summary>
        public void ShowComposeView(IEnumerable<AddressViewModel> recipients)
        {
            // The handler is added without removing it first because the view model is brand new.
            // Recipients are copied in enumeration order. There is no try block, so a null
            // sequence throws to the caller before any window opens.
            ComposeViewModel vm = new ComposeViewModel();
            vm.PropertyChanged += new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
            foreach (AddressViewModel recipient in recipients)
                vm.Recipients.Add(recipient);
            ShowComposeView(vm);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Remembers only the most recently opened compose window, for timer_forCompose_Tick to
        /// clear its Topmost.
        /// </summary>
        ConversationWindow cwforCompose;
        /// <summary>
        /// Hosts the given compose view model in a new ConversationWindow whose
        /// ConversationWindowViewModel wraps it. vm keeps a reference back to the window, and the
        /// Send handling in _composeViewModel_PropertyChanged uses that reference to decide whether
        /// to reuse or close the window.
        /// </summary>
        void ShowComposeView(ComposeViewModel vm)
        {
            try
            {
                cwforCompose = new ConversationWindow();
                ConversationWindowViewModel cwvm = new ConversationWindowViewModel()
                {
                    ComposeViewModel = vm
                };
                cwforCompose.DataContext = cwvm;
                vm.ConversationWindow = cwforCompose;
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType() == typeof(WELNEFENMainView))
                    {
                        window.Topmost = false;
                    }
                }
                // Main windows have just lost Topmost. The new window is shown, focused and made
                // Topmost, and its command is set only after it is shown.
                cwforCompose.Show();
                cwforCompose.Focus();
                cwforCompose.BringIntoView();
                cwforCompose.Topmost = true;
                cwvm.Command = ConversationWindowCommands.ShowComposeView;
                cwforCompose.WindowState = WindowState.Normal;
                if (timer_forCompose == null)
                {
                    timer_forCompose = new System.Windows.Threading.DispatcherTimer();
                    timer_forCompose.Interval = new System.TimeSpan(0, 0, 0, 1);
                    timer_forCompose.Tick += new EventHandler(timer_forCompose_Tick);
                }
                // timer_forCompose is created once with a one-second interval and restarted on
                // every call.
                timer_forCompose.Start();
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        private System.Windows.Threading.DispatcherTimer timer_forCompose;
        /// <summary>
        /// Stops itself so it fires once per start, then clears Topmost on the last opened compose
        /// window. Errors are ignored.
        /// </summary>
        void timer_forCompose_Tick(object sender, EventArgs e)
        {
            timer_forCompose.Stop();
            try
            {
                if (cwforCompose != null)
                {
                    cwforCompose.Topmost = false;
                }
            }
            catch (System.Exception)
            {
            }
        }
         DispatcherTimer timer2;

        /// <summary>
        /// Same one-shot pattern as timer_Tick1, but it stops timer2.
        /// </summary>
        void timer_Tick2(object sender, EventArgs e)
        {
            timer2.Stop();
            try
            {
                if (ContactsWindow != null)
                {
                    ContactsWindow.Topmost = false;
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Set in GetAddressBook before the worker starts and cleared in the finally of
        /// bw_GetAddressBook_RunWorkerCompleted. A call made while it is set only logs and returns.
        /// </summary>
        bool isGetAddressBookCalled = false;
        /// <summary>
        /// Starts an asynchronous address book fetch when a login token exists and no fetch is
        /// pending. ContactsViewModel.IsBusy goes true here and is cleared by the completion path
        /// or the save worker.
        /// </summary>
        public void GetAddressBook()
        {

            /* Added to check whether user is logged in or not */
            if (String.IsNullOrWhiteSpace(UserSettings.LoginToken))
            {
                // Without a login token nothing is fetched, and neither the busy flag nor the
                // pending flag changes.
                return;
            }

            if (isGetAddressBookCalled)
            {
                Logger.Log(new LogEntry("Addressbook sync didnot call as the syncing is already going on."));
                return;
            }
            else
            {
                isGetAddressBookCalled = true;
            }
            // Set before the try. If starting the worker fails, the catch below clears it again.
            ContactsViewModel.IsBusy = true;
            try
            {
                Logger.Log(new LogEntry("Addressbook sync called from foreground thread."));
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_GetAddressBook);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_GetAddressBook_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                ContactsViewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Waits eight seconds on the worker thread, then asks the web address book for changes
        /// since the stored stamp, or for the whole book when no stamp is stored. Any exception
        /// yields a null result, which the completion handler treats as nothing to do.
        /// </summary>
        void bw_GetAddressBook(object sender, DoWorkEventArgs e)
        {
            try
            {
                System.Threading.Thread.Sleep(8 * 1000);

                if (!String.IsNullOrEmpty(UserSettings.AddressBookLastUpdateDateTime))
                {
                    Logger.Log(new LogEntry("Addressbook sync called from background thread."));
                    e.Result = WebAddressBook.WebAddressBook.GetAddressBook(UserSettings.AddressBookLastUpdateDateTime);
                }
                else
                {
                    Logger.Log(new LogEntry("Addressbook sync called from background thread."));
                    e.Result = WebAddressBook.WebAddressBook.GetAddressBook(null);
                }
            }
            catch (System.Exception ex)
            {
                e.Result = null;
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Worker completed event of a backgroundworker GetAddressBook.
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// RunWorkerCompletedEventArgs
        /// </param>
        void bw_GetAddressBook_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null result returns early, and the finally still clears isGetAddressBookCalled so
            // the next fetch may start.
            WebAddressBookResult result = null;
            try
            {
                if (e.Result == null)
                    return;
                // The cast requires the worker to have stored a WebAddressBookResult. Any other
                // type throws and is logged.
                result = (WebAddressBookResult)e.Result;
                if (result != null)
                {
                    // The result is handled before the busy check, so any dialog shown for a
                    // non-OK status appears while IsBusy is still true.
                    GetAddressBook_HandleResult(result);
                    if (result.status != null)
                    {
                        // This check ignores case, while the switch in GetAddressBook_HandleResult
                        // matches OK exactly. For an OK status the busy flag is left for
                        // bwSaveContacts_RunWorkerCompleted.
                        if (result.status.ToLower() != "ok")
                        {
                            ContactsViewModel.IsBusy = false;
                        }
                    }
                    else
                        ContactsViewModel.IsBusy = false;
                }
                else
                    ContactsViewModel.IsBusy = false;
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                return;
            }
            finally
            {
                isGetAddressBookCalled = false;
            }
        }

        /// <summary>
        /// Acts on the server status. Statuses are matched case-sensitively, and an unrecognised
        /// status does nothing except the address reload in the finally, which runs on every path,
        /// including the early return.
        /// </summary>
        void GetAddressBook_HandleResult(WebAddressBookResult result)
        {
            try
            {
                if (result == null || result.status == null)
                {
                    return;
                }
                switch (result.status)
                {
                    case "OK":
                        // An OK status with no contacts saves nothing and leaves the stored stamp
                        // unchanged, because only the save worker writes the stamp.
                        if (result.contacts == null || result.contacts.Count == 0)
                        {
                            break;
                        }
                        try
                        {
                            BackgroundWorker bwSaveContacts = new BackgroundWorker();
                            bwSaveContacts.DoWork += new DoWorkEventHandler(bwSaveContacts_DoWork);
                            bwSaveContacts.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwSaveContacts_RunWorkerCompleted);

                            // The save worker receives a two-element list, contacts first and
                            // stamp second. bwSaveContacts_DoWork checks the count and casts by
                            // position, so this order must be kept.
                            List<object> args = new List<object>();
                            args.Add(result.contacts);
                            args.Add(result.LastUpdateDateTime);

                            bwSaveContacts.RunWorkerAsync(args);

                        }
                        catch (System.Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                        }
                        // An OK status restores the shared retry budget, so later ERROR or
                        // GatewayTimeout statuses get five retries again.
                        if (nMaxRetryCount < 5)
                        {
                            nMaxRetryCount = 5;
                        }
                        break;
                    case "NOT MODIFIED":
                        Logger.Log(new LogEntry(result.status + ":The address book hasn’t changed since the last update."));
                        break;
                    case "FAIL":
                        // FAIL, VBLOCK and SUSPENDED each show a blocking message box on the
                        // thread running this handler, then log.
                        System.Windows.MessageBox.Show("Invalid mdn and/or login token. Could not update the contacts", "Address Book");
                        Logger.Log(new LogEntry(result.status + "Invalid mdn and/or login token. Could not update the contacts."));
                        break;
                    case "ERROR":
                        // ERROR and GatewayTimeout both schedule a retry through
                        // RetryGetAddressBook; only ERROR also logs.
                        RetryGetAddressBook();
                        Logger.Log(new LogEntry(result.status + ": Unable to fetch address book."));
                        break;
                    case "VBLOCK":
                        System.Windows.MessageBox.Show("User is blocked from using this service.", "Address Book");
                        Logger.Log(new LogEntry(result.status + ":User is blocked from using this service"));

                        break;
                    case "SUSPENDED":
                        System.Windows.MessageBox.Show("User is suspended.", "Address Book");
                        Logger.Log(new LogEntry(result.status + ": User is suspended"));

                        break;
                    case "NotFound":
                        // A NotFound status opens the backup assistant dialog modally. It always
                        // opens when the fetch came from the contacts window, and otherwise only
                        // when DoNotShowBUAMessage is false.
                        if (SharedDataService.IsBUACalledFromContacts)
                        {
                            WinWELNEFENClient.Views.GetBackUpAssistantView getBackUpAssistantView = new Views.GetBackUpAssistantView();
                            getBackUpAssistantView.Topmost = true;
                            getBackUpAssistantView.BringIntoView();
                            getBackUpAssistantView.ShowDialog();
                        }
                        else
                        {
                            if (!WinWELNEFENDataLibrary.Models.UserSettings.DoNotShowBUAMessage)
                            {
                                WinWELNEFENClient.Views.GetBackUpAssistantView getBackUpAssistantView = new Views.GetBackUpAssistantView();
                                getBackUpAssistantView.Topmost = true;
                                getBackUpAssistantView.BringIntoView();
                                getBackUpAssistantView.ShowDialog();
                            }
                        }
                        break;
                    case "GatewayTimeout":
                        RetryGetAddressBook();
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            finally
            {
                // Reloads the address book addresses whatever the status, even after an exception
                // in the switch.
                AddressesViewModel.ReloadAddressBookAddresses();
            }
        }

        /// <summary>
        /// Clears the contacts busy flag once saving ends. For OK statuses this is the only place
        /// in this class that clears it.
        /// </summary>
        void bwSaveContacts_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ContactsViewModel.IsBusy = false;
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// A save worker that finds this set returns at once and discards its contacts and stamp.
        /// The worker that set it clears it in its finally.
        /// </summary>
        bool isContactSaving = false;
        void bwSaveContacts_DoWork(object sender, DoWorkEventArgs e)
        {
            if (isContactSaving)
            {
                return;
            }
            else
            {
                isContactSaving = true;
            }

            try
            {
                // A null argument returns through the finally, which clears the flag set just
                // above.
                if (e.Argument == null)
                    return;

                List<object> argList = (List<object>)e.Argument;
                // The stamp is written and persisted only after SaveContacts returns. SaveContacts
                // catches its own exceptions, so the stamp is stored even when some contacts
                // failed to merge.
                if (argList.Count == 2)
                {
                    SaveContacts((List<WebContact>)argList[0]); // save
                    UserSettings.AddressBookLastUpdateDateTime = (string)argList[1];
                    UserSettings.SaveAddressBookLastUpdatDateTimeSettings();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            finally
            {
                isContactSaving = false;
            }

        }

        /// <summary>
        /// Make a retry of GetAddressBook if the previous GetAddressBook had returned an ERROR status.
        /// Retry upto MaxRetryCount=5;
        /// </summary>
        void RetryGetAddressBook()
        {
            if (nMaxRetryCount-- > 0)
            {
                // Each retry uses a new System.Timers.Timer. Without a synchronizing object, its
                // Elapsed event runs _timer_Elapsed on a thread-pool thread, and that handler
                // starts a fresh GetAddressBook.
                System.Timers.Timer retryTimer = new System.Timers.Timer();
                retryTimer.Enabled = true;
                // AutoReset false makes each retry timer raise Elapsed only once.
                retryTimer.AutoReset = false;
                retryTimer.Elapsed -= _timer_Elapsed;
                retryTimer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
                retryTimer.Start();
                retryTimer.Interval = 10000;
            }
            else
            {
                Logger.Log(new LogEntry("Error while loading address book."));
            }
        }

        /// <summary>
        /// Merges web contacts into local ones, one at a time. A new contact, or a match this code
        /// may take over, gets the server's name, web id and photo plus every phone number, then is
        /// saved once. A contact that fails is logged and the loop moves on to the next.
        /// </summary>
        private void SaveContacts(List<WebContact> lstContacts)
        {
            try
            {
                bool isContactModified = false;
                ContactViewModel contactVM;
                foreach (WebContact webContact in lstContacts)
                {
                    try
                    {
                        isContactModified = false;
                        // check if contact is present with same contact id or with same firstname and lastname;
                        // a name match that has no web id yet (added on this PC) takes this one
                        contactVM = ContactsViewModel.GetContactVM(webContact.id);
                        if (contactVM == null)
                        {
                            contactVM = ContactsViewModel.GetContactVM(webContact.firstName, webContact.lastName);
                        }

                        if (contactVM == null)
                        {
                            contactVM = new ContactViewModel(new Contact());
                            contactVM.FirstName = webContact.firstName;
                            contactVM.LastName = webContact.lastName;
                            contactVM.Contact.WebContactId = webContact.id;
                            contactVM.SelectedPicture = webContact.photo;
                            isContactModified = true;
                        }
                        else if (contactVM.Contact.WebContactId == webContact.id || string.IsNullOrWhiteSpace(contactVM.Contact.WebContactId) || contactVM.Contact.WebContactId == "0")
                        {
                            // An id match also reaches this branch, so a contact found by web id
                            // is always refreshed from the server. A name match that carries a
                            // different nonzero web id is skipped entirely.
                            contactVM.FirstName = webContact.firstName;
                            contactVM.LastName = webContact.lastName;
                            contactVM.Contact.WebContactId = webContact.id;
                            contactVM.SelectedPicture = webContact.photo;
                            isContactModified = true;
                        }

                        if (isContactModified)
                        {
                            // Each phone is written by setting AddressContent and
                            // SelectedContentType and then calling SaveAddress. Mobiles map to
                            // Mobile, home numbers to Main and work numbers to Work.
                            if (webContact.mobiles != null && webContact.mobiles.Count > 0)
                            {
                                foreach (string phone in webContact.mobiles)
                                {
                                    contactVM.AddressContent = phone;
                                    contactVM.SelectedContentType = ContentType.Mobile.ToString();
                                    contactVM.SaveAddress();
                                }
                            }

                            // webContact.telHome to be saved to ContentType.Main
                            if (webContact.telHome != null && webContact.telHome.Count > 0)
                            {
                                foreach (string phone in webContact.telHome)
                                {
                                    contactVM.AddressContent = phone;
                                    contactVM.SelectedContentType = ContentType.Main.ToString();
                                    contactVM.SaveAddress();
                                }
                            }

                            // webContact.telWork to be saved to ContentType.Work
                            if (webContact.telWork != null && webContact.telWork.Count > 0)
                            {
                                foreach (string phone in webContact.telWork)
                                {
                                    contactVM.AddressContent = phone;
                                    contactVM.SelectedContentType = ContentType.Work.ToString();
                                    contactVM.SaveAddress();
                                }
                            }
                            // The contact itself is saved once, after all of its addresses.
                            contactVM.SaveContact();
                        }
                    }
                    catch (System.Exception ex1)
                    {
                        Logger.Log(new LogEntry(ex1.Message + "StackTrace :  " + ex1.StackTrace));
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Reports whether any mobile, home or work number of the web contact matches a stored
        /// address that belongs to a contact, meaning ContactID above zero. Lists are checked in
        /// that order and the first match ends the search; a lookup exception is logged and the
        /// result found so far is returned.
        /// </summary>
        private bool CheckIsNativeContactExist(WebContact item)
        {
            bool isPresentNativeContact = false;
            try
            {


                if (item.mobiles != null && item.mobiles.Count > 0)
                {
                    foreach (string phone in item.mobiles)
                    {
                        var matchOnMobile = QueryManager.GetAddressByContent(phone);
                        if (matchOnMobile != null)
                        {
                            if (matchOnMobile.ContactID > 0)
                            {
                                isPresentNativeContact = true;
                                break;
                            }
                        }

                    }
                }
                if (isPresentNativeContact)
                    return isPresentNativeContact;

                if (item.telHome != null && item.telHome.Count > 0)
                {
                    foreach (string phone in item.telHome)
                    {
                        var matchOnMobile = QueryManager.GetAddressByContent(phone);
                        if (matchOnMobile != null)
                        {
                            if (matchOnMobile.ContactID > 0)
                            {
                                isPresentNativeContact = true;
                                break;
                            }
                        }

                    }
                }
                if (isPresentNativeContact)
                    return isPresentNativeContact;
                if (item.telWork != null && item.telWork.Count > 0)
                {
                    foreach (string phone in item.telWork)
                    {
                        var matchOnMobile = QueryManager.GetAddressByContent(phone);
                        if (matchOnMobile != null)
                        {
                            if (matchOnMobile.ContactID > 0)
                            {
                                isPresentNativeContact = true;
                                break;
                            }
                        }

                    }
                }

            }
            catch (System.Exception ex1)
            {
                Logger.Log(new LogEntry(ex1.Message + "StackTrace :  " + ex1.StackTrace));
                 
            }
            return isPresentNativeContact;
        }
        /// <summary>
        /// Set around the loop in NetworkChange_NetworkAddressChanged and cleared after it, or in
        /// the catch.
        /// </summary>
        bool iscalled = false;
        /// <summary>
        /// Every address change starts a connectivity check; the loop below runs only when iscalled
        /// is false.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, System.EventArgs e)
        {
            try
            {
                CheckNetworkConnectivity();

                if(!iscalled)
                {
                    iscalled = true;

                    foreach (var cvm in ConversationListViewModel.ConversationViewModels)
                    {
                        if (cvm.IsWindowClosed)
                        {
                            continue;             
                        }
                    }

                    iscalled = false;
                }
            }
            catch (System.Exception ex1)
            {
                iscalled = false;
                Logger.Log(new LogEntry(ex1.Message + "StackTrace :  " + ex1.StackTrace)); 
            }
        }


        /// <summary>
        /// Availability changes take the same connectivity path as address changes.
        /// </summary>
        private void AvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            CheckNetworkConnectivity();
        }

        /// <summary>
        /// Polls for internet access on a worker until it succeeds. ++retryCount &lt; 10 admits
        /// counts 1 through 9, so an outage covering the whole run gives nine checks with a
        /// three-second sleep after each, about 27 seconds. Each event starts its own worker, so
        /// polls can overlap.
        /// </summary>
        private void CheckNetworkConnectivity()
        {
            BackgroundWorker bwcheckconnectivity = new BackgroundWorker();

            bwcheckconnectivity.DoWork += (sender1, e1) =>
            {
                int retryCount = 0;
                bool isConnected = false;

                while (++retryCount < 10)
                {
                    isConnected = CommonUtility.IsConnectedToInternet();
                    Logger.Log(new LogEntry("RetryCount=" + retryCount + "   isConnected=" + isConnected));

                    // The indicator is updated on every attempt: each failure queues Visible
                    // again, and a success queues Collapsed and starts the sync work.
                    DisplayNetworkConnectivityIcon(isConnected);

                    if (isConnected)
                        break;

                    Thread.Sleep(3000);
                }
            };

            bwcheckconnectivity.RunWorkerAsync();
        }
        /// <summary>
        /// Updates NoInternetAccess through the UI dispatcher. When connected, it also starts a
        /// message sync if a full sync was done before, then pending-event processing, each on its
        /// own worker started from the calling worker thread.
        /// </summary>
        private void DisplayNetworkConnectivityIcon(bool isConnected)
        {
            try
            {
                Logger.Log(new LogEntry("DisplayNetworkConnectivityIcon => isConnected=" + isConnected));
                
                if (isConnected)
                {
                     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                        {
                            try
                            {
                                NoInternetAccess = Visibility.Collapsed;
                            }
                            catch (System.Exception ex2)
                            {
                                Logger.Log(new LogEntry(ex2.Message + "StackTrace :  " + ex2.StackTrace)); 
                            }


                        }));

                        try
                        {
                            SyncStatus status = QueryManager.GetSyncStatus();

                            if (status != null)
                            {
                                if (status.IsFullSyncDone)
                                {                                 
                                    // The reconnection sync has its own DoWork and no completion
                                    // handler, so IsBusy and the full-sync flags are left
                                    // untouched.
                                    BackgroundWorker bwfullsync = new BackgroundWorker();
                                    bwfullsync.DoWork += new DoWorkEventHandler(PerformSyncFromServerFromNetworkReconnection);
                                    bwfullsync.RunWorkerAsync();

                                }
                            }

                            BackgroundWorker bwproceseventsworker = new BackgroundWorker();
                            bwproceseventsworker.DoWork += new DoWorkEventHandler(proceseventsworker_DoWork);
                            bwproceseventsworker.RunWorkerAsync();

                        }
                        catch (System.Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace)); 
                        }


                }
                else
                {
                     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                        {
                            try
                            {
                                NoInternetAccess = Visibility.Visible;
                            }
                            catch (System.Exception ex2)
                            {
                                Logger.Log(new LogEntry(ex2.Message + "StackTrace :  " + ex2.StackTrace));                                  
                            }


                        }));
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));                  
            }


        }


        /// <summary>
        /// Reads the sync status again inside the worker. If the status is missing or not complete,
        /// e.Result stays null and no sync runs.
        /// </summary>
        private void PerformSyncFromServerFromNetworkReconnection(object sender, DoWorkEventArgs e)
        {
            try
            {
                SyncStatus status = QueryManager.GetSyncStatus();

                if (status != null)
                {
                    if (status.IsFullSyncDone)
                    {
                        e.Result = IMAPAdapter.PerformSync();
                    }
                }
            }
            catch (System.Exception ex)
            {
                e.Result = false;
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }


        }


        /// <summary>
        /// Shared DoWork for pending-event processing, used at startup, by OnSync and after
        /// reconnection. It has no try block, so an exception is captured by the BackgroundWorker
        /// rather than logged.
        /// </summary>
        private void proceseventsworker_DoWork(object sender, DoWorkEventArgs e)
        {
            IMAPAdapter.ProcessPendingEvents();
        }

        /// <summary>
        /// Turns the conversation list's Command into UI actions. Compose, forward and reply open
        /// new compose windows, and the show and hide commands switch CurrentView. Each handled
        /// branch resets the list's Command to None.
        /// </summary>
        private void _conversationListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // SelectedConversation changes arrive here but need no action.
                    case "SelectedConversation":
                        break;
                    case "Command":
                        {
                            if (ConversationListViewModel.Command == ConversationListViewModelCommands.Compose)
                            {
                                ComposeViewModel vm = new ComposeViewModel();
                                vm.PropertyChanged -= new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                                vm.PropertyChanged += new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);

                                ShowComposeView(vm);
                                ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                            }
                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.ForwardMessage)
                            {
                                ComposeViewModel vm = new ComposeViewModel();
                                vm.PropertyChanged -= new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                                vm.PropertyChanged += new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                                // With no selected conversation or message, no window opens and
                                // the list's Command stays ForwardMessage.
                                if (ConversationListViewModel.SelectedConversation != null)
                                {
                                    if (ConversationListViewModel.SelectedConversation.SelectedMessage != null)
                                    {

                                        Boolean IsAttchmentAvailable = false;
                                        if (ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment != null)
                                        {

                                            // An attachment with no in-memory file path is
                                            // reloaded from the database by id, and a path found
                                            // there is written back to the in-memory attachment.
                                            if (String.IsNullOrEmpty(ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.FilePath))
                                            {
                                                Attachment selattachment = QueryManager.GetAttachmentById(ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.Id);
                                                if (!String.IsNullOrEmpty(selattachment.FilePath))
                                                {
                                                    ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.FilePath = selattachment.FilePath;
                                                }
                                            }

                                            if (System.IO.File.Exists(ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.FilePath))
                                            {
                                                try
                                                {
                                                    FileInfo sourcefileinfo = new FileInfo(ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.FilePath);
                                                    // The forwarded file is a copy beside the source,
                                                    // with a ddMMyyHHmmss stamp between base name and
                                                    // extension: photo.jpg becomes photo, twelve digits,
                                                    // then .jpg. File.Copy throws if that name already
                                                    // exists, as when two forwards happen within the
                                                    // same second.
                                                    var filename = sourcefileinfo.DirectoryName + "\\" + System.IO.Path.GetFileNameWithoutExtension(sourcefileinfo.FullName) + System.DateTime.Now.ToString("ddMMyyHHmmss") + System.IO.Path.GetExtension(sourcefileinfo.FullName);
                                                    System.IO.File.Copy(sourcefileinfo.FullName, filename);
                                                    FileInfo fileinfo = new FileInfo(filename);
                                                    var timeOfNow = String.Format("{0}", DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));

                                                    //copy thumbnail
                                                    string newThumbnailPath = string.Empty;
                                                    // A null ThumbnailPath throws at StartsWith. The
                                                    // inner catch logs it, and the message is forwarded
                                                    // without the attachment.
                                                    if (!ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        FileInfo thumbnailFileinfo = new FileInfo(ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.ThumbnailPath);
                                                        newThumbnailPath = Path.Combine(thumbnailFileinfo.DirectoryName, "thumb_" + timeOfNow + Path.GetExtension
                                                            (ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.ThumbnailPath));
                                                        thumbnailFileinfo.CopyTo(newThumbnailPath);
                                                    }
                                                    else
                                                    {
                                                        newThumbnailPath = ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.ThumbnailPath;
                                                    }

                                                    AttachmentViewModel forwardAttachmentViewModel = new AttachmentViewModel(new Attachment()
                                                     {
                                                         FileName = Path.GetFileName(fileinfo.FullName),
                                                         FilePath = fileinfo.FullName,
                                                         MIMEType = ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.MIMEType,
                                                         ThumbnailPath = newThumbnailPath,

                                                     });


                                                    //Read the FileSize == Get the attachment size from Video/Image
                                                    forwardAttachmentViewModel.AttachmentFileSize = fileinfo.Length;

                                                    // The copy's length is added to the compose total
                                                    // before the attachment is listed, and the
                                                    // attachment's property changes are routed to the
                                                    // compose view model.
                                                    vm.TotalSizeOfAttachments += forwardAttachmentViewModel.AttachmentFileSize;

                                                    vm.SelectedAttachments.Add(forwardAttachmentViewModel);
                                                    forwardAttachmentViewModel.PropertyChanged -= new PropertyChangedEventHandler(vm.AttachmentViewModel_PropertyChanged);
                                                    forwardAttachmentViewModel.PropertyChanged += new PropertyChangedEventHandler(vm.AttachmentViewModel_PropertyChanged);
                                                    vm.RaiseProChangedofIsAttachmentPresent();
                                                    IsAttchmentAvailable = true;
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    Logger.Log(new LogEntry(ex.Message + " Stack trace :" + ex.StackTrace));
                                                }

                                            }
                                            else
                                            {
                                                System.Windows.MessageBox.Show("The selected Attachment is not available. It is moved/deleted/Not downloaded.", "Message+");
                                                Logger.Log(new LogEntry(string.Format("File path {0} does not exist, hence cannot attach file",
                                                    ConversationListViewModel.SelectedConversation.SelectedMessage.Attachment.Attachment.FilePath)));
                                            }
                                        }

                                        MessageBodyToDecodeConverter MessageBodyToDecodeConverter = new MessageBodyToDecodeConverter();
                                        string stringWithoutEncoding = (string)MessageBodyToDecodeConverter.Convert(ConversationListViewModel.SelectedConversation.SelectedMessage.Message, typeof(System.String), null, System.Globalization.CultureInfo.CurrentCulture);
                                        // Forwarding goes ahead only with an attached copy or
                                        // non-blank decoded text. Otherwise no window opens,
                                        // although Command is still reset below.
                                        if (IsAttchmentAvailable || (!string.IsNullOrWhiteSpace(stringWithoutEncoding)))
                                        {

                                            // The body is decoded by the converter, its emoji
                                            // codes are decoded, and Fwd: plus a space is put in
                                            // front.
                                            vm.MessageText = "Fwd: " + TextEncodeAndDecoder.DecodeEmojiCodes(stringWithoutEncoding);
                                            IsComposeDataSet = true;
                                            ShowComposeView(vm);
                                        }
                                        ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                                    }
                                }
                            }
                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.ReplyToSender)
                            {
                                ComposeViewModel vm = new ComposeViewModel();
                                vm.PropertyChanged -= new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                                vm.PropertyChanged += new PropertyChangedEventHandler(_composeViewModel_PropertyChanged);
                                if (ConversationListViewModel.SelectedConversation != null)
                                {
                                    if (ConversationListViewModel.SelectedConversation.SelectedMessage != null)
                                    {
                                        if (ConversationListViewModel.SelectedConversation.SelectedMessage.Message != null)
                                        {
                                            //check for onlyme conversation which does not have a CV and CVM
                                            if (ConversationListViewModel.SelectedConversation.SelectedMessage.Message.SenderId == 0)
                                                return;
                                            if (ConversationListViewModel.SelectedConversation.SelectedMessage.Message.SenderId != 0)
                                            {
                                                vm.Recipients.Add(SharedDataService.GetAddressViewModelFor(ConversationListViewModel.SelectedConversation.SelectedMessage.Message.SenderId));
                                            }
                                            // A reply opens with the sender as its only recipient
                                            // and no text.
                                            IsComposeDataSet = true;
                                            ShowComposeView(vm);
                                            ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                                        }
                                    }
                                }
                            }

                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.ShowMediaGallery)
                            {
                                // The remaining commands map one to one onto ViewNames values:
                                // Gallery, Conversation, Carousel, Recepients, the two
                                // gallery-from variants, and the hide variant.
                                CurrentView = Enums.ViewNames.Gallery;
                                ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                            }
                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.ShowConversation)
                            {
                                CurrentView = Enums.ViewNames.Conversation;
                                ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                            }
                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.ShowCarousel)
                            {
                                CurrentView = Enums.ViewNames.Carousel;
                                ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                            }
                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.ShowRecepientsView)
                            {
                                CurrentView = Enums.ViewNames.Recepients;
                                ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                            }
                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.ShowMediaGalleryFromConversationList)
                            {
                                CurrentView = Enums.ViewNames.GalleryFromConversationList;
                                ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                            }
                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.ShowMediaGalleryFromBubble)
                            {
                                CurrentView = Enums.ViewNames.GalleryFromBubble;
                                ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                            }
                            else if (ConversationListViewModel.Command == ConversationListViewModelCommands.HideMediaGalleryFromConversationList)
                            {
                                CurrentView = Enums.ViewNames.HideGalleryFromConversationList;
                                ConversationListViewModel.Command = ConversationListViewModelCommands.None;
                            }

                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace)); 
            }
        }

        /// <summary>
        /// Method that gets triggered when any of the properties of ComposeViewModel changes. Intimation is obtained as PropertyChanged event.
        /// </summary>
        /// <param name="sender">
        /// Source of event.
        /// </param>
        /// <param name="e">
        /// PropertyChangedEventArgs that describes property that changed. This is used to identify which property has changed.
        /// </param>
        public void _composeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A SelectedConversation change shows the conversation view. A Contacts command
                // opens the contacts window, and a Send command moves the composed conversation
                // into a window.
                switch (e.PropertyName)
                {
                    case "SelectedConversation":
                        {
                            CurrentView = Enums.ViewNames.Conversation;
                        }
                        break;
                    case "Command":
                        if (sender != null)
                        {
                            // The sender must be a ComposeViewModel. Anything else makes the cast
                            // throw, and the catch logs it.
                            ComposeViewModel cvm = (ComposeViewModel)sender;

                            if (cvm.Command == ComposeViewModelCommands.Contacts)
                            {
                                OnShowContacts();
                            }
                            else if (cvm.Command == ComposeViewModelCommands.Send)
                            {
                                // A Send with no composed conversation does nothing.
                                if (cvm.ComposedConversation == null)
                                    return;

                                //Add the conversation to the Conversation list
                                ConversationListViewModel.Add(cvm.ComposedConversation);
                                // IsWindowClosed picks the path. An open conversation window is
                                // reused, and the compose window is closed if it is a different
                                // window. Otherwise the compose window is reused when it has no
                                // conversation or already shows this one, and a new window is
                                // built only when it shows another conversation.
                                if (!cvm.ComposedConversation.IsWindowClosed)
                                {
                                    if (cvm.ComposedConversation.ConversationWindow != cvm.ConversationWindow)
                                    {
                                        //Close the Compose view window
                                        cvm.ConversationWindow.Close();
                                        cvm.ComposedConversation.IsJustMe = false;
                                        cvm.ComposedConversation.ConversationWindow.Show();
                                    }
                                    cvm.ComposedConversation.ConversationWindow.BringIntoView();
                                    cvm.ComposedConversation.ConversationWindow.Focus();
                                    // Topmost is set and cleared within this call, raising the
                                    // window above the others once without keeping it on top.
                                    cvm.ComposedConversation.ConversationWindow.Topmost = true;
                                    ((ConversationWindowViewModel)cvm.ComposedConversation.ConversationWindow.DataContext).Command
                                                = ConversationWindowCommands.ShowConversation;

                                    cvm.ComposedConversation.ConversationWindow.WindowState = WindowState.Normal;

                                    cvm.ComposedConversation.ConversationWindow.Topmost = false;
                                    cvm.ComposedConversation.MarkConversationRead();
                                }
                                else
                                {
                                    if (((ConversationWindowViewModel)cvm.ConversationWindow.DataContext).ConversationViewModel == null)
                                    {
                                        ConversationWindowViewModel cwvmnew = (ConversationWindowViewModel)cvm.ConversationWindow.DataContext;
                                        cvm.ComposedConversation.IsJustMe = false;
                                        cwvmnew.ConversationViewModel = cvm.ComposedConversation;
                                        cvm.ComposedConversation.ConversationWindow = cvm.ConversationWindow;
                                        cwvmnew.Command = ConversationWindowCommands.ShowConversation;
                                        cvm.ComposedConversation.MarkConversationRead();
                                    }
                                    else if (((ConversationWindowViewModel)cvm.ConversationWindow.DataContext).ConversationViewModel == cvm.ComposedConversation)
                                    {
                                        ConversationWindowViewModel cwvmsame = (ConversationWindowViewModel)cvm.ConversationWindow.DataContext;
                                        cvm.ComposedConversation.IsJustMe = false;
                                        cwvmsame.Command = ConversationWindowCommands.ShowConversation;
                                        cvm.ComposedConversation.MarkConversationRead();
                                    }

                                    else
                                    {
                                        cvm.ComposedConversation.ConversationWindow = new ConversationWindow();
                                        cvm.ComposedConversation.ConversationWindow.DataContext = new ConversationWindowViewModel();
                                        ((ConversationWindowViewModel)cvm.ComposedConversation.ConversationWindow.DataContext).ConversationViewModel = cvm.ComposedConversation;
                                        cvm.ComposedConversation.IsJustMe = false;
                                        cvm.ComposedConversation.ConversationWindow.Show();
                                        cvm.ComposedConversation.ConversationWindow.BringIntoView();
                                        cvm.ComposedConversation.ConversationWindow.Focus();
                                        cvm.ComposedConversation.ConversationWindow.Topmost = true;
                                        ((ConversationWindowViewModel)cvm.ComposedConversation.ConversationWindow.DataContext).Command
                                                    = ConversationWindowCommands.ShowConversation;

                                        cvm.ComposedConversation.ConversationWindow.WindowState = WindowState.Normal;

                                        cvm.ComposedConversation.ConversationWindow.Topmost = false;
                                        cvm.ComposedConversation.MarkConversationRead();
                                        ((ConversationWindowViewModel)cvm.ConversationWindow.DataContext).Command = ConversationWindowCommands.ShowConversation;
                                    }

                                }
                                // Marks the conversation as having an open window on every Send
                                // path, so the next Send to it takes the reuse branch.
                                cvm.ComposedConversation.IsWindowClosed = false;
                            }
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace)); 
            }
        }

        /// <summary>
        /// Event handler for the ReportError RequestCloseEvent
        /// </summary>
        /// <param name="cancelled">
        /// Value specifies whether to cancel.
        /// </param>
        /// <param name="hasError">
        ///  Value specifies whether the result has Error.
        ///  </param>
        /// <param name="errorMessage">
        /// Value specifies the Error Message.
        /// </param>
        void viewModel_OnCloseRequest(bool cancelled, bool hasError, string errorMessage)
        {
            // A cancelled close shows nothing. Otherwise a message box reports either the failure
            // with its error text or success.
            if (!cancelled)
            {
                if (hasError)
                {
                    try
                    {
                        System.Windows.MessageBox.Show(string.Format("Unable to send error report\n{0}", errorMessage), "Report a Problem");
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace)); 
                    }
                }
                else
                {
                    try
                    {
                        System.Windows.MessageBox.Show("Error report sent successfully", "Report a Problem");
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace)); 
                    }
                }
            }
        }

        /// <summary>
        /// Event handler of the Contact View Windows closed event.
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        void ContactsWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribes and clears the field so OnShowContacts builds a new window next time; a
            // closed WPF window cannot be shown again.
            if (ContactsWindow != null)
                ContactsWindow.Closed -= new EventHandler(ContactsWindow_Closed);
            ContactsWindow = null;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Elapsed handler of each retry timer. It runs on a thread-pool thread and starts another
        /// fetch, which the pending-fetch flag can turn away.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            SharedDataService.IsBUACalledFromContacts = false;
            GetAddressBook();
         
            
        }
        #endregion
        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        public override void InitializeData()
        {
            base.InitializeData();

        }

        #region Bubble&Theme Customization

        /// <summary>
        /// Opens the theme conversion view once. While it is open, further calls do nothing, not
        /// even activate it, unlike OnShowContacts.
        /// </summary>
        internal void OnShowBubbleCustomizationView()
        {
            try
            {

                if (ThemeConverstionView == null)
                {
                    ThemeConverstionView = new WinWELNEFENClient.Views.ThemeEditor.ThemeConverstionView();
                    ThemeConverstionView.Closed += new EventHandler(ThemeConverstionView_Closed);
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window.GetType() == typeof(WELNEFENMainView))
                        {
                            window.Topmost = false;
                        }
                    }
                    ThemeConverstionView.Topmost = true;
                    ThemeConverstionView.Show();

                    ThemeConverstionView.BringIntoView();

                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));            
            }
        }

        void ThemeConverstionView_Closed(object sender, EventArgs e)
        {
            if (ThemeConverstionView != null)
                ThemeConverstionView.Closed -= new EventHandler(ThemeConverstionView_Closed);
            ThemeConverstionView = null;
        }

        void ThemeFontSelectionView_Closed(object sender, EventArgs e)
        {
            if (ThemeFontSelectionView != null)
                ThemeFontSelectionView.Closed -= new EventHandler(ThemeFontSelectionView_Closed);
            ThemeFontSelectionView = null;
        }

        void ThemeBackgroundView_Closed(object sender, EventArgs e)
        {
            if (ThemeBackgroundView != null)
                ThemeBackgroundView.Closed -= new EventHandler(ThemeBackgroundView_Closed);
            ThemeBackgroundView = null;
        }

        /// <summary>
        /// Show Font Customization View
        /// </summary>
        internal void OnShowFontCustomizationView()
        {
            // Same single-instance pattern as OnShowBubbleCustomizationView, applied to the font
            // selection view, and OnShowBackgroundCustomizationView below does the same for the
            // background view.
            try
            {

                if (ThemeFontSelectionView == null)
                {
                    ThemeFontSelectionView = new WinWELNEFENClient.Views.ThemeEditor.ThemeFontSelectionView();
                    ThemeFontSelectionView.Closed += new EventHandler(ThemeFontSelectionView_Closed);
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window.GetType() == typeof(WELNEFENMainView))
                        {
                            window.Topmost = false;
                        }
                    }
                    ThemeFontSelectionView.Topmost = true;
                    ThemeFontSelectionView.Show();

                    ThemeFontSelectionView.BringIntoView();

                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));               
            }
        }


        /// <summary>
        /// Show BackGround Customization View
        /// </summary>
        internal void OnShowBackgroundCustomizationView()
        {
            try
            {

                if (ThemeBackgroundView == null)
                {
                    ThemeBackgroundView = new WinWELNEFENClient.Views.ThemeEditor.ThemeBackgroundView();
                    ThemeBackgroundView.Closed += new EventHandler(ThemeBackgroundView_Closed);
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window.GetType() == typeof(WELNEFENMainView))
                        {
                            window.Topmost = false;
                        }
                    }
                    ThemeBackgroundView.Topmost = true;
                    ThemeBackgroundView.Show();

                    ThemeBackgroundView.BringIntoView();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        #endregion

        private WELNEFENViewModelCommands _command;
        private Visibility _lockVisibility = Visibility.Collapsed;
        private Visibility _unlockVisibility = Visibility.Collapsed;
        private Visibility _deleteVisibility = Visibility.Collapsed;
        private Visibility _copyVisibility = Visibility.Collapsed;
        private Visibility _replyToSenderVisibility = Visibility.Collapsed;
        private Visibility _forwardMessageVisibility = Visibility.Collapsed;
        private bool _isComposeDataSet = false;
        private bool _isBusy = false;
        private bool _isFullsyncDone = false;
        /// <summary>
        /// Starts Collapsed; the constructor sets the real value from its connectivity check.
        /// </summary>
        private Visibility _NoInternetAccess = Visibility.Collapsed;
        private ComposeViewModel _composeViewModel;
        private MediaGalleryViewModel _mediaGalleryViewModel = null;
        private ViewNames _currentView;
        #region Commands
        private DelegateCommand _newMessageCommand;
        private DelegateCommand _deleteConversationCommand;
        private DelegateCommand _copyMessageTextCommand;
        private DelegateCommand _replyToSenderCommand;
        private DelegateCommand _showMessageInfoCommand;
        private DelegateCommand _showConversationInfoCommand;
        private DelegateCommand _deleteMessageCommand;
        private DelegateCommand _ReportErrorCommand;
        private DelegateCommand _SyncCommand;

        /// <summary>
        /// Shared by both branches of OnShowContacts and ticking timer_Tick1.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Stopped by synctimer_Tick after each tick.
        /// </summary>
        System.Windows.Forms.Timer synctimer;
        /// <summary>
        /// Created once by StartIdle with a one-hour interval, and restarted on each later
        /// StartIdle call.
        /// </summary>
        System.Windows.Forms.Timer ContacttestTimer;
        #endregion


      
    }
}
