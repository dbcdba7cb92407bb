/*
 * Backs a media gallery that lists attachments from one conversation or, with no conversation,
 * from all of them, with a type filter, a contact filter, a list view, a carousel of pictures and
 * videos, and a location view. Init loads AllMediaItems through QueryManager and drops items whose
 * files are missing via ProcessMediaItems. It then builds CarouselMediaItems and
 * FilteredMediaItems and fills the contact lists. The popup commands set CurrentMediaType or
 * CurrentContactText, and DoFilterAction then recomputes FilteredMediaItems from AllMediaItems on
 * a worker thread, posting change notifications through the WPF dispatcher. Closing and composing
 * are signalled by raising PropertyChanged with the names "CloseMSB" and "Compose", which name no
 * property, and the item commands save, edit, delete, open in conversation or import a contact
 * card from a MediaItem passed as the command parameter.
 */
namespace WinWELNEFENClient.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Text; 
    using System.Windows.Controls;
    using System.Windows.Documents;

    using System.Windows.Shapes;
    using WinWELNEFENClient.Utilities;
    using WinWELNEFENClient.Views.ImageEditor;
    using System.Collections.ObjectModel;
    using WinWELNEFENCommon.Utilities;
    using WinWELNEFENDataLibrary.Models;
    using WinWELNEFENClient.Helpers;
    using WinWELNEFENClient.Enums;
    using WinWELNEFENClient.Views;
    using System.Windows.Threading;
    using WinWELNEFENDataLibrary.Enums;
    using System.IO;
    using WinWELNEFENDataLibrary.DataLayer;
    using WinWELNEFENCommon;
    using System.Linq;
    using System.Windows.Forms;
    using WinWELNEFENCommon.Parsers.vCard;

    using System.Threading;
    /// <summary>
    /// Every UI notification goes through BaseViewModel.RaisePropertyChanged. It uses the
    /// expression form for real properties and the string form for the "CloseMSB" and "Compose"
    /// signals, which name no property of this class.
    /// </summary>
    public class MediaGalleryViewModel : BaseViewModel
    {
	    /// <summary>
	    /// Backing text for GalleryToolTip. The only assignment in this class is made when leaving
	    /// carousel or location view, and it writes the same text back while still raising the
	    /// notification.
	    /// </summary>
	    private string _galleryToolTip = "Close Content Finder";

        /// <summary>
        /// Loads nothing. Init is private, so only the other constructors call it, and the lists
        /// stay null unless they are set through their public setters.
        /// </summary>
        public MediaGalleryViewModel()
        {
            this.CurrentMediaType = "Everything";
            this.CurrentContactText = "Everyone";
            this.Conversation = null;
        }

        /// <summary>
        /// Scopes the gallery to one conversation. Init queries by Conversation.Conversation.Id,
        /// and FillContacts reads that conversation's participants and IsGroupMessage.
        /// </summary>
        public MediaGalleryViewModel(ConversationViewModel conversation)
        {
            if (conversation != null)
            {
                this.Conversation = conversation;
            }
            else
            {
                // A null conversation is rejected. The contact label comes from that
                // conversation's recipients.
                throw new Exception("Conversation cannot be null in MediaGalleryViewModel");
            }
            // Set before Init. FilterMediaItems later compares contact names against this text,
            // and a label that matches no contact name applies no sender filter.
            this.CurrentContactText = conversation.RecepientNamesShortString;
            this.CurrentMediaType = "Everything";
            this.Init();
        }

        /// <summary>
        /// With doInit false, nothing is loaded until Init runs.
        /// </summary>
        public MediaGalleryViewModel(bool doInit)
        {
            this.CurrentMediaType = "Everything";
            this.CurrentContactText = "Everyone";
            if (doInit)
                this.Init();
        }

        #region Public Properties

        /// <summary>
        /// Unfiltered source list. Each filter pass in FilterMediaItems starts from it, so type and
        /// contact choices can be changed back and forth without reloading. Items whose file is
        /// missing stay here and are dropped only from the derived lists. It may be null if the
        /// query returned null.
        /// </summary>
        public List<MediaItem> AllMediaItems { get; set; }

        /// <summary>
        /// Items shown in list view. Init and DoFilterAction replace the whole instance rather than
        /// editing it, and the setter raises nothing, so each replacement is followed by an
        /// explicit RaisePropertyChanged.
        /// </summary>
        private ObservableCollection<MediaItem> _FilteredMediaItems;
        public ObservableCollection<MediaItem> FilteredMediaItems
        {
            get
            {
                return _FilteredMediaItems;
            }
            set
            {
                _FilteredMediaItems = value;
            }
        }

        /// <summary>
        /// Pictures and videos whose files exist, in the order of AllMediaItems. Init rebuilds it,
        /// and so does FilterMediaItems whatever type is chosen. The setter raises nothing.
        /// </summary>
        private ObservableCollection<MediaItem> _CarouselMediaItems;
        public ObservableCollection<MediaItem> CarouselMediaItems
        {
            get
            {
                return _CarouselMediaItems;
            }
            set
            {
                _CarouselMediaItems = value;
            }
        }

        /// <summary>
        /// The item shown in carousel or location view. The setter raises nothing, so
        /// OnShowCarouselCommand, OnShowLocationCommand and DoFilterAction raise the change
        /// themselves after assigning it.
        /// </summary>
        public MediaItem SelectedMediaItem { get; set; }

        /// <summary>
        /// Holds the parameter of the last ComposeCommand. A parameter that is not a MediaItem sets
        /// it to null and raises nothing further.
        /// </summary>
        public MediaItem MediaItemToCompose { get; set; }


        /// <summary>
        /// Set by the All, Photos, Vcards, Location and Links commands. Filtering in this class
        /// reads CurrentMediaType instead, so changing this value alone rebuilds no list.
        /// </summary>
        private MediaTypes _currentViewType;
        public MediaTypes CurrentViewType
        {
            get
            {
                return _currentViewType;
            }
            set
            {
                _currentViewType = value;
                RaisePropertyChanged(() => this.CurrentViewType);
            }
        }

        /// <summary>
        /// Null means the gallery spans all conversations. Init, FillContacts and the contact
        /// filter all branch on it, so it must be set before Init runs, as the constructors do.
        /// </summary>
        private ConversationViewModel _conversation;
        public ConversationViewModel Conversation
        {
            get
            {
                return _conversation;
            }
            set
            {
                _conversation = value;
                this.RaisePropertyChanged(() => this.Conversation);
            }
        }

        private string _title;
        public string Title
        {
            get
            {
                return this._title;
            }

            set
            {
                this._title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        public int GalleryRowsCount { get; set; }

        /// <summary>
        /// Auto-implemented like IsContactFilterPopupOpen, so the handlers that open or close the
        /// popups raise PropertyChanged themselves right after assigning.
        /// </summary>
        public bool IsFilterPopupOpen { get; set; }

        public bool IsContactFilterPopupOpen { get; set; }

        /// <summary>
        /// Text key for the type filter. FilterMediaItems matches it exactly against "Everything",
        /// "Photos and Videos", "Audio", "Locations", "Links" and "Contact Info". Any other text,
        /// including different capitalisation, yields an empty list.
        /// </summary>
        public string CurrentMediaType { get; set; }

        /// <summary>
        /// Type text to restore when OnShowShoeboxCommand leaves carousel or location view.
        /// OnShowCarouselCommand saves it before switching to "Photos and Videos", and
        /// FilterMediaItems overwrites it with the current type on each pass.
        /// </summary>
        public string PreviousMediaType { get; set; }

        /// <summary>
        /// Name compared against AllContacts names when filtering by sender. It holds a contact's
        /// Name, "Everyone", or, for a conversation, its short recipient label, and the setter
        /// raises nothing.
        /// </summary>
        private string _currentContactText;
        public string CurrentContactText
        {
            get
            {
                return _currentContactText;
            }
            set
            {
                _currentContactText = value;
            }
        }

        /// <summary>
        /// Entries offered in the contact popup, with "Everyone" first when it applies. The popup
        /// opens only when this list holds more than one entry.
        /// </summary>
        public List<ContactDetails> Contacts { get; set; }

        /// <summary>
        /// Contact rows used for sender matching, where Content holds the address compared with
        /// MediaItem.SenderMDN. In the all-conversations view this may hold several rows per name,
        /// while Contacts keeps one.
        /// </summary>
        public List<ContactDetails> AllContacts { get; set; }
        public List<string> AllConversations { get; set; }
        /// <summary>
        /// Holds ListView, Carousel or Location. It decides whether the type popup may open,
        /// whether the shoebox command closes the gallery or returns to list view, and whether a
        /// filter pass moves the carousel selection.
        /// </summary>
        private GalleryViewModes _CcrrentViewMode;
        public GalleryViewModes CurrentViewMode
        {
            get
            {
                return _CcrrentViewMode;
            }
            set
            {
                _CcrrentViewMode = value;
                RaisePropertyChanged(() => this.CurrentViewMode);
            }
        }

        /// <summary>
        /// Set true on the calling thread when a load or filter starts. It is cleared inside the
        /// dispatched callback that publishes the new lists.
        /// </summary>
        private bool _IsBusy;
        public bool IsBusy 
        { 
            get { 
                return _IsBusy; 
                
            } 
            set { 
                _IsBusy = value;
                RaisePropertyChanged(() => this.IsBusy);
                
            } 
        }

        public string GalleryToolTip
        {
            get
            {
                return this._galleryToolTip;
            }

            set
            {
                this._galleryToolTip = value;
                this.RaisePropertyChanged(() => this.GalleryToolTip);
            }
        }

        #endregion

        #region Public Commands
		
	    private DelegateCommand _closeCommand;		
        /// <summary>
        /// Like every command here, it is created on the first get and cached in its field. The
        /// can-execute delegate returns true, so each handler decides for itself whether to act.
        /// </summary>
        public DelegateCommand CloseCommand
            {
                get
                {
                    if (this._closeCommand == null)
                        this._closeCommand = new DelegateCommand(this.OnClose, () => true);
                    return this._closeCommand;
                }
                set
                {
                    this._closeCommand = value;
                    this.RaisePropertyChanged(() => this.CloseCommand);
                }
            }

        private DelegateCommand _allCommand;
        public DelegateCommand AllCommand
        {
            get
            {
                if (this._allCommand == null)
                    this._allCommand = new DelegateCommand(this.OnAll, () => true);
                return this._allCommand;
            }
            set
            {
                this._allCommand = value;
                this.RaisePropertyChanged(() => this.AllCommand);
            }
        }

        private DelegateCommand _photosCommand;
        public DelegateCommand PhotosCommand
        {
            get
            {
                if (this._photosCommand == null)
                    this._photosCommand = new DelegateCommand(this.OnPhotos, () => true);
                return this._photosCommand;
            }
            set
            {
                this._photosCommand = value;
                this.RaisePropertyChanged(() => this.PhotosCommand);
            }
        }

        private DelegateCommand _vcardsCommand;
        public DelegateCommand VcardsCommand
        {
            get
            {
                if (this._vcardsCommand == null)
                    this._vcardsCommand = new DelegateCommand(this.OnVCards, () => true);
                return this._vcardsCommand;
            }
            set
            {
                this._vcardsCommand = value;
                this.RaisePropertyChanged(() => this.VcardsCommand);
            }
        }

        private DelegateCommand _locationCommand;
        public DelegateCommand LocationCommand
        {
            get
            {
                if (this._locationCommand == null)
                    this._locationCommand = new DelegateCommand(this.OnLocations, () => true);
                return this._locationCommand;
            }
            set
            {
                this._locationCommand = value;
                this.RaisePropertyChanged(() => this.LocationCommand);
            }
        }

        private DelegateCommand _linksCommand;
        public DelegateCommand LinksCommand
        {
            get
            {
                if (this._linksCommand == null)
                    this._linksCommand = new DelegateCommand(this.OnLinks, () => true);
                return this._linksCommand;
            }
            set
            {
                this._linksCommand = value;
                this.RaisePropertyChanged(() => this.LinksCommand);
            }
        }

        private DelegateCommand _viewContactInfoCommand;
        public DelegateCommand ViewContactInfoCommand
        {
            get
            {
                if (this._viewContactInfoCommand == null)
                    this._viewContactInfoCommand = new DelegateCommand(this.OnViewContactInfo, () => true);
                return this._viewContactInfoCommand;
            }
            set
            {
                this._viewContactInfoCommand = value;
                this.RaisePropertyChanged(() => this.ViewContactInfoCommand);
            }
        }

        private DelegateCommand _ShowCarouselCommand;
        public DelegateCommand ShowCarouselCommand
        {
            get
            {
                if (this._ShowCarouselCommand == null)
                    this._ShowCarouselCommand = new DelegateCommand(this.OnShowCarouselCommand, () => true);
                return this._ShowCarouselCommand;
            }
            set
            {
                this._ShowCarouselCommand = value;
            }
        }

        private DelegateCommand _ShowShoeboxCommand;
        public DelegateCommand ShowShoeboxCommand
        {
            get
            {
                if (this._ShowShoeboxCommand == null)
                    this._ShowShoeboxCommand = new DelegateCommand(this.OnShowShoeboxCommand, () => true);
                return this._ShowShoeboxCommand;
            }
            set
            {
                this._ShowShoeboxCommand = value;
            }
        }

        private DelegateCommand _ShowShoeboxCommandFromLocation;
        public DelegateCommand ShowShoeboxCommandFromLocation
        {
            get
            {
                if (this._ShowShoeboxCommandFromLocation == null)
                    this._ShowShoeboxCommandFromLocation = new DelegateCommand(this.OnShowShoeboxCommandFromLocation, () => true);
                return this._ShowShoeboxCommandFromLocation;
            }
            set
            {
                this._ShowShoeboxCommandFromLocation = value;
            }
        }

        private DelegateCommand _ShowFilterPopupCommand;
        public DelegateCommand ShowFilterPopupCommand
        {
            get
            {
                if (this._ShowFilterPopupCommand == null)
                    this._ShowFilterPopupCommand = new DelegateCommand(this.OnShowFilterPopupCommand, () => true);
                return this._ShowFilterPopupCommand;
            }
            set
            {
                this._ShowFilterPopupCommand = value;
            }
        }

        private DelegateCommand _ApplyFilterCommand;
        /// <summary>
        /// Handlers that take an object receive the binding's command parameter. That is a type
        /// text here, a ContactDetails for the contact filter, and a MediaItem for the item
        /// commands.
        /// </summary>
        public DelegateCommand ApplyFilterCommand
        {
            get
            {
                if (this._ApplyFilterCommand == null)
                    this._ApplyFilterCommand = new DelegateCommand(this.OnApplyFilterCommand, () => true);
                return this._ApplyFilterCommand;
            }
            set
            {
                this._ApplyFilterCommand = value;
            }
        }

        private DelegateCommand _ShowContactFilterPopupCommand;
        public DelegateCommand ShowContactFilterPopupCommand
        {
            get
            {
                if (this._ShowContactFilterPopupCommand == null)
                    this._ShowContactFilterPopupCommand = new DelegateCommand(this.OnShowContactFilterPopupCommand, () => true);
                return this._ShowContactFilterPopupCommand;
            }
            set
            {
                this._ShowContactFilterPopupCommand = value;
            }
        }

        private DelegateCommand _ApplyContactFilterCommand;
        public DelegateCommand ApplyContactFilterCommand
        {
            get
            {
                if (this._ApplyContactFilterCommand == null)
                    this._ApplyContactFilterCommand = new DelegateCommand(this.OnApplyContactFilterCommand, () => true);
                return this._ApplyContactFilterCommand;
            }
            set
            {
                this._ApplyContactFilterCommand = value;
            }
        }


        private DelegateCommand _ComposeCommand;
        public DelegateCommand ComposeCommand
        {
            get
            {
                if (this._ComposeCommand == null)
                    this._ComposeCommand = new DelegateCommand(this.OnComposeCommand, () => true);
                return this._ComposeCommand;
            }
            set
            {
                this._ComposeCommand = value;
            }
        }

        private DelegateCommand _ShowLocationCommand;
        public DelegateCommand ShowLocationCommand
        {
            get
            {
                if (this._ShowLocationCommand == null)
                    this._ShowLocationCommand = new DelegateCommand(this.OnShowLocationCommand, () => true);
                return this._ShowLocationCommand;
            }
            set
            {
                this._ShowLocationCommand = value;
            }
        }

        private DelegateCommand _SaveCommand;
        public DelegateCommand SaveCommand
        {
            get
            {
                if (this._SaveCommand == null)
                    this._SaveCommand = new DelegateCommand(this.OnSaveCommand, () => true);
                return this._SaveCommand;
            }
            set
            {
                this._SaveCommand = value;
            }
        }

        private DelegateCommand _ShowInConversationCommand;
        public DelegateCommand ShowInConversationCommand
        {
            get
            {
                if (this._ShowInConversationCommand == null)
                    this._ShowInConversationCommand = new DelegateCommand(this.OnShowInConversationCommand, () => true);
                return this._ShowInConversationCommand;
            }
            set
            {
                this._ShowInConversationCommand = value;
            }
        }

        private DelegateCommand _AddContactCommand;
        public DelegateCommand AddContactCommand
        {
            get
            {
                if (this._AddContactCommand == null)
                    this._AddContactCommand = new DelegateCommand(this.OnAddContact, () => true);
                return this._AddContactCommand;
            }
            set
            {
                this._AddContactCommand = value;
            }
        }

        private DelegateCommand _deleteMessageCommand;
        public DelegateCommand DeleteMessageCommand
        {
            get
            {
                if (this._deleteMessageCommand == null)
                    this._deleteMessageCommand = new DelegateCommand(this.OnDeleteMessageCommand, () => true);
                return this._deleteMessageCommand;
            }
            set
            {
                this._deleteMessageCommand = value;
            }
        }

        private DelegateCommand _EditCommand;
        public DelegateCommand EditCommand
        {
            get
            {
                if (this._EditCommand == null)
                    this._EditCommand = new DelegateCommand(this.OnEditCommand, () => true);
                return this._EditCommand;
            }
            set
            {
                this._EditCommand = value;
            }
        }

        #endregion

        #region Private Methods

        private void OnFullScreen()
        { 
        
        }

        private void OnClose()
        {
            // "CloseMSB" is not a property of this class. Whatever listens to PropertyChanged
            // reacts to this name.
            base.RaisePropertyChanged("CloseMSB");
        }

        /// <summary>
        /// These five handlers only change CurrentViewType, which raises its own notification. None
        /// of them refilters.
        /// </summary>
        private void OnAll()
        {
            this.CurrentViewType = MediaTypes.All;
        }

        private void OnPhotos()
        {
            this.CurrentViewType = MediaTypes.Photos;
        }

        private void OnVCards()
        {
            this.CurrentViewType = MediaTypes.Vcard;
        }

        private void OnLocations()
        {
            this.CurrentViewType = MediaTypes.Locations;
        }

        private void OnLinks()
        {
            this.CurrentViewType = MediaTypes.Links;
        }

        private void OnViewContactInfo()
        {

        }

        private void OnShowFilterPopupCommand()
        {
            try
            {
                // The type filter is offered only in list and location modes. Carousel mode always
                // shows "Photos and Videos".
                if (this.CurrentViewMode == GalleryViewModes.ListView || this.CurrentViewMode == GalleryViewModes.Location)
                {
                    this.IsFilterPopupOpen = true;
                    this.RaisePropertyChanged(() => this.IsFilterPopupOpen);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnShowContactFilterPopupCommand()
        {
            try
            {
                // The contact popup opens only when there are at least two entries, so a
                // single-entry list offers nothing to choose. If Contacts is still null, the
                // exception is logged.
                if (this.Contacts.Count > 1)
                {
                    this.IsContactFilterPopupOpen = true;
                    this.RaisePropertyChanged(() => this.IsContactFilterPopupOpen);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Convert.ToString turns a null parameter into an empty string. FilterMediaItems matches
        /// that to no type, so the list would come out empty.
        /// </summary>
        private void OnApplyFilterCommand(object param)
        {
            try
            {
                // The popup is closed before filtering, so it shuts even when the filter pass
                // fails or takes time on its worker thread.
                this.IsFilterPopupOpen = false;
                this.RaisePropertyChanged(() => this.IsFilterPopupOpen);
                this.CurrentMediaType = Convert.ToString(param);
                this.RaisePropertyChanged(() => this.CurrentMediaType);
                DoFilterAction();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        /// <summary>
        /// A parameter that is not a ContactDetails makes the cast throw, and the exception is
        /// logged with the filter unchanged and the popup already closed. A null parameter just
        /// closes the popup.
        /// </summary>
        private void OnApplyContactFilterCommand(object param)
        {
            try
            {
                this.IsContactFilterPopupOpen = false;
                this.RaisePropertyChanged(() => this.IsContactFilterPopupOpen);
                if (param != null)
                {
                    ContactDetails contact = (ContactDetails)param;


                    this.CurrentContactText = contact.Name;
                    this.RaisePropertyChanged(() => this.CurrentContactText);
                    DoFilterAction();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        /// <summary>
        /// Switches to carousel on the given item without refiltering. FilteredMediaItems and
        /// CarouselMediaItems keep their contents, and only the type text changes to match what the
        /// carousel holds.
        /// </summary>
        private void OnShowCarouselCommand(object param)
        {
            try
            {
                this.SelectedMediaItem = param as MediaItem;
                this.CurrentViewMode = GalleryViewModes.Carousel;
                this.RaisePropertyChanged(() => this.CurrentViewMode);
                this.RaisePropertyChanged(() => this.SelectedMediaItem); 
                // The current type is saved so that returning to list view can restore it.
                this.PreviousMediaType = this.CurrentMediaType;
                this.CurrentMediaType = "Photos and Videos";
                this.RaisePropertyChanged(() => this.CurrentMediaType);

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnShowShoeboxCommand()
        {
            // From list view this closes the gallery through the "CloseMSB" notification. From any
            // other mode it goes back to list view and restores the saved media type.
            if (CurrentViewMode == GalleryViewModes.ListView)
            {               
                // Queued on the dispatcher at DataBind priority, so the close signal is raised
                // after the command returns and after queued work of higher priority.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate()
                {
                    try
                    {
                        base.RaisePropertyChanged("CloseMSB");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                    }
                }));
            }
            else
            {
                try
                {
                    this.CurrentViewMode = GalleryViewModes.ListView;
                    this.RaisePropertyChanged(() => this.CurrentViewMode);
                    // The type popup stays shut in carousel mode, but a contact filter applied
                    // there runs FilterMediaItems, which sets PreviousMediaType to "Photos and
                    // Videos". Returning then shows that text over a list of pictures and videos,
                    // so the label and the list still agree.
                    this.CurrentMediaType = this.PreviousMediaType;
                    this.RaisePropertyChanged(() => this.CurrentMediaType);
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate()
                    {
                        try
                        {
                            GalleryToolTip = "Close Content Finder";

                        }

                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                        }

                    }));
                }

                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                }

            }
        }



        /// <summary>
        /// Unlike OnShowShoeboxCommand, this leaves CurrentMediaType and the tooltip as they are
        /// and never closes the gallery.
        /// </summary>
        private void OnShowShoeboxCommandFromLocation()
        {
            try
            {
                this.CurrentViewMode = GalleryViewModes.ListView;
                this.RaisePropertyChanged(() => this.CurrentViewMode);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnComposeCommand(object param)
        {
            try
            {
                this.MediaItemToCompose = param as MediaItem;
                if (this.MediaItemToCompose != null)
                {
                    // "Compose" is raised only when the parameter is a MediaItem. The listener
                    // reads the item from MediaItemToCompose.
                    this.RaisePropertyChanged("Compose");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        /// <summary>
        /// Keeps CurrentMediaType and PreviousMediaType as they are. The type popup stays available
        /// in this mode.
        /// </summary>
        private void OnShowLocationCommand(object param)
        {
            try
            {
                this.SelectedMediaItem = param as MediaItem;
                this.CurrentViewMode = GalleryViewModes.Location;
                this.RaisePropertyChanged(() => this.SelectedMediaItem);
                this.RaisePropertyChanged(() => this.CurrentViewMode);

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        /// <summary>
        /// The command shows nothing when the parameter is not a MediaItem, has no ConversationID,
        /// or has an id that the shared service cannot resolve.
        /// </summary>
        private void OnShowInConversationCommand(object param)
        {
            try
            {
                MediaItem SelectedMedia = param as MediaItem;
                if (SelectedMedia != null && SelectedMedia.ConversationID != null)
                {
					ConversationViewModel selectedConversation = SharedDataService.GetConversation(SelectedMedia.ConversationID);
				   
					if (selectedConversation != null)
                	{
                    	// The message id is set before the window is shown, so the conversation
                    	// has it when it opens.
                    	selectedConversation.ShowInConversationMessageId = SelectedMedia.MessageId;
                    selectedConversation.ShowConversationWindow();
                	}

                }

            }

            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        private void OnDeleteMessageCommand(object param)
        {
            try
            {
                // Nothing is removed unless the user answers Yes.
                DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Are you sure you want to delete the Message associated with the selected attachment?",
                    "Message+", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    MediaItem SelectedMediaItem = param as MediaItem;
                    // The item leaves all three collections before the message itself is deleted
                    // through its conversation.
                    if (AllMediaItems.Contains(SelectedMediaItem))
                    {
                        // AllMediaItems is a plain List, which raises no change events, so this
                        // property notification is its only signal. The two ObservableCollections
                        // below also raise CollectionChanged on Remove.
                        AllMediaItems.Remove(SelectedMediaItem);
                        this.RaisePropertyChanged(() => this.AllMediaItems);
                    }
                    if (FilteredMediaItems.Contains(SelectedMediaItem))
                    {
                        FilteredMediaItems.Remove(SelectedMediaItem);
                        this.RaisePropertyChanged(() => this.FilteredMediaItems);
                    }
                    if (CarouselMediaItems.Contains(SelectedMediaItem))
                    {
                        CarouselMediaItems.Remove(SelectedMediaItem);
                        this.RaisePropertyChanged(() => this.CarouselMediaItems);
                    }
						// The message is deleted only when the parameter is a MediaItem whose
						// ConversationID resolves to a conversation. Otherwise the item is gone
						// from the gallery lists, but its message stays.
						if (SelectedMediaItem!= null && SelectedMediaItem.ConversationID != null)
					{
						ConversationViewModel selectedConversation = SharedDataService.GetConversation(SelectedMediaItem.ConversationID);
						if(selectedConversation!=null)
						selectedConversation.DeleteMessage(SelectedMediaItem.MessageId);
					}
                }                   
            }                
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// A parameter that is not a MediaItem throws on the path lookup. The exception is logged
        /// and no dialog opens.
        /// </summary>
        private void OnSaveCommand(object param)
        {
            try
            {
                MediaItem SelectedMediaItem = param as MediaItem;
                FileInfo brokenFi = new FileInfo(SelectedMediaItem.FilePath);
                SaveFileDialog dlg = new SaveFileDialog();
                // The dialog suggests the source file's own name, such as photo.jpg.
                dlg.FileName = brokenFi.Name;
                // The dialog offers only the source extension. For ".jpg" the filter string is
                // ".jpg|*.jpg".
                dlg.Filter = String.Format("{0}|*{0}", brokenFi.Extension.ToString());
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string savedFilePath = dlg.FileName;
                    if (!string.IsNullOrEmpty(savedFilePath))
                    {
                        // If the user types a name without the extension, it is appended, so
                        // "photo" becomes "photo.jpg". Overwrite is allowed because SaveFileDialog
                        // already prompts before replacing a file.
                        if (!savedFilePath.EndsWith(brokenFi.Extension,StringComparison.OrdinalIgnoreCase))
                            savedFilePath += brokenFi.Extension;
                        // CopyTo leaves the source in place, and true lets it overwrite the chosen
                        // target.
                        brokenFi.CopyTo(savedFilePath, true);
                    }
                    
                }            
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// The editor gets the item's file as its original path, in Edit mode with no pending
        /// action. Show is non-modal, so this returns while the editor stays open.
        /// </summary>
        private void OnEditCommand(object param)
        {
              try
            {
                MediaItem SelectedMediaItem = param as MediaItem;
                FileInfo brokenFi = new FileInfo(SelectedMediaItem.FilePath);
                
           //Create ImageEditorVM and Image Editor view and bind to each other and show
                ImageEditorViewModel imageEditorViewModel = new ImageEditorViewModel();
				imageEditorViewModel.OriginalPath = SelectedMediaItem.FilePath;
                imageEditorViewModel.ImageEditorAction = ImageEditorAction.None;
                imageEditorViewModel.ImgEditorMode = ImageEditorMode.Edit;
                ImageEditorWindow win = new ImageEditorWindow();
				win.DataContext = imageEditorViewModel;
                win.Show();
                // Switching Topmost on and then off brings the editor to the front, then returns
                // it to the normal window order.
                win.Topmost = true;
                win.BringIntoView();
                win.Activate();
                win.Topmost = false;

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnAddContact(object param)
        {
            try
            {
                MediaItem SelectedMediaItem = param as MediaItem;

                // The card is parsed from the attachment file. Besides the formatted name, only
                // its first photo, first phone and first email are read.
                WinWELNEFENCommon.Parsers.vCard.vCard vcardContact = new WinWELNEFENCommon.Parsers.vCard.vCard(SelectedMediaItem.FilePath);
                Thread.Sleep(200);
                
                ContactViewModel contactVM = new ContactViewModel(new Contact());
                

                // The card's formatted name goes whole into FirstName, and it is not split into
                // parts here.
                contactVM.FirstName = vcardContact.FormattedName;
                if (vcardContact.Photos.Count > 0)
                {
                    // The file name is built from the current time down to the second. Two cards
                    // saved within the same second share a name, and WriteAllBytes replaces the
                    // earlier file.
                    string fileName = string.Format("Contact_{0}.jpg", System.DateTime.Now.ToString("MMddyyy_HHmmss"));
                    string appFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Dalradex\\WinWELNEFENClient\\ContactImages");
                    // Only the first embedded photo is written, as raw bytes under a .jpg name,
                    // and its full path becomes the contact picture.
                    File.WriteAllBytes(System.IO.Path.Combine(appFolder, fileName), vcardContact.Photos[0].GetBytes());
                    contactVM.SelectedPicturePath = System.IO.Path.Combine(appFolder, fileName);
                }
                // A phone number is preferred over an email, which is kept exactly as stored.
                if (vcardContact.Phones.Count > 0)
                    contactVM.AddressContent = vcardContact.Phones.Count > 0 ? FormatPhone(vcardContact.Phones[0].PhoneNumber) : "";
                else if(vcardContact.EmailAddresses.Count > 0)
                    contactVM.AddressContent = (vcardContact.EmailAddresses.Count > 0) ? vcardContact.EmailAddresses[0].Email : "";
                // The message appears when the card yields neither a phone number nor an email.
                if(string.IsNullOrWhiteSpace(contactVM.AddressContent))
                    System.Windows.Forms.MessageBox.Show("The selected Vcard is invalid. Doesn't contain any phone number or email.", "Message+");
                // The save also runs after the warning, so a card with no phone or email still
                // reaches SaveToContact with an empty address.
                SharedDataService.GetWELNEFENMainViewModel().SaveToContact(contactVM);

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Runs synchronously on the constructing thread, so the queries, the file checks and
        /// FillContacts block it. Only the clearing of IsBusy and the list notifications are
        /// deferred to the dispatcher.
        /// </summary>
        private void Init()
        {
         try
            { 

               this.IsBusy = true;
                    try
                    {
                        List<MediaItem> mediaItemsList = null;
                        //Fetch all media items
                        if(Conversation ==null)
                        {
                            // With no conversation, media from all conversations is loaded.
                            this.AllMediaItems = QueryManager.GetAllMediaItems();
                            // mediaItemsList is a copy, so ProcessMediaItems drops missing files
                            // from the copy while AllMediaItems keeps them. FilterMediaItems later
                            // starts again from the full AllMediaItems.
                            if (this.AllMediaItems != null)
                                mediaItemsList = new List<MediaItem>(this.AllMediaItems); 
                        }
                        else
                        {
                            this.AllMediaItems = QueryManager.GetMediaItems(Conversation.Conversation.Id);
                            if (this.AllMediaItems != null)
                                mediaItemsList = new List<MediaItem>(this.AllMediaItems); 
                        }


                        if (mediaItemsList != null)
                        {
                            //Process the Media Items
                            ProcessMediaItems(mediaItemsList);

                            //Filter the media items and copy to carousel mediaItems            
                             this.CarouselMediaItems = new ObservableCollection<MediaItem>(mediaItemsList.Where(x => x.MediaType == AttachmentType.Pictures || x.MediaType == AttachmentType.Videos).ToList());
    
                            // Contacts are filled only when media was loaded. A null query result
                            // leaves Contacts and AllContacts unset.
                            FillContacts();

                            this.FilteredMediaItems = new ObservableCollection<MediaItem>(mediaItemsList);
                            
                            // The notifications are queued at DataBind priority, and IsBusy is
                            // cleared in the same callback, so the busy state ends together with
                            // the refresh.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind , new Action(() =>
                                {
                                    try
                                    {
                                        IsBusy = false;
                                        RaisePropertyChanged(() => this.AllMediaItems);
                                        RaisePropertyChanged(() => this.GalleryRowsCount);
                                        RaisePropertyChanged(() => this.FilteredMediaItems);
                                        RaisePropertyChanged(() => this.CarouselMediaItems);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(new LogEntry(ex.Message.ToString()));
                                    }

                                }));
                          

                        }
                       
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message.ToString()));
                    }

            
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }


        }

        private void DoFilterAction()
        {        
        try 
        {    

            this.IsBusy = true;
            // Filtering runs on a separate thread, so the File.Exists checks in ProcessMediaItems
            // stay off the UI thread. Every change notification is posted back through the
            // dispatcher at Send priority.
            Thread x = new Thread(delegate()
            {
                    Thread.Sleep(100);
                    // FilterMediaItems runs on this worker thread and also replaces
                    // CarouselMediaItems here. Both new collections are announced only in the
                    // dispatched callback.
                    List<MediaItem> mediaItemsList = FilterMediaItems();

                    ProcessMediaItems(mediaItemsList);
                    
                    // The worker builds a new collection and swaps it in, instead of editing the
                    // bound ObservableCollection in place. WPF only accepts collection-change
                    // events from the dispatcher thread, and the PropertyChanged for the new
                    // instance is raised there as well.
                    this.FilteredMediaItems = new ObservableCollection<MediaItem>(mediaItemsList);

                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                    {
                        try
                        {
                            IsBusy = false;
                            RaisePropertyChanged(() => this.GalleryRowsCount);
                            RaisePropertyChanged(() => this.FilteredMediaItems);
                            RaisePropertyChanged(() => this.CarouselMediaItems);
                            // In carousel mode the selection moves to the first carousel item. The
                            // old selection may not belong to the rebuilt collection, which is a
                            // new instance.
                            if (this.CurrentViewMode == GalleryViewModes.Carousel && this.CarouselMediaItems.Count > 0)
                            {
                                this.SelectedMediaItem = this.CarouselMediaItems[0];
                                RaisePropertyChanged(() => this.SelectedMediaItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                        }
                    }));    

            });
            // Start returns at once, so the caller continues while the worker runs. Each call
            // starts its own thread.
            x.Start();
        } 
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        private void FillConversationIds()
        {

            this.AllConversations = SharedDataService.GetAllConversationIds();
        }

        private void FillContacts()
        {
            try
            {
                if (Conversation == null)
                {
                    this.AllContacts = QueryManager.GetContactsInAllConversations().Where(x => !string.IsNullOrEmpty(x.Name)).ToList();
                    // Across all conversations, entries with empty names are dropped. The rest are
                    // grouped by name, keeping the first of each, so a name seen in three
                    // conversations is listed once.
                    this.Contacts = this.AllContacts.GroupBy(x => x.Name).Select(x => x.First()).ToList();
                }
                else
                {
                    // Within a conversation the rows are taken as returned, without removing empty
                    // names or grouping by name.
                    this.AllContacts = QueryManager.GetContactDetailsInConversation(Conversation.Conversation.Id);
                    // Contacts and AllContacts are the same list here, so inserting "Everyone"
                    // below adds it to AllContacts as well.
                    this.Contacts = this.AllContacts;
                }
                if (Conversation != null )
                {
                    // "Everyone" is added only for group conversations or the all-conversations
                    // view. A one-to-one conversation lists just its participants.
                    if (Conversation.IsGroupMessage)
                    {
                        this.Contacts.Insert(0, new ContactDetails() { Content = "Everyone", Name = "Everyone" });
                    }
                }
                else
                {
                    this.Contacts.Insert(0, new ContactDetails() { Content = "Everyone", Name = "Everyone" });
                }
                // Raised on the thread that calls this method. Only Init calls it, so that is the
                // constructing thread.
                base.RaisePropertyChanged(() => this.Contacts);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }

          
        }

        /// <summary>
        /// Removes in place, from the list passed in, each item whose file does not exist, except
        /// links. For [picture with file, video without file, link], the list becomes [picture,
        /// link].
        /// </summary>
        private void ProcessMediaItems(List<MediaItem> mediaItems)
        {
            if (mediaItems == null)
                return;
            try
            {
                // Items to drop are collected first and removed afterwards, so the list is not
                // shrunk while the index loop walks it.
                List<MediaItem> tobeRemoved = new List<MediaItem>();

                for (int i = 0; i < mediaItems.Count; i++)
                {
                    MediaItem item = mediaItems[i];
                    // Links have no local file, so they are kept even though their path does not
                    // exist on disk.
                    if (!File.Exists(item.FilePath)  && item.MediaType != AttachmentType.Links)
                        tobeRemoved.Add(item);
                }
                foreach (MediaItem item in tobeRemoved)
                    mediaItems.Remove(item);
                tobeRemoved = null;
            }
            catch (Exception ex)
            {
                // Failures go to ExceptionHandler rather than Logger. If the failure comes during
                // the check loop, the items already collected are not removed.
                ExceptionHandler.HandleException(ex, "Error While processing media items", WinWELNEFENCommon.Enums.ExceptionPriority.Normal);
            }
        }

        /// <summary>
        /// Filter the MediaItems by MediaType and populates the observable collection
        /// </summary>
        private List<MediaItem> FilterMediaItems()
        {
            List<MediaItem> mediaItems = new List<MediaItem>();
            // The type is read once at the start, so a change made while the worker runs does not
            // affect this pass.
            string type = this.CurrentMediaType;
            try
            {
                switch (type)
                {
                    case "Everything":
                        // "Everything" hands back a copy, so ProcessMediaItems on the filter
                        // thread drops missing files from it and not from AllMediaItems.
                        mediaItems = this.AllMediaItems.ToList();
                        break;

                    case "Photos and Videos":
                        mediaItems = this.AllMediaItems.Where(x => x.MediaType == AttachmentType.Pictures || x.MediaType == AttachmentType.Videos).ToList();
                        break;

                    case "Audio":
                        mediaItems = this.AllMediaItems.Where(x => x.MediaType == AttachmentType.Audio).ToList();
                        break;

                    case "Locations":
                        mediaItems = this.AllMediaItems.Where(x => x.MediaType == AttachmentType.Location).ToList();
                        break;

                    case "Links":
                        mediaItems = this.AllMediaItems.Where(x => x.MediaType == AttachmentType.Links).ToList();
                        break;

                    case "Contact Info":
                        mediaItems = this.AllMediaItems.Where(x => x.MediaType == AttachmentType.Contact).ToList();
                        break;

                    // Any string not matched above leaves mediaItems empty, and so does a gallery
                    // with no AllMediaItems.
                    default:
                        break;

                }
                // Recorded on each pass that gets past the switch, so returning from carousel or
                // location view restores the type of the last filter.
                this.PreviousMediaType = this.CurrentMediaType;
                // The carousel is always rebuilt from every picture and video in AllMediaItems
                // whose file is there, as in Init, whatever type is selected. It therefore stays
                // the same across type filters.
                List<MediaItem> carouselItems = this.AllMediaItems.Where(x => x.MediaType == AttachmentType.Pictures || x.MediaType == AttachmentType.Videos).ToList();
                ProcessMediaItems(carouselItems);
                this.CarouselMediaItems = new ObservableCollection<MediaItem>(carouselItems);
                // A contact chosen in the contact popup keeps the items sent from its addresses. The popup
                // offers a choice only with "Everyone" (all conversations, a group); "Everyone", and a
                // one-to-one conversation's own label, keep all.
                List<string> senders = this.AllContacts.Where(x => x.Name == this.CurrentContactText && x.Name != "Everyone").Select(x => x.Content).ToList();
                // Without "Everyone" in Contacts, as in a one-to-one conversation, no sender
                // filter applies even if a name matched.
                if (mediaItems != null && senders.Count > 0 && this.Contacts.Any(x => x.Name == "Everyone"))
                {
                    // For a chosen name with two AllContacts rows whose Content values are a and
                    // b, items whose SenderMDN is a or b are kept and all others are dropped.
                    mediaItems = mediaItems.Where(x => senders.Contains(x.SenderMDN)).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return mediaItems;
        }



        string FormatPhone(string phone)
        {
            // Removes dashes, parentheses and spaces, so "(555) 123-4567" becomes "5551234567". A
            // null phone throws.
            return phone.Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");
        }
        #endregion

        #region Public Methods

        public void SetSelectedMediaItem(MessageViewModel msgVM)
        {
            // The match is made on message id within the filtered items only. An item excluded by
            // the current filter counts as not found.
            MediaItem selIta =  FilteredMediaItems.Where(item =>item.MessageId == msgVM.Message.Id).FirstOrDefault();
            // FirstOrDefault takes the first filtered item from that message when several share
            // its id.
            if (selIta != null)
                this.SelectedMediaItem = selIta;
            else
                System.Windows.Forms.MessageBox.Show("Image is not yet downloaded.Please try later to open in carousel view");

        }

        #endregion






    }
}
