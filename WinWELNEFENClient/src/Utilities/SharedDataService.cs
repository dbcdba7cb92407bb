/*
 * Keeps process-wide state and helpers for the WPF client in static members. It holds flags and
 * one reusable conversation window, and it forwards conversation and settings calls to the main
 * view model registered through SetWELNEFENMainViewModel. It finds address and contact view models
 * by searching the in-memory collections first, then QueryManager, and for addresses by MDN it may
 * insert a new row. It also builds conversation IDs from address lists, fills the emoji list
 * lazily and sorts file names into media kinds by extension. Most lookups catch and log their own
 * exceptions and return null, or an empty string for conversation IDs, so callers must handle a
 * missing result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO;

using WinWELNEFENDataLibrary;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Enums;

using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENCommon.Helpers;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENClient.Views;


namespace WinWELNEFENClient.Utilities
{
    /// <summary>
    /// Provides a centralized area for holding windows resources and maintaining
    /// data accross the lifetime of the process.
    /// </summary>
    public partial class SharedDataService:NotificationObject
    {
        #region ClassLevelVariables
        /// <summary>
        /// Backing store for IsFullSyncCompleted; it starts false each time the process runs.
        /// </summary>
        private static bool _isFullSyncCompleted = false;

        /// <summary>
        /// Both semaphores start with a count of 1, so when used as locks only one holder at a time
        /// can get past Wait.
        /// </summary>
        private static SemaphoreSlim _LockMediaGalleryViewModel = new SemaphoreSlim(1);
        private static SemaphoreSlim _LockXUpdateMessageList = new SemaphoreSlim(1);
        public static bool IsReportErrorWindowShowing { get; set; }

        /// <summary>
        /// A public, mutable list shared by the whole process; nothing in this part of the class
        /// guards it.
        /// </summary>
        public static List<int> XUpdateMessagesList = new List<int>();

        public static NotificationViewModel Notifications { get; set; }

        public static bool IsProduction = false;
        public static bool IsBUACalledFromContacts;

        private static bool _isDeleteMessageBoxShown = false;
        public static bool IsDeleteMessageBoxShown { get { return _isDeleteMessageBoxShown; } set { _isDeleteMessageBoxShown = value; } }

        public static bool IsAudioVideoPlaying = false;
        public void PlayAudio() { }

        private static bool _isBrowseOffline = false;
        public static bool IsBrowseOffline { get { return _isBrowseOffline; } set { _isBrowseOffline = value; } }

        private static MessageViewModel _msgVmForCarousel = null;
        public static MessageViewModel MsgVmForCarousel { get { return _msgVmForCarousel; } set { _msgVmForCarousel = value; } }


        private static bool _isOfflineMessageShown = false;
        public static bool IsOfflineMessageShown { get { return _isOfflineMessageShown; } set { _isOfflineMessageShown = value; } }

        /// <summary>
        /// Holds the single ConversationWindow that ShowMessageInfo and ShowRecievedMessageInfo
        /// reuse; _conWindow_Closed sets it back to null.
        /// </summary>
        private static ConversationWindow _conWindow;
        /// <summary>
        /// Created on first use by either Show method and shared by both; its tick releases the
        /// window's Topmost flag.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer timer2;

        private static object lockobj = new object();
        #endregion

        #region Properites

        public static bool IsFullSyncCompleted
        {
            get
            {
                return _isFullSyncCompleted;
            }
            set
            {
                _isFullSyncCompleted = value;
            }
        }

        #endregion
        /// <summary>
        /// Runs once per Start because it stops the timer first, about one second after a Show
        /// call. Clearing Topmost lets the window fall back into normal z-order after being forced
        /// to the front.
        /// </summary>
        static void timer_Tick2(object sender, EventArgs e)
        {
            timer2.Stop();
            try
            {
                if (_conWindow != null)
                {
                    _conWindow.Topmost = false;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reuses the existing window or creates one and hooks Closed. It then hides every panel
        /// but MessageInfoView, binds that panel to messVM and pins the window on top. The timer
        /// undoes the pinning one second later.
        /// </summary>
        public static void ShowMessageInfo(MessageViewModel messVM)
        {
            if (_conWindow == null)
            {
                _conWindow = new ConversationWindow();
                _conWindow.Closed += new EventHandler(_conWindow_Closed);
            }                    

            // Every other panel is hidden so that only the message-info panel shows, whatever the
            // window last displayed.
            _conWindow.ConversationView.Visibility = Visibility.Hidden;
            _conWindow.MessageInfoView.DataContext = messVM;
            _conWindow.ComposeView.Visibility = Visibility.Hidden;
            _conWindow.RecipientsView.Visibility = Visibility.Hidden;
            _conWindow.RecievedMessageInfoView.Visibility = Visibility.Hidden;
            _conWindow.MessageInfoView.Visibility = Visibility.Visible;
            _conWindow.Show();
            _conWindow.Focus();
            // Topmost is set after Show here. The received variant sets it before Show and also
            // restores a minimized window; this one does not.
            _conWindow.Topmost = true;
            _conWindow.BringIntoView();
            if (timer2 == null)
            {
                timer2 = new System.Windows.Threading.DispatcherTimer();
                timer2.Interval = new TimeSpan(0, 0, 0, 1);
                timer2.Tick += new EventHandler(timer_Tick2);
            }
            timer2.Start();
        }
               
        /// <summary>
        /// Same flow as ShowMessageInfo, but it binds and shows RecievedMessageInfoView instead of
        /// MessageInfoView.
        /// </summary>
        public static void ShowRecievedMessageInfo(MessageViewModel messVM)
        {
            if (_conWindow == null)
            {
                _conWindow = new ConversationWindow();
                _conWindow.Closed += new EventHandler(_conWindow_Closed);
            }
            _conWindow.ConversationView.Visibility = Visibility.Hidden;
            _conWindow.RecievedMessageInfoView.DataContext = messVM;
            _conWindow.ComposeView.Visibility = Visibility.Hidden;
            _conWindow.RecipientsView.Visibility = Visibility.Hidden;
            _conWindow.RecievedMessageInfoView.Visibility = Visibility.Visible;
            _conWindow.MessageInfoView.Visibility = Visibility.Hidden;
            // A minimized window would stay minimized after Show, so its state is reset to Normal
            // first.
            if (_conWindow.WindowState == WindowState.Minimized)
                _conWindow.WindowState = WindowState.Normal;
            _conWindow.Topmost = true;
            _conWindow.Show();            
            _conWindow.Focus();
            _conWindow.BringIntoView();
            if (timer2 == null)
            {
                timer2 = new System.Windows.Threading.DispatcherTimer();
                timer2.Interval = new TimeSpan(0, 0, 0, 1);
                timer2.Tick += new EventHandler(timer_Tick2);
            }
            timer2.Start();
        }

        /// <summary>
        /// A closed WPF window cannot be shown again. Unhooking the handler and clearing the field
        /// makes the next Show call build a fresh window.
        /// </summary>
        private static void _conWindow_Closed(object sender, EventArgs e)
        {
            _conWindow.Closed -= new EventHandler(_conWindow_Closed);
            _conWindow = null;
        }

        /// <summary>
        /// Stores the instance that SetSelectdMessage, GetConversation, GetConversationByLocalId,
        /// CallAssistantQuery and the compose-handler methods work through.
        /// </summary>
        static WinWELNEFENClient.ViewModels.WELNEFENMainViewModel _welneFenMainViewModel = null;
        public static void SetWELNEFENMainViewModel(WinWELNEFENClient.ViewModels.WELNEFENMainViewModel viewModel)
        {
            _welneFenMainViewModel = viewModel;
        }

        public static WinWELNEFENClient.ViewModels.WELNEFENMainViewModel GetWELNEFENMainViewModel()
        {
            return _welneFenMainViewModel;
        }

        public static void CallAssistantQuery()
        {
            // This call needs SetWELNEFENMainViewModel to have run first; otherwise it throws.
            _welneFenMainViewModel.SettingsMainVM.MessagingSettingsVM.GetAutoReplyInfo();
        }
        /// <summary>
        /// Does nothing when no conversation is selected. Any exception, including one from an
        /// unregistered main view model, is logged and not rethrown.
        /// </summary>
        public static void SetSelectdMessage(MessageViewModel mes)
        {
            try
            {
                if (_welneFenMainViewModel.ConversationListViewModel.SelectedConversation == null)
                    return;

                _welneFenMainViewModel.ConversationListViewModel.SelectedConversation.SelectedMessage = mes;
            }
            catch (Exception e)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(e.Message + "Stacktrace: " + e.StackTrace));
            }
        }
        
        /// <summary>
        /// Returns whatever the conversation list returns for this ID. If that lookup throws, the
        /// exception is logged and null is returned.
        /// </summary>
        public static ConversationViewModel GetConversation(string conversationID)
        {
            try
            {
                return (_welneFenMainViewModel.ConversationListViewModel.GetConversation(conversationID)); 
            }
            catch (Exception e)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(e.Message + "Stacktrace: " + e.StackTrace));
            }
            return null;           
        }
        public static ConversationViewModel GetConversationByLocalId(int conversationID)
        {

            try
            {
                return (_welneFenMainViewModel.ConversationListViewModel.GetConversationByLocalId(conversationID)); 
            }
            catch (Exception e)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(e.Message + "Stacktrace: " + e.StackTrace));
            }
            return null;           
        }


        /// <summary>
        /// Builds a conversation key from the recipients other than the user's own MDN, sorted and
        /// joined with ";". For example, addresses "555", MDN and "222" give "222;555". Duplicates
        /// are kept, so "222","222" gives "222;222".
        /// </summary>
        public static string GenerateConversationID(List<Address> Contacts)
        {
            // A null list throws to the caller because this check sits outside the try block.
            if (Contacts == null)
                throw new Exception("Contacts is null");

            string temp = string.Empty;

            try
            {
                    temp = String.Join(";", Contacts
                                          .Where(x => x.Content != UserSettings.MDN)
                                         .OrderBy(x => x.Content)
                                         .Select(x => x.Content)
                                              .ToArray()).Trim();

                    //This fix the issue of disabled "send" button after restart

                    if (string.IsNullOrEmpty(temp))
                    {
                        // When every address is the user's own MDN, the key becomes ";" rather
                        // than empty. An empty list still yields an empty string.
                        if (Contacts.Where(x => x.Content == UserSettings.MDN).Any())
                        {
                            temp = ";";
                        }
                    }

            }
            catch (Exception e)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(e.Message + "Stacktrace: " + e.StackTrace));
            }
            return temp;
        }

        /// <summary>
        /// Looks in the shared contact list for the contact matching the address's ContactID. If
        /// none is found, it loads the contact from the database, wraps it and appends it to that
        /// list. It returns null when neither source has the contact or when anything throws,
        /// including a null addvm.
        /// </summary>
        public static ContactViewModel GetContactFor(AddressViewModel addvm)
        {
            try
            {
                ContactViewModel cvm = WELNEFENMainViewModel.ContactsViewModel.ContactViewModels
                    .Where(convm => convm.Contact.Id == addvm.Address.ContactID)
                    .FirstOrDefault();

                if (cvm == null)
                {
                    Contact contact = QueryManager.GetContactById(addvm.Address.ContactID);
                    if (contact != null)
                    {
                        cvm = new ContactViewModel(contact);

                        // Contains compares the new wrapper against the existing entries using the
                        // view model's own equality.
                        if (!WELNEFENMainViewModel.ContactsViewModel.ContactViewModels
                            .Contains(cvm))
                        {
                            WELNEFENMainViewModel.ContactsViewModel.ContactViewModels.Add(cvm);
                        }
                    }
                }

                return cvm;
            }
            catch (Exception e)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(e.Message + "Stacktrace: " + e.StackTrace));
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null contact or a contact Id of 0, and an empty list when no loaded
        /// address points at the contact. Only addresses already in memory are searched, with no
        /// database fallback. Errors go to ExceptionHandler at StandardError priority rather than
        /// to the logger.
        /// </summary>
        public static List<AddressViewModel> GetAddressViewModelForContact(ContactViewModel cvm)
        {
            try
            {
                if (cvm == null) return null;
                if (cvm.Contact.Id == 0) return null;
                IEnumerable<AddressViewModel> avmList = WELNEFENMainViewModel.AddressesViewModel.AddressViewModels
                    .Where(add => add.Address.ContactID == cvm.Contact.Id);
                return avmList.ToList();
            }
            catch (Exception allx)
            {
                ExceptionHandler.HandleException(allx, allx.Message + "Stacktrace :" + allx.StackTrace, ExceptionPriority.StandardError);                
            }
            return null;
        }

        /// <summary>
        /// Resolves the user's own address (UserSettings.MDN) in three steps: the in-memory list,
        /// then the database, then inserting a new Address row. Unlike GetAddressViewModelFor, it
        /// adds the result to the list right away instead of queuing the add on the dispatcher.
        /// </summary>
        public static AddressViewModel GetSelfAddressViewModel()
        {
            
            AddressViewModel addvm = null;
            try
            {
                addvm = WELNEFENMainViewModel.AddressesViewModel.AddressViewModels
                    .Where(add => add.Address.Content == UserSettings.MDN).FirstOrDefault();

                Address address = null;

                if (addvm == null)
                {
                    address = QueryManager.GetAddressByContent(UserSettings.MDN);
                    if (address == null)
                    {
                        Address adrs = new Address();
                        adrs.Content = UserSettings.MDN;
                        // If Insert reports failure, addvm stays null and the method returns null.
                        if (adrs.Insert())
                        {
                            AddressViewModel adrsVM = new AddressViewModel(adrs);
                            WELNEFENMainViewModel.AddressesViewModel.AddAddressViewModel(adrsVM);
                            addvm = adrsVM;
                        }
                    }
                    else
                    {
                        addvm = new AddressViewModel(address);
                        WELNEFENMainViewModel.AddressesViewModel.AddAddressViewModel(addvm);
                    }
                }
            }
            catch (Exception e)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(e.Message + "Stacktrace: " + e.StackTrace));
            }
            return addvm;
        }

        /// <summary>
        /// Finds or creates the view model for an address by its content. It tries the in-memory
        /// list, then the database, then inserts a new row. It returns null if the insert fails or
        /// anything throws.
        /// </summary>
        public static AddressViewModel GetAddressViewModelFor(string MDN)
        {
            try
            {
                AddressViewModel addVM = null;
                AddressViewModel addvm = null;

                // The scan runs from the end, so when several entries share the same content, the
                // most recently added one is returned.
                for (int i = WELNEFENMainViewModel.AddressesViewModel.AddressViewModels.Count - 1; i >= 0; --i)
                {
                    AddressViewModel adrsnew = WELNEFENMainViewModel.AddressesViewModel.AddressViewModels[i];
                    if (adrsnew != null && adrsnew.Address.Content == MDN)
                    {
                        addvm = adrsnew;
                        break;
                    }
                }

                if (addvm == null)
                {
                    Address address = QueryManager.GetAddressByContent(MDN);
                    if (address == null)
                    {
                        address = new Address();
                        address.Content = MDN;
                        if (address.Insert())
                        {
                            AddressViewModel ad = new AddressViewModel(address);

                            // The add is queued on the application dispatcher at Background
                            // priority. It therefore runs on the UI thread after this method has
                            // returned. Until it runs, another lookup for the same MDN misses the
                            // list and builds its own view model from the database row.
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                try
                                {
                                    WELNEFENMainViewModel.AddressesViewModel.AddAddressViewModel(ad);
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(new LogEntry(e.Message + " Stack trace : " + e.StackTrace));
                                }
                            }));

                            addVM = ad;
                        }
                    }
                    else
                    {
                        // The row exists in the database but not in memory, so a view model is
                        // built for it and added through the same queued path.
                        AddressViewModel ad = new AddressViewModel(address);

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            try
                            {
                                WELNEFENMainViewModel.AddressesViewModel.AddAddressViewModel(ad);
                            }
                            catch (Exception e)
                            {
                                Logger.Log(new LogEntry(e.Message + " Stack trace : " + e.StackTrace));
                            }
                        }));

                        addVM = ad;
                    }
                }
                else
                {
                    addVM = addvm;
                }
                return addVM;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + "Stacktrace: " + e.StackTrace));
            }
            return null;
        }


        /// <summary>
        /// when Addressviewmodel is closed or not found in UI then createnew addressViewModel
        /// </summary>
        /// <param name="addressId"></param>
        /// <returns></returns>
        public static AddressViewModel GetAddressViewModelFor(int addressId)
        {
            try
            {
                AddressViewModel vm = null;
                AddressViewModel addvm = null;

                for (int i = WELNEFENMainViewModel.AddressesViewModel.AddressViewModels.Count - 1; i >= 0; --i)
                {
                    AddressViewModel adrsnew = WELNEFENMainViewModel.AddressesViewModel.AddressViewModels[i];
                    if (adrsnew != null && adrsnew.Address.Id == addressId)
                    {
                        addvm = adrsnew;
                        break;
                    }
                }

                if (addvm == null)
                {
                    Address address = QueryManager.GetAddressById(addressId);
                    if (address == null)
                    {
                        vm = null;
                    }
                    else
                    {
                        AddressViewModel ad = new AddressViewModel(address);

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            try
                            {
                                WELNEFENMainViewModel.AddressesViewModel.AddAddressViewModel(ad);
                            }
                            catch (Exception e)
                            {
                                Logger.Log(new LogEntry(e.Message + " Stack trace : " + e.StackTrace));
                            }
                        }));

                        vm = ad;
                    }
                }
                else
                {
                    vm = addvm;
                }

                return vm;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + "Stacktrace: " + e.StackTrace));
            }
            return null;
        }

        /// <summary>
        /// Picks one address for a contact: the first whose ContentType is TelephoneNumber, or else
        /// the first of any type. It returns null when the contact has no addresses or the query
        /// throws; errors are reported at LowError priority.
        /// </summary>
        public static Address GetAddressOfMobileType(int contactId)
        {
            Address _address = null;
            try
            {
                List<Address> _lstAddrss = QueryManager.GetAddressByContactId(contactId);
                if (_lstAddrss != null && _lstAddrss.Count > 0)
                {
                    Address _tempAdrss = _lstAddrss.Where(x => x.ContentType == WinWELNEFENDataLibrary.Enums.ContentType.TelephoneNumber).FirstOrDefault();
                    if (_tempAdrss != null)
                    {
                        _address = _tempAdrss;
                    }
                    else
                    {
                        _address = _lstAddrss.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, ex.Message, ExceptionPriority.LowError);
            }
            return _address;
        }

        #region Visbuzz Type Attachments        
        /// <summary>
        /// Removing the handler before adding it leaves exactly one subscription, even if this is
        /// called several times for the same compose view model. The handler belongs to the
        /// registered main view model, so that must be set first. A null composeViewModel is
        /// ignored.
        /// </summary>
        internal static void SetPropertyChangedHadlerForComposeView(ComposeViewModel composeViewModel)
        {

            if (composeViewModel == null)
                return;
            composeViewModel.PropertyChanged -= new PropertyChangedEventHandler(_welneFenMainViewModel._composeViewModel_PropertyChanged);
            composeViewModel.PropertyChanged += new PropertyChangedEventHandler(_welneFenMainViewModel._composeViewModel_PropertyChanged);

        }

        /// <summary>
        /// Only detaches the handler that SetPropertyChangedHadlerForComposeView attached; removing
        /// a handler that was never attached has no effect.
        /// </summary>
        internal static void ReSetPropertyChangedHadlerForComposeView(ComposeViewModel composeViewModel)
        {

            if (composeViewModel == null)
                return;
            composeViewModel.PropertyChanged -= new PropertyChangedEventHandler(_welneFenMainViewModel._composeViewModel_PropertyChanged);


        }
        #endregion
        private static List<Emoji> _emojies;

        public static List<Emoji> Emojies
        {
            get
            {
                // The list is assigned before AddEmojies runs because AddEmojies appends to
                // _emojies. Later reads return the same filled list.
                if (_emojies == null)
                {
                    _emojies = new List<Emoji>();
                    AddEmojies();
                }
                return _emojies;
            }
        }

        /// <summary>
        /// Fills the emoji table: each emoji's code in message text, icon and picker tab.
        /// </summary>
        private static void AddEmojies()
        {
            _emojies.AddRange(Emoji.Table);
        }
        #region Image/Audio
        /// <summary>
        /// Lowercases the name and compares its extension, dot included, with a fixed set. For
        /// example, "Photo.JPG" gives ".jpg" and true, while a name with no extension gives "" and
        /// false. Unlike the other checks, it has no catch, so exceptions reach the caller.
        /// </summary>
        internal static bool IsImage(string fname)
        {
            string e = fname.ToLower();
            List<string> eDocFilter = new List<string>();
            eDocFilter.Add(".jpg");
            eDocFilter.Add(".jpeg");
            eDocFilter.Add(".png");
            eDocFilter.Add(".bmp");
            eDocFilter.Add(".gif");
            eDocFilter.Add(".jpe");
            eDocFilter.Add(".tiff");
            eDocFilter.Add(".tif");
            eDocFilter.Add(".ico");
            string xDocFilter = Path.GetExtension(e);
            if (eDocFilter.Contains(xDocFilter))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same extension test with audio types. Any exception is logged and treated as not audio.
        /// </summary>
        internal static bool IsAudio(string fname)
        {
            try
            {
                string e = fname.ToLower();
                List<string> eDocFilter = new List<string>();
                eDocFilter.Add(".mp3");
                eDocFilter.Add(".aif");
                eDocFilter.Add(".aiff");
                eDocFilter.Add(".aifc");
                eDocFilter.Add(".wav");

                string xDocFilter = Path.GetExtension(e);
                if (eDocFilter.Contains(xDocFilter))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }

            return false;
        }

        /// <summary>
        /// Only ".vcf" counts, compared without regard to case. Errors are logged and return false.
        /// </summary>
        internal static bool IsVcard(string fname)
        {
            try
            {
                string e = fname.ToLower();
                List<string> eDocFilter = new List<string>();
                eDocFilter.Add(".vcf");

                string xDocFilter = Path.GetExtension(e);
                if (eDocFilter.Contains(xDocFilter))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }

            return false;
        }


        /// <summary>
        /// Same extension test with video and container types, such as "clip.3GPP" giving ".3gpp"
        /// and true. Errors are logged and return false.
        /// </summary>
        internal static bool IsVideo(string fname)
        {
            try
            {
                string e = fname.ToLower();
                List<string> eDocFilter = new List<string>();
                eDocFilter.Add(".avi");
                eDocFilter.Add(".mpeg");
                eDocFilter.Add(".mp4");
                eDocFilter.Add(".mp2");
                eDocFilter.Add(".mpa");
                eDocFilter.Add(".qt");
                eDocFilter.Add(".mov");
                eDocFilter.Add(".3gp");
                eDocFilter.Add(".3gpp");
                eDocFilter.Add(".3gpp2");
                eDocFilter.Add(".3g2");
                eDocFilter.Add(".mpg");

                string xDocFilter = Path.GetExtension(e);
                if (eDocFilter.Contains(xDocFilter))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }

            return false;
        }
        #endregion
    }
}
