/*
 * Backs one conversation screen in a WPF messaging client. It wraps a Conversation record,
 * resolves the recipients, and keeps the loaded MessageViewModels in Messages next to
 * MessagesView, a date-grouped list of headers and messages that RefeshMessages rebuilds. Paging
 * starts in InitPager, waits for the pager's Initialized status, then calls FetchPage, whose
 * worker result replaces Messages; chunk loads merge new messages and trim old ones. A send goes
 * from OnSend to a worker that encodes the text, then through SendMessageToReceipients and
 * PreviewComposeMessage to SendPrecessor. Deletes flag stored records and remove them from the
 * server on workers, and the Command property carries requests to the bound views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Helpers;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.Views;
using WinWELNEFENClient.IMAPCommunicationLayer;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Most getters dereference Conversation or read Recipients, which loads addresses from
    /// storage, so the constructor sets the model before anything else and bindings assume it is
    /// present.
    /// </summary>
    public class ConversationViewModel : BaseViewModel
    {
        List<Message> UnreadMessages;
        /// <summary>
        /// Written only by OnDeleteMessages, which sets it to false after a confirmed or declined
        /// delete; the early return for an empty selection leaves it unchanged.
        /// </summary>
        private bool _enable;
        public bool Enable
        {
            get { return _enable; }
            set
            {
                _enable = value;
                RaisePropertyChanged(() => Enable);
            }
        }

        /// <summary>
        /// Raised by RemoveMessage and RemoveMessageForMultiple with the removed message's model,
        /// and only for messages that carry an attachment.
        /// </summary>
        public event EventHandler<MessageEventArgs> AttachmentDeleted;
      
        /// <summary>
        /// Construction reads Recipients, so building a view model already queries the stored
        /// addresses or, for a conversation with Id 0, saves them. Group conversations also get
        /// their bubble brushes here.
        /// </summary>
        public ConversationViewModel(Conversation model)
        {
            // A null model is only logged; construction is not stopped at this point.
            if (model == null)
                Logger.Log(new LogEntry("Conversation was null in  ConversationViewModel constructor."));
            _conversation = model;
            // Last3MessagesView has no lazy getter like the other collections, so it is created
            // here before RefreshLast3Messages clears and fills it.
            Last3MessagesView = new ObservableCollection<object>();
            // This first read of Recipients triggers its lazy load; with two or more recipients
            // each one is given a bubble brush for the group display.
            if (Recipients.Count > 1)
            {
                AssignBubbleColorCode();
            }
            if (Messages.Count > 0)
            {
                for (int i = Messages.Count - 1; i>=0; i--)
                {
                    MessageViewModel mvm = Messages[i];
                    GetBrush(mvm.Message.SenderId);
                }
            }
            // Files can be dropped until selection mode turns dropping off through the
            // IsSelectionEnabled setter.
            AllowDrop = true;
            // The backing field is set directly, so no change notification is raised while the
            // object is still being built.
            _isEditMode = Visibility.Collapsed;
            // The view model starts in normal mode; the Command setter raises its notification
            // even though nothing is bound yet.
            Command = ConversationViewModelCommands.ShowNormalMode;
        }

        /// <summary>
        /// Maps each recipient to its bubble brush. AssignBubbleColorCode fills it once at
        /// construction, and GetBrush reads it by matching the address Id against a sender Id.
        /// </summary>
        Dictionary<AddressViewModel, SolidColorBrush> GroupColourCodes = new Dictionary<AddressViewModel, SolidColorBrush>();
        private DelegateCommand _showRecepientsViewCommand;
        /// <summary>
        /// Like the other command properties here, the command is created on first read with a
        /// can-execute that always allows it, and an assigned value replaces it without a change
        /// notification.
        /// </summary>
        public DelegateCommand ShowRecepientsViewCommand
        {
            get
            {

                if (_showRecepientsViewCommand == null)
                {
                    _showRecepientsViewCommand = new DelegateCommand(OnShowRecepientsView, () => true);
                }
                return _showRecepientsViewCommand;
            }
            set
            {
                _showRecepientsViewCommand = value;
            }
        }


        private DelegateCommand _closePreviewWindowCommand;
        /// <summary>
        /// Closing the preview window is only requested through Command; the handler below sets
        /// ClosePreviewWindow and does nothing else.
        /// </summary>
        public DelegateCommand ClosePreviewWindowCommand
        {
            get
            {

                if (_closePreviewWindowCommand == null)
                {
                    _closePreviewWindowCommand = new DelegateCommand(OnClosePreviewWindowCommand, () => true);
                }
                return _closePreviewWindowCommand;
            }
            set
            {
                _closePreviewWindowCommand = value;
            }
        }

        private DelegateCommand _showPreviewWindowCommand;
        public DelegateCommand ShowPreviewWindowCommand
        {
            get
            {

                if (_showPreviewWindowCommand == null)
                {
                    _showPreviewWindowCommand = new DelegateCommand(OnShowPreviewWindowCommand, () => true);
                }
                return _showPreviewWindowCommand;
            }
            set
            {
                _showPreviewWindowCommand = value;
            }
        }
        
        /// <summary>
        /// The handlers below do no work themselves; they only set Command so the bound view can
        /// react. Once Command is DeleteConversation these assignments are ignored by its setter.
        /// </summary>
        private void OnShowRecepientsView()
        {
            Command = ConversationViewModelCommands.ShowRecepientsView;
        }
        private void OnClosePreviewWindowCommand()
        {
            Command = ConversationViewModelCommands.ClosePreviewWindow;
        }
        private void OnShowPreviewWindowCommand()
        {
            Command = ConversationViewModelCommands.ShowPreviewWindow;
        }

        private DelegateCommand _attachmentsCommand;
        /// <summary>
        /// Unlike the other command properties, assigning a new command here raises a change
        /// notification.
        /// </summary>
        public DelegateCommand AttachmentsCommand
        {
            get
            {

                if (_attachmentsCommand == null)
                {
                    _attachmentsCommand = new DelegateCommand(OnAttach, () => true);
                }
                return _attachmentsCommand;
            }
            set
            {
                _attachmentsCommand = value;
                RaisePropertyChanged(() => AttachmentsCommand);
            }

        }


        private DelegateCommand _editMessageCommand;
        /// <summary>
        /// Editing is disabled while SharedDataService.IsBrowseOffline is true; every other command
        /// in this class can always execute.
        /// </summary>
        public DelegateCommand EditMessageCommand
        {

            get
            {
                if (_editMessageCommand == null)
                {
                    _editMessageCommand = new DelegateCommand(OnEdit, () =>!SharedDataService.IsBrowseOffline);
                }
                return _editMessageCommand;
            }
            set
            {
                _editMessageCommand = value;
            }
        }


        private DelegateCommand _cancelEditCommand;
        public DelegateCommand CancelEditCommand
        {
            get
            {
                if (_cancelEditCommand == null)
                {
                    _cancelEditCommand = new DelegateCommand(OnCancelEdit, () => true);
                }
                return _cancelEditCommand;
            }
            set
            {
                _cancelEditCommand = value;
            }
        }


        private DelegateCommand _deleteMessagesCommand;
        public DelegateCommand DeleteMessagesCommand
        {
            get
            {
                if (_deleteMessagesCommand == null)
                {
                    _deleteMessagesCommand = new DelegateCommand(OnDeleteMessages, () => true);
                }
                return _deleteMessagesCommand;
            }
            set
            {
                _deleteMessagesCommand = value;
            }
        }

        private DelegateCommand _selectedRecipientCommand;
        public DelegateCommand SelectedRecipientCommand
        {
            get
            {

                if (_selectedRecipientCommand == null)
                {
                    _selectedRecipientCommand = new DelegateCommand(OnSelectedRecipientCompose, () => true);
                }
                return _selectedRecipientCommand;
            }
            set
            {
                _selectedRecipientCommand = value;
            }
        }

        private DelegateCommand _selectedRecipientAddToContactsCommand;
        public DelegateCommand SelectedRecipientAddToContactsCommand
        {
            get
            {

                if (_selectedRecipientAddToContactsCommand == null)
                {
                    _selectedRecipientAddToContactsCommand = new DelegateCommand(OnSelectedRecipientAddToContacts, () => true);
                }
                return _selectedRecipientAddToContactsCommand;
            }
            set
            {
                _selectedRecipientAddToContactsCommand = value;
            }
        }

        private DelegateCommand _selectAllMessagesCommand;
        public DelegateCommand SelectAllMessagesCommand
        {
            get
            {
                if (_selectAllMessagesCommand == null)
                {
                    _selectAllMessagesCommand = new DelegateCommand(OnSelectAllMessages, () => true);
                }
                return _selectAllMessagesCommand;
            }
            set
            {
                _selectAllMessagesCommand = value;
            }
        }


        private DelegateCommand _showMediaGalleryCommand;
        public DelegateCommand ShowMediaGalleryCommand
        {
            get
            {
                if (_showMediaGalleryCommand == null)
                {
                    _showMediaGalleryCommand = new DelegateCommand(OnShowMediaGallery, () => true);
                }
                return _showMediaGalleryCommand;
            }
            set
            {
                _showMediaGalleryCommand = value;
            }
        }

        /// <summary>
        /// The default text must match the string that OnSelectAllMessages compares against,
        /// because the label also serves as the select-all state.
        /// </summary>
        private string _selectAllButtonText = "Select All";
        /// <summary>
        /// The button text doubles as state: OnSelectAllMessages compares it with "Select All" to
        /// decide whether to select or deselect, so the paths that change the selection also set
        /// this text.
        /// </summary>
        public string SelectAllButtonText
        {
            get
            {
                return _selectAllButtonText;
            }
            set
            {
                _selectAllButtonText = value;
                RaisePropertyChanged(() => SelectAllButtonText);
            }
        }
        private void OnMessageForwarded(object sender, MessageEventArgs e)
        {
            try
            {
                Command = ConversationViewModelCommands.ForwardMessage;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        private void OnReply(object sender, MessageEventArgs e)
        {
            try
            {
                Command = ConversationViewModelCommands.ReplyToSender;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Enters selection mode by setting each loaded message's checkbox visibility and then
        /// switching Command. Messages that arrive later get the same treatment in AddMessage and
        /// AddMessageFromPageLoader, because IsEditMode is then Visible.
        /// </summary>
        private void OnEdit()
        {
            try
            {
                if (Messages.Count > 0)
                {
                    for (int i = Messages.Count - 1; i >= 0; i--)
                    {
                        MessageViewModel mesvm = Messages[i];
                        if (mesvm.Message.IsSentMessage)
                        {
                            // In edit mode, sent messages still "Sending..." cannot be selected;
                            // all others can.
                            if (mesvm.DisplayStatus == "Sending...")
                                mesvm.IsSelectionEnabled = Visibility.Collapsed;
                            else
                                mesvm.IsSelectionEnabled = Visibility.Visible;
                        }
                        else
                        {
                            mesvm.IsSelectionEnabled = Visibility.Visible;
                        }
                    }
                }
                
                // The Command setter also makes IsEditMode visible. An exception in the loop above
                // skips this line, and the view stays in normal mode.
                Command = ConversationViewModelCommands.ShowInEditMode;
              
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Called from OnCancelEdit and usable from outside. It does not change Command, so callers
        /// that leave edit mode set ShowNormalMode themselves.
        /// </summary>
        public void DeSelectAllandHideSelectionMode()
        {
            try
            {
                // Leaving selection mode clears the selection state, the selected ids and the edit
                // panel together, so nothing stays selected for the next edit.
                SelectAllButtonText = "Select All";
                if (Messages.Count > 0)
                {
                    for (int i = Messages.Count - 1; i >= 0; i--)
                    {
                        MessageViewModel mesvm = Messages[i];
                        mesvm.IsSelected = false;
                        mesvm.IsSelectionEnabled = Visibility.Collapsed;

                    }
                }
                IsEditMode = Visibility.Collapsed;
                // SelectedMessages can hold ids of messages on pages that are not loaded, so the
                // list is cleared as well as the checkboxes.
                SelectedMessages.Clear();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Clears the selection but keeps selection mode: checkboxes stay visible and IsEditMode is
        /// unchanged. Used when the delete prompt is declined and when Select All toggles off.
        /// </summary>
        private void DeselctAll()
        {
            try
            {
                if (Messages.Count > 0)
                {
                    for (int i = Messages.Count - 1; i >= 0; i--)
                    {
                        MessageViewModel mesvm = Messages[i];
                        mesvm.IsSelected = false;

                    }
                }
                SelectedMessages.Clear();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Leaves edit mode completely and returns the view to normal mode.
        /// </summary>
        private void OnCancelEdit()
        {
            try
            {
                DeSelectAllandHideSelectionMode();
                SelectAllButtonText = "Select All";
                // The IsJustMeVisible getter recomputes the value from the recipient count, so
                // this assignment mainly raises a change notification; the stored Collapsed is
                // replaced on the next read.
                IsJustMeVisible = Visibility.Collapsed;
                Command = ConversationViewModelCommands.ShowNormalMode;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Keeps the button label in step with selections the user makes one by one. Because
        /// OnSelectAllMessages reads the label as state, passing true means the next press of the
        /// button deselects everything.
        /// </summary>
        public void OnSelectAllMessagesManually(bool IsSelectAll)
        {
            try
            {
                if (IsSelectAll)
                    SelectAllButtonText = "DeSelect All";
                else
                    SelectAllButtonText = "Select All";
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Asks the view to open a compose view for SelectedRecipient; the method itself does not
        /// check that a recipient is selected.
        /// </summary>
        public void OnSelectedRecipientCompose()
        {
            Command = ConversationViewModelCommands.ShowComposeViewForSelectedRecipient;
        }

        /// <summary>
        /// Builds a new contact holding only the selected recipient's address and hands it to the
        /// main view model to save. With no recipient selected the new contact is dropped and
        /// nothing is saved.
        /// </summary>
        public void OnSelectedRecipientAddToContacts()
        {
            try
            {
                ContactViewModel contactVM = new ContactViewModel(new Contact());
                if (SelectedRecipient != null)
                {
                    contactVM.AddressContent = SelectedRecipient.Address.Content;
                    SharedDataService.GetWELNEFENMainViewModel().SaveToContact(contactVM);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Toggles between selecting and deselecting all, based on the current button text.
        /// Selecting marks loaded messages in the view and collects the ids of every stored message
        /// in the conversation.
        /// </summary>
        private void OnSelectAllMessages()
        {
            try
            {
                if (SelectAllButtonText == "Select All")
                {
                    // The label flips before the id query runs, so even if that query throws, the
                    // next press of the button deselects.
                    SelectAllButtonText = "DeSelect All";
                    if (Messages.Count > 0)
                    {
                        for (int i = Messages.Count - 1; i >= 0; i--)
                        {
                            MessageViewModel mesvm = Messages[i];
                            if (mesvm.Message.IsSentMessage)
                            {
                                if (mesvm.DisplayStatus == "Sending...")
                                    mesvm.IsSelected = false;
                                else
                                    mesvm.IsSelected = true;
                            }
                            else
                            {
                                mesvm.IsSelected = true;
                            }
                          
                        }
                    }
                    // Select All also selects messages on pages that are not loaded, because the
                    // ids come from the database. Loaded messages still "Sending..." are not
                    // marked selected in the view, but their ids can still come back from this
                    // query.
                    List<int> ids = QueryManager.GetMessageIdsByconversationIdForDelete(Conversation.Id);
                    foreach (int id in ids)
                    {
                        // Ids are added only once, so selecting all again does not create
                        // duplicates.
                        if(!SelectedMessages.Contains(id))
                        SelectedMessages.Add(id);
                    }
                }
                else
                {
                    SelectAllButtonText = "Select All";
                    // DeselctAll also clears SelectedMessages, including the ids that came from
                    // the database query.
                    DeselctAll();
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Taken only by OnDeleteMessages.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Deletes the messages whose ids are in SelectedMessages after a Yes/No prompt. Each id
        /// goes through DeleteMessageForMultiple; afterwards the conversation is either handed over
        /// for deletion or the view is rebuilt once.
        /// </summary>
        private void OnDeleteMessages()
        {
            try
            {

                lock (lockObj)
                {
                    // With nothing selected, the user is told to select messages and the method
                    // returns before the confirmation dialog.
                    if (SelectedMessages.Count > 0)
                    {
                        // MessageBox.Show is modal, so the rest of the method waits for the user's
                        // answer.
                        MessageBoxResult result = MessageBox.Show("Do you want to delete the selected Messages ?", "Message+", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes)
                        {
                            // Reload refreshes MessageCount from storage before it is compared
                            // with the number of selected ids.
                            Conversation.Reload();
                            // IsMultipleMessagesDeleting suppresses the per-item view cleanup in
                            // _messages_CollectionChanged while messages are removed one by one.
                            // RefeshMessages rebuilds the view once afterwards.
                            IsMultipleMessagesDeleting = true;
                            // If the selection covers every stored message, the whole conversation
                            // is deleted afterwards. Otherwise the view is refreshed and the
                            // conversation stays.
                            if (Conversation.MessageCount <= SelectedMessages.Count)
                            {

                                IsMultipleMessagesDeleting = true;
                                // Deletion walks the selection from the end, following the order
                                // in which the ids were added.
                                for (int i = SelectedMessages.Count - 1; i >= 0; i--)
                                {
                                    int mesid = SelectedMessages[i];
                                    // Each call removes a loaded message from Messages or, for a
                                    // message that is not loaded, flags the stored record; it then
                                    // starts the server delete on a worker.
                                    DeleteMessageForMultiple(mesid);
                                }
                                IsMultipleMessagesDeleting = false;
                                // The whole conversation is handed to the view for deletion;
                                // SelectedMessages is not cleared on this path.
                                Command = ConversationViewModelCommands.DeleteConversation;
                            }
                            else
                            {
                                IsMultipleMessagesDeleting = true;
                                for (int i = SelectedMessages.Count - 1; i >= 0; i--)
                                {
                                    int mesid = SelectedMessages[i];
                                    DeleteMessageForMultiple(mesid);
                                }
                                IsMultipleMessagesDeleting = false;
                                // MessageAdded is set so the next chunk request resets paging,
                                // because removing messages shifts the pager's offsets.
                                MessageAdded = true;
                                // One rebuild of MessagesView after all removals, because the
                                // per-item cleanup was suppressed while IsMultipleMessagesDeleting
                                // was true.
                                RefeshMessages();
                                MessageAdded = true;
                                SelectAllButtonText = "Select All";
                                // Conversation is reloaded at the start of this method. If the
                                // selection count matches the count read then, the conversation
                                // window is closed, when it is open.
                                if (SelectedMessages.Count == Conversation.MessageCount)
                                {
                                    if (!IsWindowClosed)
                                        ConversationWindow.Close();
                                }

                                // The id list is cleared only after the count comparison above has
                                // used it.
                                SelectedMessages.Clear();
                            }
                        }
                        else
                        {
                            // Answering No keeps selection mode but clears every selection.
                            DeselctAll();
                        }
                    }
                    else
                    {
                        // This return happens inside the lock and before Enable is set; the
                        // finally block below still runs.
                        MessageBox.Show("Please select the messages to delete.", "Message+", MessageBoxButton.OK);
                        return;
                    }

                    // Reached after both a Yes and a No answer, but not after the empty-selection
                    // message.
                    Enable = false;
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
            finally
            {
                // The finally block always clears the shared delete-prompt flag, even when the
                // user answers No or an exception is logged.
                SharedDataService.IsDeleteMessageBoxShown = false;
            }
        }
        /// <summary>
        /// Only asks the view, through Command, to show the media gallery.
        /// </summary>
        private void OnShowMediaGallery()
        {
            try
            {
                Command = ConversationViewModelCommands.ShowMediaGallery;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        public void OnShowShowMessageInfo()
        {
            // The window shows the info of a sent or of a received message in its own view.
            if (SelectedMessage == null || ConversationWindow == null || !(ConversationWindow.DataContext is ConversationWindowViewModel))
                return;
            // The type test above guarantees this cast succeeds.
            ConversationWindowViewModel conVM = (ConversationWindowViewModel)ConversationWindow.DataContext;
            conVM.MessageViewModel = SelectedMessage;
            // Chooses between the sent-message info view and the received-message info view by the
            // message's IsSentMessage flag.
            conVM.Command = SelectedMessage.Message.IsSentMessage ? ConversationWindowCommands.ShowMessageInfo : ConversationWindowCommands.ShowRecievedMessageInfo;
        }

        public void OnAttach()
        {

        }

        /// <summary>
        /// Command is the signal from this view model to its views. The setter raises a
        /// notification even when the same value is set again, so repeating a request such as
        /// ShowNormalMode re-triggers listeners.
        /// </summary>
        private ConversationViewModelCommands _command;
        public ConversationViewModelCommands Command
        {
            get { return _command; }
            set
            {
                // Once Command has been set to DeleteConversation, every later assignment is
                // ignored and no change notification is raised. This keeps a pending conversation
                // delete from being overwritten by a refresh or mode change that happens in the
                // meantime.
                if (_command != ConversationViewModelCommands.DeleteConversation)
                {
                    _command = value;
                    // Entering ShowInEditMode also makes the edit panel visible. Leaving edit mode
                    // does not hide it; IsEditMode has to be collapsed explicitly, as
                    // DeSelectAllandHideSelectionMode does.
                    if (_command == ConversationViewModelCommands.ShowInEditMode)
                    {
                        IsEditMode = Visibility.Visible;
                    }
                    RaisePropertyChanged(() => Command);
                }
            }

        }

        /// <summary>
        /// Visibility of the edit panel. The Command setter shows it for ShowInEditMode, while
        /// DeSelectAllandHideSelectionMode and ShowConversationWindow collapse it.
        /// </summary>
        private Visibility _isEditMode = Visibility.Collapsed;
        public Visibility IsEditMode
        {
            get { return _isEditMode; }
            set
            {
                _isEditMode = value;
                RaisePropertyChanged(() => IsEditMode);
            }
        }

        /// <summary>
        /// The field only caches the last computed text; IsJustMe raises a DefaultText notification
        /// whenever mass text mode changes.
        /// </summary>
        private string _defaultText = "Type a Message...";
        public string DefaultText
        {
            get
            {
                _defaultText = "Type a Message...";
                // The placeholder text is worked out on every read: mass text first, then group,
                // then one-to-one. The setter's value is overwritten on the next read.
                if (Recipients.Count > 1)
                {
                    _defaultText = "Type a Group Message...";
                }
                if (IsJustMe)
                {
                    _defaultText = "Type a Mass Text...";
                }
                return _defaultText;
            }
            set
            {
                _defaultText = value;
                RaisePropertyChanged(() => DefaultText);
            }
        }

        private bool _isScrollToMessage;
        /// <summary>
        /// Set to true by ScrollToMessage when the target message is loaded; nothing in this class
        /// sets it back to false.
        /// </summary>
        public bool IsScrollToMessage
        {
            get { return _isScrollToMessage; }
            set
            {
                _isScrollToMessage = value;
                RaisePropertyChanged(() => IsScrollToMessage);
            }
        }

        private Visibility _IsMediagalleryEnabled;
        public Visibility IsMediagalleryEnabled
        {
            get { return _IsMediagalleryEnabled; }
            set
            {
                _IsMediagalleryEnabled = value;
                RaisePropertyChanged(() => IsMediagalleryEnabled);
            }

        }

        private Conversation _conversation = null;
        /// <summary>
        /// The wrapped record. Equals and GetHashCode rest on it, so replacing it changes this
        /// object's identity in dictionaries and in Contains lookups.
        /// </summary>
        public Conversation Conversation
        {
            get { return _conversation; }
            set
            {
                _conversation = value;
                RaisePropertyChanged(() => Conversation);
            }
        }

        private Visibility _isTopPreviewWindow = Visibility.Collapsed;
        public Visibility IsTopPreviewWindow
        {
            get { return _isTopPreviewWindow; }
            set
            {
                _isTopPreviewWindow = value;
                RaisePropertyChanged(() => IsTopPreviewWindow);
            }
        }
        private Visibility _isBottomPreviewWindow = Visibility.Collapsed;
        public Visibility IsBottomPreviewWindow
        {
            get { return _isBottomPreviewWindow; }
            set
            {
                _isBottomPreviewWindow = value;
                RaisePropertyChanged(() => IsBottomPreviewWindow);
            }
        }

        private PlacementMode _PreviewWindowPlacementMode = PlacementMode.Bottom;
        public PlacementMode PreviewWindowPlacementMode
        {
            get { return _PreviewWindowPlacementMode; }
            set
            {
                _PreviewWindowPlacementMode = value;
                RaisePropertyChanged(() => PreviewWindowPlacementMode);
            }
        }
         
        private int _previewWindowVerticalOffset = -52;
       

        public int PreviewWindowVerticalOffset
        {
            get { return _previewWindowVerticalOffset; }
            set
            {
                _previewWindowVerticalOffset = value;
                RaisePropertyChanged(() => PreviewWindowVerticalOffset);
            }
        }

        private EmojiViewModel _emojies = null;
        /// <summary>
        /// The getter creates the emoji model on first read by going through the setter, so that
        /// first read also raises a change notification.
        /// </summary>
        public EmojiViewModel Emojies
        {
            get
            {
                if (_emojies == null)
                {
                    Emojies = new EmojiViewModel();
                }
                return _emojies;
            }
            set
            {
                _emojies = value;
                RaisePropertyChanged(() => Emojies);
            }
        }

        private MessageViewModel _selectedMessage = null;
        public MessageViewModel SelectedMessage
        {
            get { return _selectedMessage; }
            set
            {
                _selectedMessage = value;
                RaisePropertyChanged(() => SelectedMessage);
            }
        }

        private bool _isWindowClosed = true;
        /// <summary>
        /// Starts true so the first ShowConversationWindow creates a window; ShowConversationWindow
        /// sets it to false. The setter raises no change notification.
        /// </summary>
        public bool IsWindowClosed
        {
            get { return _isWindowClosed; }
            set
            {
                _isWindowClosed = value;
            }
        }
        private string _serachText = "";

        /// <summary>
        /// Each change also rebuilds the flow document of LastMessage, so its preview is rebuilt
        /// with the new search text.
        /// </summary>
        public string SearchText
        {
            get { return _serachText; }
            set
            {
                _serachText = value;
                RaisePropertyChanged(() => SearchText);
                if (LastMessage != null)
                    LastMessage.ConstructLastMessageFlowDocument();
            }
        }
        private Visibility _isSelectionEnabled = Visibility.Collapsed;
        public Visibility IsSelectionEnabled
        {
            get { return _isSelectionEnabled; }
            set
            {
                _isSelectionEnabled = value;
                RaisePropertyChanged(() => IsSelectionEnabled);
                // Dropping files is turned off while messages can be selected, so a drop does not
                // add attachments during selection.
                if (value == Visibility.Visible)
                    AllowDrop = false;
                else
                    AllowDrop = true;

                // AllowDrop is a plain auto-property, so its change is announced here by hand.
                RaisePropertyChanged(() => AllowDrop);

            }
        }

        private MessageViewModel _lastMessage = null;
        /// <summary>
        /// The message shown as the conversation's latest. Send, load and delete paths replace it,
        /// often through the dispatcher when they run on a worker thread.
        /// </summary>
        public MessageViewModel LastMessage
        {
            get { return _lastMessage; }
            set
            {
                _lastMessage = value;
                RaisePropertyChanged(() => LastMessage);
            }
        }

        /// <summary>
        /// Id of a message the window should open at; zero or less means none. InitPager and
        /// ShowConversationWindow choose PageLoadInfo.LoadPage when it is set, and FetchPage passes
        /// it to the pager.
        /// </summary>
        public int ShowInConversationMessageId;

        private ConversationWindow _conversationWindow = null;
        public ConversationWindow ConversationWindow
        {
            get { return _conversationWindow; }
            set
            {
                _conversationWindow = value;
                RaisePropertyChanged(() => ConversationWindow);
            }
        }

        private ObservableCollection<MessageViewModel> _messages;

        /// <summary>
        /// Created on first read together with its CollectionChanged hook. There is no setter, so
        /// the single instance keeps that subscription; the chunk loaders detach and reattach it on
        /// the field directly.
        /// </summary>
        public ObservableCollection<MessageViewModel> Messages
        {
            get
            {
                if (_messages == null)
                {
                    _messages = new ObservableCollection<MessageViewModel>();
                    _messages.CollectionChanged += new NotifyCollectionChangedEventHandler(_messages_CollectionChanged);
                }
                return _messages;

            }

        }

        private SortedObservableCollection<IMessageDateTime> _messagesView;
        /// <summary>
        /// The bound list mixing MessageGroup headers and MessageViewModels. RefeshMessages clears
        /// and refills the same instance; the setter is the only way to swap it.
        /// </summary>
        public SortedObservableCollection<IMessageDateTime> MessagesView
        {
            get
            {
                if (_messagesView == null)
                {
                    _messagesView = new SortedObservableCollection<IMessageDateTime>();
                }
                return _messagesView;
            }
            set
            {
                _messagesView = value;
                RaisePropertyChanged(() => MessagesView);
            }
        }

        private ObservableCollection<object> _last3MessagesView;

        /// <summary>
        /// Preview list of the three newest messages with their headers, filled by
        /// RefreshLast3Messages. Its getter does not create the collection; the constructor does.
        /// </summary>
        public ObservableCollection<object> Last3MessagesView
        {
            get { return _last3MessagesView; }
            set { _last3MessagesView = value;
            RaisePropertyChanged(() => Last3MessagesView);
            }
        }
     


        private bool _isgalleryOpen = false;
        public bool IsgalleryOpen
        {
            get { return _isgalleryOpen; }
            set
            {
                _isgalleryOpen = value;
                RaisePropertyChanged(() => IsgalleryOpen);
            }
        }

        private bool _isLoaded = false;
        /// <summary>
        /// Setting this to true also marks the three-message preview as loaded, so a full load
        /// makes LoadLast3Messages return at once. Setting it to false leaves the preview flag
        /// alone. While false, additions to Messages are not grouped into MessagesView one by one.
        /// </summary>
        public bool IsMessagesLoaded
        {
            get { return _isLoaded; }
            set
            {
                _isLoaded = value;
                RaisePropertyChanged(()=>IsMessagesLoaded);
                if (_isLoaded)
                    IsLast3MessagesLoaded = true;
            }
        }
        private bool _isLast3Loaded = false;
        public bool IsLast3MessagesLoaded
        {
            get { return _isLast3Loaded; }
            set { _isLast3Loaded = value;
            RaisePropertyChanged(() => IsLast3MessagesLoaded);
            }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool AllowDrop { get; set; }
        private List<AddressViewModel> _recipients;
        public List<AddressViewModel> Recipients
        {
            get
            {
                // The recipient list is loaded lazily and loaded again whenever it is empty. A
                // stored conversation reads its addresses, and a new one (Id 0) saves them first.
                if(_recipients == null || _recipients.Count == 0)
                {
                    List<Address> addresses;
                    // A positive Id marks a conversation that is already stored.
                    if (Conversation.Id > 0)
                    {
                        addresses = QueryManager.GetAddressInConversation(Conversation.Id);
                        IEnumerable<AddressViewModel> acd = addresses.Select(add => SharedDataService.GetAddressViewModelFor(add.Content));
                        _recipients = acd.ToList();
                    }
                    else
                    {
                        addresses = CommandManager.SaveAddressesForNewConversation(Conversation);
                        IEnumerable<AddressViewModel> acd = addresses.Select(add => SharedDataService.GetAddressViewModelFor(add.Content));
                        _recipients = acd.ToList();
                    }
                
                    // If the first lookup finds nobody, the addresses are saved and mapped again.
                    // The already fetched address list is reused for that.
                    if (_recipients == null || _recipients.Count <= 0)
                    {
                        CommandManager.SaveAddressesForConversation(Conversation);
                        IEnumerable<AddressViewModel> acd = addresses.Select(add => SharedDataService.GetAddressViewModelFor(add.Content));
                        _recipients = acd.ToList();
                    }
                    try
                    {
                        // Changes to an address or to its view model rebuild the recipient names,
                        // the window title and the four avatar paths.
                        foreach (AddressViewModel address in _recipients)
                        {
                            address.Address.PropertyChanged += new PropertyChangedEventHandler(add_PropertyChanged);
                            address.PropertyChanged += new PropertyChangedEventHandler(add_PropertyChanged);
                        }

                    }
                    catch (Exception e)
                    {
                        Logger.Log(new LogEntry(e.Message + e.StackTrace));
                    }
                }
                
                // The list can still be empty when storage yields no addresses; the next read then
                // tries the whole load again.
                return _recipients;
            }

        }

        private AddressViewModel _selectedRecipient = null;
        /// <summary>
        /// Recipient picked in the recipients view; read by the compose and add-to-contacts
        /// handlers.
        /// </summary>
        public AddressViewModel SelectedRecipient
        {
            get { return _selectedRecipient; }
            set
            {
                _selectedRecipient = value;
                RaisePropertyChanged(() => SelectedRecipient);
            }
        }
        /// <summary>
        /// Runs for any property change on any recipient's address or address view model. Each name
        /// getter recomputes its text anyway, so the assignments below mainly raise notifications.
        /// </summary>
        public void add_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RecepientNames = GetTooltipText();
            RaisePropertyChanged(() => RecepientNames);
            RecepientNamesShortString = GetDisplayStringForNames(25);
            RaisePropertyChanged(() => RecepientNamesShortString);
            // The window title is built with a budget of 30 here, while the
            // RecepientNamesShortStringForConView getter uses 32, so the title and a binding to
            // that property can show different lengths.
            RecepientNamesShortStringForConView = GetDisplayStringForNames(30);
            RaisePropertyChanged(() => RecepientNamesShortStringForConView);
            if (ConversationWindow != null)
                ConversationWindow.Title = RecepientNamesShortStringForConView;
            // The avatar paths have no backing fields, so notifications are all that is needed to
            // make bindings re-read them.
            RaisePropertyChanged(() => Image1Path);
            RaisePropertyChanged(() => Image2Path);
            RaisePropertyChanged(() => Image3Path);
            RaisePropertyChanged(() => Image4Path);
        }
        private string _mesaageText = string.Empty;
        /// <summary>
        /// Text in the compose box. OnSend copies it into the worker argument and then clears it.
        /// </summary>
        public string MessageText
        {
            get { return _mesaageText; }
            set
            {
                _mesaageText = value;
                RaisePropertyChanged(() => MessageText);
            }
        }

        /// <summary>
        /// Avatar of the first recipient, for one-to-one and group conversations alike. The contact
        /// picture is used only when the address is linked to a contact (ContactID not 0) that has
        /// a picture path; otherwise the default avatar image is returned.
        /// </summary>
        public string Image1Path
        {
            get
            {
                if (Recipients != null && Recipients.Count > 0)
                {
                    if (Recipients[0].Address.ContactID != 0)
                    {
                        if (Recipients[0].ContactViewModel != null)
                        {
                            if (!string.IsNullOrEmpty(Recipients[0].ContactViewModel.Contact.PicturePath))
                            {
                                return Recipients[0].ContactViewModel.Contact.PicturePath;
                            }
                        }
                    }
                }
                return "/WinWELNEFENClient;component/Images/img_contact_no_avatar_small.jpg";
            }

        }
        public string Image2Path
        {
            get
            {
                // Avatar slots 2 to 4 are filled only for group conversations. An empty slot in a
                // group (fewer recipients) shows a blank image, and every other case shows the
                // default avatar.
                if (IsGroupMessage && Recipients.Count > 1)
                {
                    if (Recipients[1].Address.ContactID != 0)
                    {
                        if (Recipients[1].ContactViewModel != null)
                        {
                            if (!string.IsNullOrEmpty(Recipients[1].ContactViewModel.Contact.PicturePath))
                            {
                                return Recipients[1].ContactViewModel.Contact.PicturePath;
                            }
                        }
                    }
                }
                return "/WinWELNEFENClient;component/Images/img_contact_no_avatar_small.jpg";
            }

        }
        /// <summary>
        /// Example: with exactly two recipients, slots 3 and 4 show the blank image; with three
        /// recipients, slot 3 shows the third contact's picture or the default avatar, and slot 4
        /// stays blank.
        /// </summary>
        public string Image3Path
        {
            get
            {
                if (IsGroupMessage)
                {
                    if (Recipients.Count > 2)
                    {
                        if (Recipients[2].Address.ContactID != 0)
                        {
                            if (Recipients[2].ContactViewModel != null)
                            {
                                if (!string.IsNullOrEmpty(Recipients[2].ContactViewModel.Contact.PicturePath))
                                {
                                    return Recipients[2].ContactViewModel.Contact.PicturePath;
                                }
                            }
                        }
                    }
                    else
                    {
                        return "/WinWELNEFENClient;component/Images/blank_contact.png";
                    }
                }
                return "/WinWELNEFENClient;component/Images/img_contact_no_avatar_small.jpg";
            }

        }

        public string Image4Path
        {
            get
            {
                if (IsGroupMessage)
                {
                    if (Recipients.Count > 3)
                    {
                        if (Recipients[3].Address.ContactID != 0)
                        {
                            if (Recipients[3].ContactViewModel != null)
                            {
                                if (!string.IsNullOrEmpty(Recipients[3].ContactViewModel.Contact.PicturePath))
                                {
                                    return Recipients[3].ContactViewModel.Contact.PicturePath;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached for a group with two or three recipients.
                        return "/WinWELNEFENClient;component/Images/blank_contact.png";
                    }
                }
                return "/WinWELNEFENClient;component/Images/img_contact_no_avatar_small.jpg";
            }

        }

        /// <summary>
        /// True for a single recipient and also when the recipient list is empty.
        /// </summary>
        public bool IsOneToOneConversation
        {
            get
            {
                return !IsGroupMessage;
            }

        }

        private AttachmentType _attachmentType = AttachmentType.Text;
        /// <summary>
        /// Raises a notification only when the value actually changes.
        /// </summary>
        public AttachmentType AttachmentType
        {
            get { return _attachmentType; }
            set
            {
                if (_attachmentType != value)
                {
                    _attachmentType = value;
                    RaisePropertyChanged(() => AttachmentType);
                }
            }
        }

        /// <summary>
        /// More than one recipient makes a group. Reading this can trigger the lazy recipient load.
        /// </summary>
        public bool IsGroupMessage
        {
            get
            {
                if (Recipients.Count > 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private string _recepientNamesShortString;
        /// <summary>
        /// The getter recomputes the text with a 25-character budget on every read, so an assigned
        /// value only lasts until the next read.
        /// </summary>
        public string RecepientNamesShortString
        {
            get
            {
                _recepientNamesShortString = GetDisplayStringForNames(25);
                return _recepientNamesShortString;
            }
            set
            {
                _recepientNamesShortString = value;
                RaisePropertyChanged(() => RecepientNamesShortString);
            }
        }

        private string _recepientNamesShortStringForConView;
        /// <summary>
        /// Same pattern as RecepientNamesShortString, with a 32-character budget.
        /// </summary>
        public string RecepientNamesShortStringForConView
        {
            get
            {
                _recepientNamesShortStringForConView = GetDisplayStringForNames(32);
                return _recepientNamesShortStringForConView;
            }
            set
            {
                _recepientNamesShortStringForConView = value;
                RaisePropertyChanged(() => RecepientNamesShortStringForConView);
            }
        }

        private string _recepientNames;
        /// <summary>
        /// Full recipient list for the tooltip, rebuilt from ConversationId on every read.
        /// </summary>
        public string RecepientNames
        {
            get
            {
                _recepientNames = GetTooltipText();
                return _recepientNames;
            }
            set
            {
                _recepientNames = value;
                RaisePropertyChanged(() => RecepientNames);
            }
        }

        private bool _isBusy = false;
        /// <summary>
        /// Raises a notification only on change. Set by the preview load, chunk loads and delete
        /// cleanup, and cleared when they finish or fail.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        private bool _isBusyLoadingPage = false;
        /// <summary>
        /// Set when FetchPage starts a fetch and when ResetPagingInfo restarts an idle pager; the
        /// failure paths of a fetch and a reset of a busy pager clear it.
        /// </summary>
        public bool IsBusyLoadingPage
        {
            get { return _isBusyLoadingPage; }
            set
            {
                if (_isBusyLoadingPage != value)
                {
                    _isBusyLoadingPage = value;
                    RaisePropertyChanged(() => IsBusyLoadingPage);
                }
            }
        }

        private bool _isMultipleMessagesDeleting = false;
        /// <summary>
        /// Read by the Remove case of _messages_CollectionChanged; a notification is raised on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsMultipleMessagesDeleting
        {
            get { return _isMultipleMessagesDeleting; }
            set
            {
                _isMultipleMessagesDeleting = value;
                RaisePropertyChanged(() => IsMultipleMessagesDeleting);
            }
        }
        private Visibility _isJustMeVisible = Visibility.Collapsed;

        public Visibility IsJustMeVisible
        {
            get
            {
                // The "just me" option is visible only for more than one recipient; the stored
                // value is recomputed on every read.
                if (Recipients.Count > 1)
                {
                    _isJustMeVisible = Visibility.Visible;

                }
                else
                {
                    _isJustMeVisible = Visibility.Collapsed;
                }
                return _isJustMeVisible;
            }
            set
            {
                _isJustMeVisible = value;
                RaisePropertyChanged(() => IsJustMeVisible);
            }
        }

        private bool _isJustMe = false;
        /// <summary>
        /// Mass text mode: a text-only send then goes to each recipient separately.
        /// ShowConversationWindow turns it off each time the window is shown, and each change
        /// refreshes DefaultText.
        /// </summary>
        public bool IsJustMe
        {
            get { return _isJustMe; }
            set
            {
                _isJustMe = value;
                RaisePropertyChanged(() => IsJustMe);
                RaisePropertyChanged(() => DefaultText);
            }

        }


        private ObservableCollection<AttachmentViewModel> _selectedAttachments = null;
        /// <summary>
        /// Attachments waiting in the compose area. AddAttachment fills it up to seven, OnSend
        /// moves its items into the send data, and a Removed command from an attachment takes that
        /// attachment out.
        /// </summary>
        public ObservableCollection<AttachmentViewModel> SelectedAttachments
        {
            get
            {
                if (_selectedAttachments == null)
                {
                    _selectedAttachments = new ObservableCollection<AttachmentViewModel>();
                }
                return _selectedAttachments;
            }
            set
            {
                _selectedAttachments = value;
                RaisePropertyChanged(() => SelectedAttachments);
            }
        }

        private List<int> _selecteMessages = null;
        /// <summary>
        /// Database ids of the selected messages, which may include messages on pages that are not
        /// loaded. It is a plain list, so callers check Contains before adding to avoid duplicates.
        /// </summary>
        public List<int> SelectedMessages
        {
            get
            {
                if (_selecteMessages == null)
                {
                    _selecteMessages = new List<int>();
                }
                return _selecteMessages;
            }
            set
            {
                _selecteMessages = value;
                RaisePropertyChanged(() => SelectedMessages);
            }
        }

        /// <summary>
        /// Computed from SelectedAttachments with no backing field, so code that changes that
        /// collection raises this notification by name.
        /// </summary>
        public Visibility IsAttachmentPresent
        {
            get
            {
                if (SelectedAttachments.Count > 0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        private ObservableCollection<AttachmentViewModel> _allAttachments = null;
        /// <summary>
        /// Attachments known for the loaded messages and for messages being sent. It is filled by
        /// AddAttachments, the attachment lookups and PreviewComposeMessage, and cleared when a
        /// page fetch replaces the loaded messages. The setter raises no notification.
        /// </summary>
        public ObservableCollection<AttachmentViewModel> AllAttachments
        {
            get
            {
                if (_allAttachments == null)
                {
                    _allAttachments = new ObservableCollection<AttachmentViewModel>();
                }
                return _allAttachments;
            }
            set
            {
                _allAttachments = value;
            }
        }

        private bool _typeingIndicator;

        public bool TypeingIndicator
        {
            get { return _typeingIndicator; }
            set
            {
                if (_typeingIndicator != value)
                {
                    _typeingIndicator = value;
                    RaisePropertyChanged(() => TypeingIndicator);
                }
            }
        }

        private string _typeingIndicatorMDN;

        public string TypeingIndicatorMDN
        {
            get { return _typeingIndicatorMDN; }
            set
            {
                if (_typeingIndicatorMDN != value)
                {
                    _typeingIndicatorMDN = value;
                    RaisePropertyChanged(() => TypeingIndicatorMDN);
                }
            }
        }

        private List<string> _typeingIndicatorMDNs = null;
        /// <summary>
        /// Cleared whenever ShowConversationWindow attaches a new window view model.
        /// </summary>
        public List<string> TypeingIndicatorMDNs
        {
            get
            {
                if (_typeingIndicatorMDNs == null)
                {
                    _typeingIndicatorMDNs = new List<string>();
                }
                return _typeingIndicatorMDNs;
            }
            set
            {
                _typeingIndicatorMDNs = value;
                RaisePropertyChanged(() => TypeingIndicatorMDNs);
            }
        }

        private bool _isTypingOn = false;
        /// <summary>
        /// Gate for SendTypingON; typing-on notices go out only while this is true.
        /// </summary>
        public bool IsTypingOn
        {
            get { return _isTypingOn; }
            set
            {
                if (_isTypingOn != value)
                {
                    _isTypingOn = value;
                    RaisePropertyChanged(() => IsTypingOn);
                }
            }
        }

        /// <summary>
        /// Single-shot timer that clears the window's Topmost one second after
        /// ShowConversationWindow; it is created on first use and reused afterwards.
        /// </summary>
        private DispatcherTimer timer;


        /// <summary>
        /// Opens or reuses the conversation window. A closed window is replaced; an open window
        /// without a data context gets a new ConversationWindowViewModel; an open window with one
        /// keeps it and may scroll to ShowInConversationMessageId. Each path then marks the
        /// conversation read, hides the edit panel and raises the window.
        /// </summary>
        public void ShowConversationWindow()
        {
            try
            {
                ConversationWindowViewModel conVM = null;
                // Mass text mode is switched off each time the window is shown, so it does not
                // carry over to the next opening.
                IsJustMe = false;
                // A closed window is replaced by a new one. A window that is already open is
                // reused and brought to the front.
                if (IsWindowClosed)
                {
                    ConversationWindow = new ConversationWindow();
                    // Detaching before attaching makes sure only one ContentRendered handler is
                    // attached.
                    ConversationWindow.ContentRendered -= new EventHandler(ConversationWindow_ContentRendered);
                    ConversationWindow.ContentRendered += new EventHandler(ConversationWindow_ContentRendered);
                    try
                    {
                        // The main window is asked to go behind before the conversation window is
                        // shown.
                        SharedDataService.GetWELNEFENMainViewModel().Command = WELNEFENViewModelCommands.SendToBack;
                        ConversationWindow.Show();

                        // The window is made Topmost so it appears in front of the main window.
                        // ContentRendered and the one-second timer clear Topmost again, so it does
                        // not stay above other applications.
                        ConversationWindow.Topmost = true;
                        ConversationWindow.Focus();
                        ConversationWindow.BringIntoView();
                        ConversationWindow.Activate();
                    }
                    catch (Exception ex)
                    {
                        // Fallback: if showing the first window throws, a second new window is
                        // created and shown once; an exception here goes to the outer catch, which
                        // builds yet another window.
                        ConversationWindow = null;
                        SharedDataService.GetWELNEFENMainViewModel().Command = WELNEFENViewModelCommands.SendToBack;
                        ConversationWindow = new ConversationWindow();
                        ConversationWindow.ContentRendered -= new EventHandler(ConversationWindow_ContentRendered);
                        ConversationWindow.ContentRendered += new EventHandler(ConversationWindow_ContentRendered);
                        ConversationWindow.Show();
                        ConversationWindow.Topmost = true;
                        ConversationWindow.Focus();
                        ConversationWindow.BringIntoView();
                        ConversationWindow.Activate();
                        Logger.Log(new LogEntry(ex.Message + " Stack Trace:" + ex.StackTrace));
                    }
                   
                    // Typing indicators from an earlier window are dropped before the new window
                    // view model is attached.
                    TypeingIndicatorMDNs.Clear();

                    // The window view model keeps a reference back to this view model.
                    conVM = new ConversationWindowViewModel() { ConversationViewModel = this};

                    ConversationWindow.DataContext = conVM;
                }
                else
                {
                    if (ConversationWindow.DataContext == null)
                    {
                        TypeingIndicatorMDNs.Clear();

                        conVM = new ConversationWindowViewModel() { ConversationViewModel = this };

                        ConversationWindow.DataContext = conVM;
                        // With a target message id set, the window loads the page containing that
                        // message; a window that is already shown also scrolls to it.
                        if (ShowInConversationMessageId > 0)
                        {
                            PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadPage;
                        }
                    }
                    else
                    {
                        conVM = (ConversationWindowViewModel)ConversationWindow.DataContext;
                        if (ShowInConversationMessageId > 0)
                        {
                            PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadPage;
                            // ScrollToMessage scrolls at once when the message is loaded and
                            // otherwise fetches the page that contains it.
                            ScrollToMessage(ShowInConversationMessageId);
                        }

                    }

                }
                // Showing the window counts as reading the conversation: the unread count is reset
                // and the server is told on a worker.
                MarkConversationRead();
                IsEditMode = Visibility.Collapsed;
                if (conVM != null)
                {
                    // Only set when a window view model was created or found above; the outer
                    // catch builds its own view model without sending this command.
                    conVM.Command = ConversationWindowCommands.ShowConversation;
                }
                SharedDataService.GetWELNEFENMainViewModel().Command = WELNEFENViewModelCommands.SendToBack;
                ConversationWindow.Show();
                ConversationWindow.Topmost = true;
                // Restores a minimized window before it is activated.
                ConversationWindow.WindowState = WindowState.Normal;
                ConversationWindow.BringIntoView();
                ConversationWindow.Activate();
                // Set on the reuse path too, not only after creating a window.
                IsWindowClosed = false;
               
                ConversationWindow.Focus();


            }
            catch (Exception ex)
            {
                // Last resort: a fresh window with a fresh view model replaces whatever was there,
                // and the error is logged. This path does not call MarkConversationRead or send
                // ShowConversation itself.
                ConversationWindow = null;
                ConversationWindow = new ConversationWindow();

                ConversationWindowViewModel conVM = new ConversationWindowViewModel() { ConversationViewModel = this };

                ConversationWindow.DataContext = conVM;
                ConversationWindow.ContentRendered -= new EventHandler(ConversationWindow_ContentRendered);
                ConversationWindow.ContentRendered += new EventHandler(ConversationWindow_ContentRendered);
                ConversationWindow.Show();
                Logger.Log(new LogEntry(ex.Message + " Stack Trace:" + ex.StackTrace));
                SharedDataService.GetWELNEFENMainViewModel().Command = WELNEFENViewModelCommands.SendToBack;
                ConversationWindow.Topmost = true;
                ConversationWindow.BringIntoView();
                ConversationWindow.Activate();
                ConversationWindow.Focus();
            }
            try
            {
                // Runs after every path above, including the outer catch.
                foreach (Window w in App.Current.Windows)
                {
                    // The main window's Topmost is cleared, so it cannot cover the conversation
                    // window.
                    if (w.GetType() == typeof(WELNEFENMainView))
                    {
                        w.Topmost = false;
                    }
                }
                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    // TimeSpan(0, 0, 0, 1) is days, hours, minutes and seconds, so the interval is
                    // one second.
                    timer.Interval = new TimeSpan(0, 0, 0, 1);
                    timer.Tick += new EventHandler(this.timer_Tick);
                }
                // The timer is started on every call, reusing the same instance and Tick handler.
                timer.Start();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + " Stack Trace:" + ex.StackTrace));
            }
        }
        /// <summary>
        /// Exceptions are swallowed here, for example when ConversationWindow has been set to null.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            // The timer fires only once; it stops itself before clearing Topmost.
            timer.Stop();
            try
            {
                ConversationWindow.Topmost = false;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Handler for the window's ContentRendered event, attached in ShowConversationWindow; it
        /// drops Topmost once the content has been drawn.
        /// </summary>
        public void ConversationWindow_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                if (ConversationWindow != null)
                {
                    ConversationWindow.Topmost = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Equality test against a Conversation record. GetHashCode here returns the wrapped
        /// Conversation's hash, so the result is true exactly when con hashes like this view
        /// model's own Conversation.
        /// </summary>
        public bool Compare(WinWELNEFENDataLibrary.Models.Conversation con)
        {
            if (GetHashCode() == con.GetHashCode())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the bubble brush of the group member whose address Id equals SenderId. The loop
        /// does not stop at the first match, so if two keys shared an Id, the later one in
        /// enumeration order would win.
        /// </summary>
        public SolidColorBrush GetBrush(int SenderId)
        {
            SolidColorBrush bubbleColor = new SolidColorBrush();
            try
            {
                // The brush belongs to the recipient whose address Id equals the sender Id. An
                // unknown sender gets a new, empty SolidColorBrush.
                foreach (AddressViewModel address in GroupColourCodes.Keys)
                {
                    if (address.Address.Id == SenderId)
                    {
                        bubbleColor = GroupColourCodes[address];
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
            return bubbleColor;
        }

        /// <summary>
        /// Clears the unread state locally at once and tells the server on a worker. The worker
        /// also saves the conversation, so storage is written again there.
        /// </summary>
        public void MarkConversationRead()
        {
            try
            {
                bool IsSave = false;
                // The conversation is written to storage at once only when it had unread messages.
                // Marking read on the server always runs on a worker.
                if (Conversation.UnReadMessageCount > 0)
                {
                    IsSave = true;
                }
                // The count is zeroed before the worker starts, so the worker's save sees zero as
                // well.
                Conversation.UnReadMessageCount = 0;
                BackgroundWorker saveCon = new BackgroundWorker();
                saveCon.DoWork += new DoWorkEventHandler(MarkMessageRead_worker_DoWork);
                saveCon.RunWorkerAsync(Conversation);
                if (IsSave)
                    Conversation.Update();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }


        }
        private void MarkMessageRead_worker_DoWork(object sender, DoWorkEventArgs e)
        {

            try
            {
                Conversation cv = (Conversation)e.Argument;
                // The server is told that everything up to HighestMessageID is read. If that fails
                // (non-zero result), a MarkRead event is stored for a later retry.
                int delRes = IMAPAdapter.MarkMessageRead(cv.ConversationId, cv.HighestMessageID);
                // The unread count is zeroed again here before the record is saved on the worker
                // thread.
                cv.UnReadMessageCount = 0;
                cv.Update();
                if (UnreadMessages != null)
                {
                    for (int i = 0; i < UnreadMessages.Count; i++)
                    {
                        UnreadMessages[i].Update();
                    }
                }
                if (delRes != 0)
                {
                    Event ev = new Event()
                    {
                        MessageId = cv.HighestMessageID,
                        Action = EventAction.MarkRead,
                        ConversationId = cv.ConversationId,
                    };
                    ev.Insert();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Registers one attachment in AllAttachments; a null view model is ignored, and no
        /// duplicate check is done at this level.
        /// </summary>
        public void AddAttachment(AttachmentViewModel vm)
        {
            try
            {
                if (vm == null)
                    return;
                AllAttachments.Add(vm);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// A null list is ignored. Example: loading attachments with Ids 5 and 6 when 5 is already
        /// present adds a view model only for 6.
        /// </summary>
        public void AddAttachments(List<Attachment> attchments)
        {
            try
            {
                if (attchments == null)
                    return;
                foreach (Attachment att in attchments)
                {

                    // Attachments already in AllAttachments (same Id) are skipped, so repeated
                    // loads do not add duplicates.
                    IEnumerable<AttachmentViewModel> atts = AllAttachments.Where(attch => attch.Attachment.Id == att.Id);
                    if (atts.ToList().Count <= 0)
                    {
                        AttachmentViewModel attvm = new AttachmentViewModel(att);
                        AddAttachment(attvm);

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

       

        /// <summary>
        /// Loads every stored message of the conversation at once on a worker, not a single page;
        /// the completion handler replaces Messages and rebuilds MessagesView.
        /// </summary>
        public void LoadMessages()
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync(this);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        public void LoadLast3Messages()
        {
            try
            {
                // The three-message preview is loaded only before any full or preview load has
                // been done.
                if (IsMessagesLoaded || IsLast3MessagesLoaded)
                    return;
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(LoadLast3Messages_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadLast3Messages_RunWorkerCompleted);
                worker.RunWorkerAsync(this);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }

        }

        /// <summary>
        /// Returns true once the send is queued on a worker, not when it is delivered; the compose
        /// box and attachment list are emptied before the worker runs. Validation failures show a
        /// message and return false.
        /// </summary>
        public bool OnSend(bool IsEmojiPresent)
        {
            try
            {
                // Sending needs text or at least one attachment. Whitespace-only text with no
                // attachment is rejected.
                if (string.IsNullOrWhiteSpace(MessageText) && SelectedAttachments.Count <= 0)
                {
                    MessageBox.Show("Please enter a message to send.", "Message+");
                    return false;
                }
                SendMessageData dat = new SendMessageData();
                if (SelectedAttachments.Count > 0)
                {
                    // At most seven attachments go in one message. The same limit is enforced when
                    // attaching, in IsMaxAttachmentsReached.
                    if (SelectedAttachments.Count > 7)
                    {
                        // Example: eight attachments show this message with the count 8, and
                        // nothing is sent; exactly seven pass.
                        System.Windows.MessageBox.Show("Maximum of seven attachments can be sent. There are " + SelectedAttachments.Count + " attachments in this MMS. Please try removing some attachments.", "Message+");
                        return false;
                    }
                    // The attachments are copied into the send data and the compose box is cleared
                    // right away, so the user can start the next message while the worker sends
                    // this one.
                    dat.Attachments.AddRange(SelectedAttachments);
                    SelectedAttachments.Clear();
                    RaisePropertyChanged(() => IsAttachmentPresent);
                }
                // The recipients are copied now; SendMessageToReceipients later appends only those
                // not already in the list.
                dat.Recipients.AddRange(Recipients);
                // The text is captured into the worker argument before MessageText is cleared,
                // because the worker runs later and reads only the argument.
                object[] obj = new object[3];
                obj[0] = IsEmojiPresent;
                obj[1] = MessageText;
                obj[2] = dat;
                MessageText = string.Empty;
                BackgroundWorker work = new BackgroundWorker();
                work.DoWork += new DoWorkEventHandler(work_DoWork);
                work.RunWorkerAsync(obj);
                return true;
            }
            catch (Exception e)
            {
                // Setup errors go through ExceptionHandler with high priority, unlike most
                // handlers here that only log.
                ExceptionHandler.HandleException(e, "Message Sending Failed", ExceptionPriority.High);
                return false;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It unpacks the three-slot argument built by OnSend (emoji
        /// flag, text, send data), adds the signature, encodes the text and passes the data on;
        /// without send data nothing is sent.
        /// </summary>
        void work_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                SendMessageData dat = null;
                bool IsEmojiPresent = false;
                string MessageText1 = string.Empty;
                if (e.Argument != null)
                {
                    object[] obj = (object[])e.Argument;
                    if (obj != null)
                    {
                        if (obj[0] != null)
                        {
                            IsEmojiPresent = (bool)obj[0];
                        }
                        if (obj[1] != null)
                        {
                            MessageText1 = (string)obj[1];
                        }
                        if (obj[2] != null)
                        {
                            dat = (SendMessageData)obj[2];
                        }
                    }
                }
                if (dat != null)
                {
                    bool IsUnicode = false;

                    // Unicode detection looks at the typed text only, because the signature is
                    // appended after this call.
                    IsUnicode = TextEncodeAndDecoder.IsUnicodeCharactersPresent(MessageText1);
                    // The signature is appended to the text before encoding, so it is encoded
                    // together with the message body.
                    if (SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.IsSignatureOn &&
                        !string.IsNullOrEmpty(SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.SignatureText) &&
                        !string.IsNullOrWhiteSpace(SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.SignatureText))
                    {
                        MessageText1 = MessageText1 + Environment.NewLine + SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.SignatureText.Trim();
                    }
                    // Emoji text and other Unicode text are sent Base64-encoded, with
                    // ContentEncoding marking it for the receiver. Plain text goes out as is. The
                    // emoji case is tested first, and each case uses its own encoder.
                    if (IsEmojiPresent)
                    {
                        dat.MessageText = TextEncodeAndDecoder.EncodeMessageToBase64(MessageText1);
                        dat.ContentEncoding = MessageContentEncoding.Base64;
                    }
                    else if (IsUnicode)
                    {
                        dat.MessageText = TextEncodeAndDecoder.EncodeMessageToBase64_1(MessageText1);
                        dat.ContentEncoding = MessageContentEncoding.Base64;
                    }
                    else
                    {
                        dat.MessageText = MessageText1;
                        dat.ContentEncoding = MessageContentEncoding.Text;
                    }
                     // The send-sound setting is read now and copied into the send data, so
                     // PreviewComposeMessage plays the sound once for each preview it builds.
                     dat.IsSendMsgSoundOn = SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.NotificationSettingsVM.IsSendMsgSoundOn;
                    // When the copied recipient list is empty, the conversation's addresses are
                    // saved first; SendMessageToReceipients then appends Recipients to the list.
                    if (dat.Recipients.Count <= 0)
                    {
                        CommandManager.SaveAddressesForConversation(Conversation);
                    }
                    // Continues on this worker thread; preview creation and the hand-off to
                    // SendPrecessor run here.
                    SendMessageToReceipients(dat);

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }


        /// <summary>
        /// Builds the outgoing preview messages and then hands everything to the send processor.
        /// When called from work_DoWork it runs off the UI thread.
        /// </summary>
        public void SendMessageToReceipients(SendMessageData dat)
        {
            // Recipients not yet in dat.Recipients are appended here, so addresses OnSend already
            // added are not listed twice. The lists below work from dat.Recipients.
            dat.Recipients.AddRange(Recipients.Where(r => !dat.Recipients.Contains(r)).ToList());
            try
            {
                // addtocheck holds the Address models used to derive conversation ids; on the
                // mass-text path it holds one recipient at a time.
                List<Address> addtocheck = new List<Address>();
                string conserationID = string.Empty;
                foreach (AddressViewModel ad in dat.Recipients)
                {
                    addtocheck.Add(ad.Address);
                }
                // A mass text (IsJustMe) without attachments is sent as a separate one-to-one
                // message to each recipient. Each recipient gets its own generated conversation id
                // and its own preview message. With attachments it goes as one group message.
                if (IsJustMe && dat.Attachments.Count <= 0)
                {
                    foreach (AddressViewModel ad in Recipients)
                    {
                        addtocheck.Clear();
                        addtocheck.Add(ad.Address);
                        // A one-element list gives the one-to-one conversation id for that
                        // recipient.
                        conserationID = SharedDataService.GenerateConversationID(addtocheck);
                        PreviewComposeMessage(conserationID, dat);
                        addtocheck.Clear();
                    }
                }
                else
                {
                    // In a group conversation the user's own address is taken out of the send
                    // list, so the user is not sent a copy. Remove deletes only the first match.
                    if (Recipients.Count > 1)
                    {
                            AddressViewModel avm = SharedDataService.GetSelfAddressViewModel();
                            if (dat.Recipients.Contains(avm))
                            {
                                dat.Recipients.Remove(avm);
                            }
                    }
                    // Group and one-to-one sends use this conversation's own id, so the preview
                    // lands in the view model SharedDataService returns for it.
                    PreviewComposeMessage(Conversation.ConversationId, dat);
                    
                }
                // Sending starts only after the preview messages have been created, so the send
                // helper receives dat.ComposedMessages and ComposedConversations already filled.
                sendMessageworker_DoWork(dat);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Despite its name this is not a worker handler: it runs synchronously on the caller's
        /// thread, turns blank address and conversation ids of unsaved items into empty strings,
        /// and passes the data to SendPrecessor.
        /// </summary>
        private void sendMessageworker_DoWork(SendMessageData dat)
        {
            if (dat == null)
                return;
            try
            {

                foreach (AddressViewModel ad in dat.Recipients)
                {
                    // Blank addresses that are not stored yet get an empty string instead of null
                    // or whitespace before the data reaches the send processor. Conversations that
                    // are not stored yet get the same treatment below.
                    if (ad.Address.Id == 0 && string.IsNullOrWhiteSpace(ad.Address.Content))
                    {
                        ad.Address.Content = "";
                    }
                }
                foreach (ConversationViewModel conVM in dat.ComposedConversations)
                {
                    if (conVM.Conversation.Id == 0 && string.IsNullOrWhiteSpace(conVM.Conversation.ConversationId))
                    {
                        conVM.Conversation.ConversationId = "";
                    }

                }

                // The helper wraps the whole send data, including the preview messages and
                // conversations built by PreviewComposeMessage.
                SendPrecessor.Send(new SenMessageHelper()
                {
                    MessageData = dat
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private List<ConversationViewModel> _composedConversations = null;
        public List<ConversationViewModel> ComposedConversations
        {
            get
            {
                if (_composedConversations == null)
                {
                    _composedConversations = new List<ConversationViewModel>();
                }
                return _composedConversations;
            }
            set
            {
                _composedConversations = value;
            }
        }
       private List<MessageViewModel> _composedMessages = null;
        public List<MessageViewModel> ComposedMessages
        {
            get
            {
                if (_composedMessages == null)
                {
                    _composedMessages = new List<MessageViewModel>();
                }
                return _composedMessages;
            }
            set
            {
                _composedMessages = value;
            }
        }
        private ConversationViewModel _composedConversation = null;

        /// <summary>
        /// The conversation that received the most recent preview message, set on the sending view
        /// model by PreviewComposeMessage.
        /// </summary>
        public ConversationViewModel ComposedConversation
        {
            get { return _composedConversation; }
            set
            {
                _composedConversation = value;
                RaisePropertyChanged(() => ComposedConversation);
            }
        }
        
        /// <summary>
        /// Creates the local outgoing message view models for one target conversation and registers
        /// them in dat, so the send processor can update them. With attachments each attachment
        /// gets its own message; without, one text message is made.
        /// </summary>
        private void PreviewComposeMessage(string conversationID, SendMessageData dat)
        {
            try
            {
                // The preview message goes into the target conversation's view model. A new
                // conversation is built when none exists yet, as happens for a mass-text recipient
                // without an earlier thread.
                ConversationViewModel conVm = SharedDataService.GetConversation(conversationID);
                if (conVm == null)
                {
                    // The new record has only the conversation id string and the current time; its
                    // database Id is not set here.
                    Conversation cv = new Conversation();
                    cv.ConversationId = conversationID;
                    cv.Date = DateTime.Now;

                    // The constructor reads Recipients, and for a conversation with Id 0 that
                    // saves its addresses; the loop below then appends the send list.
                    conVm = new ConversationViewModel(cv);

                    foreach (AddressViewModel ad in dat.Recipients)
                    {
                        conVm.Recipients.Add(ad);
                    }
                }
                // Only one sent message may carry the last-message flag, so it is cleared on
                // earlier sent messages before the new one takes it.
                if (conVm.Messages.Count > 0)
                {
                    for (int i = conVm.Messages.Count - 1; i >= 0; i--)
                    {
                        MessageViewModel mvm = conVm.Messages[i];
                        if (mvm.IsLastMessage && mvm.Message.IsSentMessage)
                        {
                            mvm.IsLastMessage = false;
                        }
                    }
                }

                Message newMessage = null;
                MessageViewModel newVM = null;
                if (dat.Attachments.Count > 0)
                {

                    // Each attachment becomes its own outgoing message. The text goes only on the
                    // last of them (set below), so a message with three attachments shows three
                    // bubbles and the text under the third.
                    foreach (AttachmentViewModel att in dat.Attachments)
                    {
                        // The message starts as Incomplete in the device outbox. Page loads skip
                        // Incomplete records, so AddMessage keeps it in SentMessages while its Id
                        // and UID are 0, and each page load adds it again from there.
                        newMessage = new Message()
                        {
                            Date = DateTime.Now,
                            IsLocked = false,
                            MMSType = AttachmentType.Text,
                            Priority = 0,
                            SenderMDN = UserSettings.MDN,
                            Status = MessageStatus.Incomplete,
                            StorageLocation = MessageStorageLocation.DeviceOutbox,
                            ConversationId = conversationID,
                            Body = null,
                            ContentEncoding = dat.ContentEncoding,
                        };
                        newVM = new MessageViewModel(newMessage);
                        if (conVm.Recipients.Count > 1)
                        {
                            newVM.Message.Type = MessageType.GroupMessage;
                        }
                        else
                        {
                            newVM.Message.Type = MessageType.UnKnown;
                        }
                        newVM.ConversationViewModel = conVm;
                        if (newVM.Attachment != null)
                        {
                            newVM.Attachment = null;
                        }
                        newVM.Attachment = att;
                        // The attachment is also recorded in the target conversation's
                        // AllAttachments, so it is known there before any reload.
                        newVM.ConversationViewModel.AllAttachments.Add(att);

                        // The attachment takes the conversation's database Id, which is 0 for a
                        // conversation that is not stored yet.
                        att.ConversationId = conVm.Conversation.Id;
                        // Every attachment message is marked GroupMessage here, overwriting the
                        // type chosen above, whatever the number of recipients.
                        newVM.Message.Type = MessageType.GroupMessage;
                        dat.ComposedMessages.Add(newVM);
                        // The target conversation listens to the new message, so its Delete,
                        // Forward, Reply and date changes reach that conversation.
                        newVM.PropertyChanged += new PropertyChangedEventHandler(conVm.newVM_PropertyChanged);
                        // With Id and UID 0, AddMessage puts the message into SentMessages and,
                        // when a pager exists, shows it or requests the last page.
                        conVm.AddMessage(newVM);
                        newVM.RaisePropertyChanged("IsAttachmentPresent");

                        ComposedConversation = conVm;

                        // Contains uses this class's Equals, so the same conversation is listed
                        // once however many attachments it has.
                        if (!dat.ComposedConversations.Contains(conVm))
                        {
                            dat.ComposedConversations.Add(conVm);
                        }
                    }
                    if (dat.ComposedMessages.Count > 0)
                    {
                        // The text, already encoded by the send worker, goes on the last
                        // attachment message only.
                        dat.ComposedMessages[dat.ComposedMessages.Count - 1].Message.Body = dat.MessageText;
                        if (!string.IsNullOrWhiteSpace(dat.MessageText))
                        {
                            dat.ComposedMessages[dat.ComposedMessages.Count - 1].IsBodyVisible = Visibility.Visible;
                        }
                        else
                        {
                            dat.ComposedMessages[dat.ComposedMessages.Count - 1].IsBodyVisible = Visibility.Collapsed;
                        }
                        dat.ComposedMessages[dat.ComposedMessages.Count - 1].IsLastMessage = true;
                        // LastMessage is set through the dispatcher because this method runs on
                        // the send worker thread, and LastMessage is bound to the UI.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                        {
                            try
                            {
                                // The index is evaluated when the dispatcher runs the action, so
                                // it reads the last entry of dat.ComposedMessages at that moment.
                                conVm.LastMessage = dat.ComposedMessages[dat.ComposedMessages.Count - 1];

                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                            }
                        }));
                    }


                }
                else
                {
                    newMessage = new Message()
                    {
                        Body = dat.MessageText,
                        Date = DateTime.Now,
                        IsLocked = false,
                        MMSType = AttachmentType.Text,
                        Priority = 0,
                        SenderMDN = UserSettings.MDN,
                        Status = MessageStatus.Incomplete,
                        StorageLocation = MessageStorageLocation.DeviceOutbox,
                        ConversationId = conversationID,
                        ContentEncoding = dat.ContentEncoding,
                    };
                    newVM = new MessageViewModel(newMessage);
                    if (conVm.Recipients.Count > 1)
                    {
                        newVM.Message.Type = MessageType.GroupMessage;
                    }
                    else
                    {
                        newVM.Message.Type = MessageType.UnKnown;
                    }



                    newVM.ConversationViewModel = conVm;
                    // The text message is flagged as last before it is added.
                    newVM.IsLastMessage = true;
                    dat.ComposedMessages.Add(newVM);
                    newVM.PropertyChanged += new PropertyChangedEventHandler(conVm.newVM_PropertyChanged);
                    conVm.AddMessage(newVM);
                    ComposedConversation = conVm;

                    if (!dat.ComposedConversations.Contains(conVm))
                    {
                        dat.ComposedConversations.Add(conVm);
                    }

                    if (!string.IsNullOrWhiteSpace(newVM.Message.Body))
                    {
                        newVM.IsBodyVisible = Visibility.Visible;
                    }
                    else
                    {
                        newVM.IsBodyVisible = Visibility.Collapsed;
                    }
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                        {
                            try
                            {
                                conVm.LastMessage = newVM;

                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                            }
                        }));
                }
                // The sound plays once per call, so a mass text to three recipients plays it three
                // times.
                if (dat.IsSendMsgSoundOn)
                {
                    CommonUtility.PlaySound();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        public void ReloadMessages()
        {
            try
            {
                bool IsPresent = false;
                List<Message> newmesageadding = null;
                List<MessageViewModel> statusupdatemsgs = null;
                // Two-way sync with the database: loaded messages missing from the records are
                // removed, matching ones get their stored fields copied in, and records not loaded
                // yet are added.
                List<Message> RecordsFromDB = QueryManager.GetMessagesByconversationId(_conversation.Id);
                if (Messages.Count > 0)
                {
                    for (int i = Messages.Count - 1; i >= 0; i--)
                    {
                        MessageViewModel msgVM = Messages[i];
                        IsPresent = false;
                        foreach (Message record in RecordsFromDB)
                        {
                            // MessageViewModel.Compare decides whether a loaded message and a
                            // record are the same message.
                            if (msgVM.Compare(record))
                            {
                                IsPresent = true;
                                break;
                            }
                        }
                        if (!IsPresent)
                        {
                            if (statusupdatemsgs == null)
                            {
                                statusupdatemsgs = new List<MessageViewModel>();
                            }
                            statusupdatemsgs.Add(msgVM);
                        }
                    }
                }
                if (statusupdatemsgs != null)
                {
                    foreach (MessageViewModel msgss in statusupdatemsgs)
                    {
                        // RemoveMessageViewModel goes through RemoveMessage, which reloads the
                        // conversation and can switch Command to RemoveConversation when at most
                        // one stored message is left.
                        RemoveMessageViewModel(msgss);
                    }
                }
                foreach (Message record in RecordsFromDB)
                {
                    IsPresent = false;
                    if (Messages.Count > 0)
                    {
                        for (int i = Messages.Count - 1; i >= 0; i--)
                        {
                            MessageViewModel msgVM = Messages[i];
                            if (msgVM.Compare(record))
                            {
                                IsPresent = true;
                                // The existing view model is updated in place instead of being
                                // replaced, and only the listed fields are copied from the record.
                                msgVM.Message.Body = record.Body;
                                msgVM.Message.IsLocked = record.IsLocked;
                                msgVM.Message.IsRead = record.IsRead;
                                msgVM.Message.IsReadReportRequested = record.IsReadReportRequested;
                                msgVM.Message.Status = record.Status;
                                msgVM.Message.StorageLocation = record.StorageLocation;
                                msgVM.Message.UID = record.UID;
                                msgVM.Message.WELNEFENMessageId = record.WELNEFENMessageId;
                                // The last-message flag matches HighestMessageID against UID or
                                // local Id, because HighestMessageID holds a local Id while the
                                // newest message has no UID.
                                if (record.UID == Conversation.HighestMessageID)
                                {
                                    msgVM.IsLastMessage = true;
                                }
                                else if (Conversation.HighestMessageID == record.Id)
                                {
                                    msgVM.IsLastMessage = true;
                                   
                                }
                                else
                                {
                                    msgVM.IsLastMessage = false;
                                }
                            }
                           

                        }
                    }
                    if (!IsPresent)
                    {
                        if (newmesageadding == null)
                        {
                            newmesageadding = new List<Message>();
                        }
                        newmesageadding.Add(record);
                    }
                }
                if (newmesageadding != null && newmesageadding.Count > 0)
                {
                    foreach (Message mes in newmesageadding)
                    {
                        // Incomplete records, such as unsent local drafts, are not added on
                        // reload.
                        if (mes.Status != MessageStatus.Incomplete)
                        {
                            MessageViewModel msgVM = new MessageViewModel(mes);
                            msgVM.PropertyChanged += new PropertyChangedEventHandler(newVM_PropertyChanged);
                            // New records get the last-message flag only on a UID match; the
                            // local-Id match used for loaded messages above is not applied here.
                            if (mes.UID == Conversation.HighestMessageID)
                            {
                                msgVM.IsLastMessage = true;
                            }
                            msgVM.ConversationViewModel = this;
                            // AddMessage decides whether the message enters the loaded page;
                            // records with a UID go through the pager and date-window checks
                            // there.
                            AddMessage(msgVM);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        #region Last3MessagesViews
        public void ReloadLast3Messages()
        {
          
            try
            {
                bool IsPresent = false;
                List<Message> newmesageadding = null;
                List<MessageViewModel> statusupdatemsgs = null;
                // Same sync as ReloadMessages, limited to the three newest records. Loaded
                // messages outside those three are removed. Incomplete records are not filtered
                // out here.
                List<Message> RecordsFromDB = QueryManager.GetLast3MessagesByConversationId(_conversation.Id);
                if (Messages.Count > 0)
                {
                    for (int i = Messages.Count - 1; i >= 0; i--)
                    {
                        MessageViewModel msgVM = Messages[i];
                        IsPresent = false;
                        foreach (Message record in RecordsFromDB)
                        {
                            if (msgVM.Compare(record))
                            {
                                IsPresent = true;
                                break;
                            }
                        }
                        if (!IsPresent)
                        {
                            if (statusupdatemsgs == null)
                            {
                                statusupdatemsgs = new List<MessageViewModel>();
                            }
                            statusupdatemsgs.Add(msgVM);
                        }
                    }
                }
                if (statusupdatemsgs != null)
                {
                    foreach (MessageViewModel msgss in statusupdatemsgs)
                    {
                        RemoveMessageViewModel(msgss);
                    }
                }
                foreach (Message record in RecordsFromDB)
                {
                    IsPresent = false;
                    if (Messages.Count > 0)
                    {
                        for (int i = Messages.Count - 1; i >= 0; i--)
                        {
                            MessageViewModel msgVM = Messages[i];
                            if (msgVM.Compare(record))
                            {
                                IsPresent = true;
                                msgVM.Message.Body = record.Body;
                                msgVM.Message.IsLocked = record.IsLocked;
                                msgVM.Message.IsRead = record.IsRead;
                                msgVM.Message.IsReadReportRequested = record.IsReadReportRequested;
                                msgVM.Message.Status = record.Status;
                                msgVM.Message.StorageLocation = record.StorageLocation;
                                msgVM.Message.UID = record.UID;
                                msgVM.Message.WELNEFENMessageId = record.WELNEFENMessageId;
                                // Unlike ReloadMessages, a matching record here only sets the flag
                                // and never clears it.
                                if (record.UID == Conversation.HighestMessageID)
                                {
                                    msgVM.IsLastMessage = true;
                                }
                            }


                        }
                    }
                    if (!IsPresent)
                    {
                        if (newmesageadding == null)
                        {
                            newmesageadding = new List<Message>();
                        }
                        newmesageadding.Add(record);
                    }
                }
                if (newmesageadding != null && newmesageadding.Count > 0)
                {
                    foreach (Message mes in newmesageadding)
                    {
                        MessageViewModel msgVM = new MessageViewModel(mes);
                        msgVM.PropertyChanged += new PropertyChangedEventHandler(newVM_PropertyChanged);
                        if (mes.UID == Conversation.HighestMessageID)
                        {
                            msgVM.IsLastMessage = true;
                        }
                        msgVM.ConversationViewModel = this;
                        AddMessage(msgVM);
                    }
                }



            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        #endregion
        /// <summary>
        /// Per-id delete used by OnDeleteMessages. Unlike DeleteMessage(int), removal goes through
        /// RemoveMessageForMultiple, which neither reloads the conversation nor cleans the view,
        /// and the last-message bookkeeping runs without checking whether the delete flag was
        /// stored.
        /// </summary>
        public void DeleteMessageForMultiple(int messageid)
        {
            MessageViewModel messageToBeDeleted = null;
            Message messageToBeDeleted1 = null;
            try
            {
                // An id of 0 is ignored.
                if (messageid != 0)
                {
                    // The message is removed from the view when it is loaded. Otherwise it is
                    // fetched from the database by Id, and if it is not found there either,
                    // nothing is deleted.
                    MessageViewModel mvm = Messages.Where(mes => mes.Message.Id == messageid).FirstOrDefault();
                    if (mvm != null)
                    {
                        messageToBeDeleted = mvm;
                        RemoveMessageForMultiple(mvm);

                        // The message is flagged as deleting before the server delete, so page
                        // loads and RefeshMessages, which skip IsDeleting records, do not show it
                        // again in the meantime.
                        mvm.Message.IsDeleting = true;
                        // The stored record is flagged and its attachments are deleted before the
                        // server delete is queued further down.
                        CommandManager.SetMessageDeleteFlag(mvm.Message.Id, true);
                        CommandManager.DeleteAttachment(mvm.Message.Id);


                    }
                    else
                    {
                        // A message that is not loaded is looked up in storage; the server delete
                        // then uses that record's UID.
                        messageToBeDeleted1 = QueryManager.GetMessageById(messageid);
                        if (messageToBeDeleted1 == null)
                        {
                            return;
                        }
                        messageToBeDeleted1.IsDeleting = true;
                        CommandManager.SetMessageDeleteFlag(messageToBeDeleted1.Id, true);
                        CommandManager.DeleteAttachment(messageToBeDeleted1.Id);
                    }
                    // If the deleted message was LastMessage, the newest remaining stored message
                    // takes its place. HighestMessageID takes that message's UID, or its local Id
                    // when no UID has been assigned.
                    if (LastMessage != null && LastMessage.Message.Id == messageid)
                    {
                        if (Messages.Count() > 0)
                        {
                            // The replacement last message is read from storage here, not chosen
                            // from the loaded messages as in DeleteMessage().
                            Message mess = QueryManager.GetLastMessage(Conversation.Id);
                            MessageViewModel newvm = new MessageViewModel(mess);
                            newvm.ConversationViewModel = this;
                            LastMessage = newvm;
                            if (mess.UID != 0)
                            {
                                Conversation.HighestMessageID = mess.UID;
                            }
                            else
                            {
                                Conversation.HighestMessageID = mess.Id;
                            }
                        }
                        else
                        {
                            LastMessage = null;
                            Conversation.HighestMessageID = 0;
                        }
                        // The conversation record is saved with the new HighestMessageID before it
                        // is reloaded.
                        Conversation.Update();

                    }
                    // Reload refreshes MessageCount for the checks below.
                    Conversation.Reload();
                    // When no last message is left but stored messages remain, the newest one is
                    // loaded, and LastMessage is set through the dispatcher because it is bound to
                    // the UI.
                    if (LastMessage == null && Conversation.MessageCount > 0)
                    {

                        Message mess1 = QueryManager.GetLastMessage(Conversation.Id);

                        if (mess1 != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                            {
                                try
                                {
                                    LastMessage = new MessageViewModel(mess1);
                                    LastMessage._conversationViewModel = this;
                                    if (Conversation.HighestMessageID != mess1.UID)
                                    {
                                        Conversation.HighestMessageID = mess1.UID;
                                        Conversation.Update();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                }
                            }));
                        }
                    }
                    // With no stored or loaded messages left, the conversation becomes selected in
                    // the list and is marked for deletion. DeleteConversation then blocks later
                    // Command changes.
                    if (Conversation.MessageCount == 0 && Messages.Count <= 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                        {
                            try
                            {
                                SharedDataService.GetWELNEFENMainViewModel().ConversationListViewModel.SelectedConversation = this;
                                Command = ConversationViewModelCommands.DeleteConversation;
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                            }
                        }));
                    }
                    // Removal from the server runs last, on a worker, for whichever form of the
                    // message was found: view model or database record.
                    if (messageToBeDeleted != null)
                    {
                        DeleteMessageFromServerAndDB(messageToBeDeleted);
                    }
                    else if (messageToBeDeleted1 != null)
                    {
                        DeleteMessageFromServerAndDB(messageToBeDeleted1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }

        }

        /// <summary>
        /// Deletes one message by database id. A loaded view model is removed through
        /// RemoveMessage, which also cleans the view and can ask for conversation removal;
        /// otherwise the stored record is flagged.
        /// </summary>
        public void DeleteMessage(int messageid)
        {
            MessageViewModel messageToBeDeleted = null;
            Message messageToBeDeleted1 = null;
            // IsDeleted is assigned on both branches that continue, and the not-found branch
            // returns before it is read.
            bool IsDeleted;
            try
            {
                if (messageid != 0)
                {
                    MessageViewModel mvm = Messages.Where(mes => mes.Message.Id == messageid).FirstOrDefault();
                    if (mvm != null)
                    {
                        messageToBeDeleted = mvm;
                        // Removal from Messages happens before the delete flag is stored.
                        RemoveMessage(mvm);

                        mvm.Message.IsDeleting = true;
                        IsDeleted = CommandManager.SetMessageDeleteFlag(mvm.Message.Id, true);
                        CommandManager.DeleteAttachment(mvm.Message.Id);


                    }
                    else
                    {
                        messageToBeDeleted1 = QueryManager.GetMessageById(messageid);
                        if (messageToBeDeleted1 == null)
                        {
                            return;
                        }
                        messageToBeDeleted1.IsDeleting = true;
                        IsDeleted = CommandManager.SetMessageDeleteFlag(messageToBeDeleted1.Id, true);
                        CommandManager.DeleteAttachment(messageToBeDeleted1.Id);
                    }
                    // The conversation bookkeeping is updated only if the database delete flag was
                    // set. The server delete below runs either way.
                    if (IsDeleted)
                    {
                        if (LastMessage != null && LastMessage.Message.Id == messageid)
                        {
                            if (Messages.Count() > 0)
                            {
                                Message mess = QueryManager.GetLastMessage(Conversation.Id);
                                MessageViewModel newvm = new MessageViewModel(mess);
                                newvm.ConversationViewModel = this;
                                LastMessage = newvm;
                                if (mess.UID != 0)
                                {
                                    Conversation.HighestMessageID = mess.UID;
                                }
                                else
                                {
                                    Conversation.HighestMessageID = mess.Id;
                                }
                            }
                            else
                            {
                                LastMessage = null;
                                Conversation.HighestMessageID = 0;
                            }
                            Conversation.Update();

                        }
                        Conversation.Reload();
                        if (LastMessage == null && Conversation.MessageCount > 0)
                        {

                            Message mess1 = QueryManager.GetLastMessage(Conversation.Id);
                           
                            if (mess1 != null)
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                {
                                    try
                                    {
                                        LastMessage = new MessageViewModel(mess1);
                                        LastMessage._conversationViewModel = this;
                                        if (Conversation.HighestMessageID != mess1.UID)
                                        {
                                            Conversation.HighestMessageID = mess1.UID;
                                            Conversation.Update();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                    }
                                }));
                            }
                        }
                        if (Conversation.MessageCount == 0 && Messages.Count <= 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                            {
                                try
                                {
                                    SharedDataService.GetWELNEFENMainViewModel().ConversationListViewModel.SelectedConversation = this;
                                    Command = ConversationViewModelCommands.DeleteConversation;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                }
                            }));
                        }
                    }
                    if (messageToBeDeleted != null)
                    {
                        DeleteMessageFromServerAndDB(messageToBeDeleted);
                    }
                    else if (messageToBeDeleted1 != null)
                    {
                        DeleteMessageFromServerAndDB(messageToBeDeleted1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }

        }

        /// <summary>
        /// Returns new view models for the link-type attachments of a message and records them in
        /// AllAttachments. When attachments exist but none is a link, the result is an empty
        /// collection, not null.
        /// </summary>
        public ObservableCollection<AttachmentViewModel> GetLinkAttachment(int MessageID, int MessageUID)
        {
            ObservableCollection<AttachmentViewModel> ats = null;
            try
            {
                // Link attachments are looked up by server UID first, then by local Id when no UID
                // match exists. Null is returned when neither gives any.
                List<Attachment> attachments = QueryManager.GetAttachmentByMessageUId(MessageUID);
                // A null result from the UID lookup falls back to the local Id right away; the
                // empty-list case is handled next.
                if (attachments == null)
                {
                    attachments = QueryManager.GetAttachmentByMessageId(MessageID);
                    if (attachments == null)
                        return null;
                    if (attachments.Count <= 0)
                        return null;
                }
                if (attachments.Count <= 0)
                {
                    attachments = QueryManager.GetAttachmentByMessageId(MessageID);
                    if (attachments.Count <= 0)
                        return null;
                }
                // Example: a UID lookup that returns an image and a link yields a collection with
                // only the link.
                ats = new ObservableCollection<AttachmentViewModel>();
                foreach (Attachment att in attachments)
                {
                    if (att.MIMEType == AttachmentType.Link)
                    {
                        AttachmentViewModel atvm = new AttachmentViewModel(att);
                        ats.Add(atvm);
                        // Contains uses AttachmentViewModel's equality, and each view model here
                        // is newly created.
                        if (!AllAttachments.Contains(atvm))
                        {
                            AllAttachments.Add(atvm);
                        }
                    }
                }
                if (ats == null)
                    return null;
                return ats;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
            return null;
        }

        public AttachmentViewModel GetAttachments(int MessageID, int MessageUID)
        {
            ObservableCollection<AttachmentViewModel> ats = null;
            try
            {
                // Non-link attachments are looked up by UID first, falling back to the local Id.
                // Only the first one found is returned; all of them are recorded in
                // AllAttachments.
                if (MessageUID > 0)
                {
                    List<Attachment> attachments = QueryManager.GetAttachmentByMessageUId(MessageUID);
                    if (attachments == null && MessageID > 0)
                    {
                        attachments = QueryManager.GetAttachmentByMessageId(MessageID);
                    }
                    if (attachments.Count <= 0)
                    {
                        if (MessageID > 0)
                        {
                            attachments = QueryManager.GetAttachmentByMessageId(MessageID);
                        }
                        if (attachments.Count <= 0)
                            return null;
                    }
                    ats = new ObservableCollection<AttachmentViewModel>();
                    foreach (Attachment att in attachments)
                    {
                        if (att.MIMEType != AttachmentType.Link)
                        {
                            AttachmentViewModel atvm = new AttachmentViewModel(att);
                            ats.Add(atvm);
                            if (!AllAttachments.Contains(atvm))
                            {
                                AllAttachments.Add(atvm);
                            }
                        }
                    }
                }
                else
                {
                    // Without a UID, only the local Id is used for the lookup.
                    if (MessageID > 0)
                    {
                        List<Attachment> attchments = QueryManager.GetAttachmentByMessageId(MessageID);
                        if (attchments == null)
                            return null;
                        if (attchments.Count >= 0)
                        {
                            ats = new ObservableCollection<AttachmentViewModel>();
                            foreach (Attachment att in attchments)
                            {
                                if (att.MIMEType != AttachmentType.Link)
                                {
                                    AttachmentViewModel atvm = new AttachmentViewModel(att);
                                    ats.Add(atvm);
                                    if (!AllAttachments.Contains(atvm))
                                    {
                                        AllAttachments.Add(atvm);
                                    }
                                }
                            }
                        }
                    }
                }
                if (ats == null)
                {
                    IEnumerable<AttachmentViewModel> aaa = AllAttachments.Where(att => att.Attachment.MessageID == MessageID);
                    if (aaa.Count() > 0)
                    {
                        foreach (AttachmentViewModel atvm in aaa)
                        {
                            if (atvm.Attachment.MIMEType != AttachmentType.Link && !ats.Contains(atvm))
                            {
                                ats.Add(atvm);
                            }
                        }
                    }
                }
                // Only the first non-link attachment is returned, even when a message has several.
                if (ats != null)
                {
                    if (ats.Count > 0)
                        return ats[0];
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
            return null;
        }

        /// <summary>
        /// Copies a picked file into the attachment folder for its type, makes a thumbnail and adds
        /// the file to the compose area. Nothing happens when the file is null or seven attachments
        /// are already attached.
        /// </summary>
        public void Addfile(FileInfo file, AttachmentType Mimetype)
        {
            if (file == null)
                return;
         
            try
            {
                // The limit is checked before any file is copied, so nothing is written when the
                // compose area is full.
                if (IsMaxAttachmentsReached())
                    return;
                string pathtocopy = string.Empty;
                string pathtosave = string.Empty;
                string thumbpath = string.Empty;
                switch (Mimetype)
                {
                    // Each media type has its own subfolder under UserSettings.RootAttachmentPath;
                    // types not listed leave the folder part empty.
                    case AttachmentType.Audio:
                        pathtocopy = UserSettings.RootAttachmentPath + "\\" + "Audio" + "\\";
                        break;
                    case AttachmentType.Image:
                        pathtocopy = UserSettings.RootAttachmentPath + "\\" + "Images" + "\\";
                        break;
                    case AttachmentType.Link:
                        pathtocopy = UserSettings.RootAttachmentPath + "\\" + "Link" + "\\";
                        break;
                    case AttachmentType.Location:
                        pathtocopy = UserSettings.RootAttachmentPath + "\\" + "Maps" + "\\";
                        break;
                    case AttachmentType.Vcard:
                        pathtocopy = UserSettings.RootAttachmentPath + "\\" + "vCard" + "\\";
                        break;
                    case AttachmentType.Video:
                        pathtocopy = UserSettings.RootAttachmentPath + "\\" + "Video" + "\\";
                        break;
                }
                // A ddMMyyHHmmss timestamp is added to the copied file name, so attaching the same
                // file twice keeps separate copies. Two copies made within the same second share a
                // name, and the File.Exists check then keeps the first one.
                string filename = Path.GetFileNameWithoutExtension(file.FullName) + DateTime.Now.ToString("ddMMyyHHmmss") + Path.GetExtension(file.FullName);
                pathtosave = pathtocopy + filename;
                if (!File.Exists(pathtosave))
                {
                    try
                    {
                        if (Mimetype == AttachmentType.Image)
                        {
                            // Images over about 1.2 MB (1,258,291.2 bytes) are resized instead of
                            // refused. Other file types above that size are refused with a
                            // message.
                            if (file.Length > 1024 * 1024 * 1.2)
                                ImageResizer.Resize(pathtosave, file.FullName);
                            else
                                File.Copy(file.FullName, pathtosave);
                        }
                        else
                        {
                            if (file.Length > 1024 * 1024 * 1.2)
                            {
                                System.Windows.MessageBox.Show("Maximum size of the attachment exceeded. Please try attaching a smaller file which is within 1.2mb.", "Message+");
                                return;
                            }
                            File.Copy(file.FullName, pathtosave);
                        }
                        
                    }
                    catch (IOException ioException)
                    {
                        Logger.Log(new LogEntry(ioException.Message + "StackTrace :  " + ioException.StackTrace));

                    }

                }
                // Images get a real thumbnail; other types get a built-in placeholder image.
                if (Mimetype == AttachmentType.Image)
                {
                    try
                    {
                        BitmapImage img = new BitmapImage();
                        img.BeginInit();
                        img.UriSource = new Uri(pathtosave);

                        // OnLoad decodes the image completely during EndInit, so the file is not
                        // held open afterwards.
                        img.CacheOption = BitmapCacheOption.OnLoad;
                        img.EndInit();
                        // Images wider than 160 pixels are given a thumbnail width of 250. The
                        // image has already been decoded at EndInit.
                        if (img.PixelWidth > 160)
                        {
                            img.DecodePixelWidth = 250;
                        }
                        string newFile = Path.GetFileNameWithoutExtension(file.FullName);
                        // The thumbnail name reuses the base name with a fresh timestamp and
                        // always a .png extension.
                        newFile += DateTime.Now.ToString("ddMMyyHHmmss") + ".png";
                        thumbpath = UserSettings.RootAttachmentPath + "\\Thumbnails\\" + newFile;
                        // CreateNew throws if the thumbnail file already exists. The catch then
                        // falls back to the built-in missing-picture thumbnail.
                        FileStream newStream = new FileStream(thumbpath, FileMode.CreateNew);
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(img));
                        encoder.Save(newStream);
                        newStream.Close();
                    }
                    catch (Exception ex)
                    {
                        // Any failure while making the thumbnail only replaces it with a
                        // placeholder; the attachment itself is still added.
                        thumbpath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_picture.png";
                        Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                    }
                }
                else
                {
                    switch (Mimetype)
                    {
                        case AttachmentType.Audio:
                            thumbpath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_audio.png";
                            break;
                        case AttachmentType.Video:
                            thumbpath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_video.png";
                            break;
                        case AttachmentType.Vcard:
                            thumbpath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_picture.png";
                            break;
                        case AttachmentType.Image:
                            thumbpath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_picture.png";
                            break;
                        default:
                            break;
                    }
                }
                try
                {
                    // AddAttachment checks the limit again and records the file size.
                    AddAttachment(filename, pathtosave, thumbpath, Mimetype);
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e, e.Message, ExceptionPriority.Medium);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Shows the limit message as a side effect, so callers only return when it reports true.
        /// Example: with seven attachments in place, the eighth is refused.
        /// </summary>
        public bool IsMaxAttachmentsReached()
        {
            // A limit of seven attachments per message. The limit is checked again in
            // AddAttachment, because that method can be called on its own.
            if (SelectedAttachments.Count >= 7)
            {
                System.Windows.MessageBox.Show("Maximum of seven attachments can be sent. There are " + SelectedAttachments.Count + " attachments already attached in this MMS.", "Message+");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Creates the Attachment model, not yet linked to a message, and its view model, reads the
        /// file size, adds it to the compose area and listens for its Removed command.
        /// </summary>
        public void AddAttachment(string filename, string filePath, string thumbnailPath, AttachmentType mimeType)
        {
            if (IsMaxAttachmentsReached())
                return;
            Attachment att = new Attachment()
            {
                FileName = filename,
                FilePath = filePath,
                MIMEType = mimeType,
                ThumbnailPath = thumbnailPath,
            };
            AttachmentViewModel avm = new AttachmentViewModel(att);
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                // A file that cannot be read only leaves the size unset; the attachment is still
                // added.
                avm.AttachmentFileSize = fileInfo.Length;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

            SelectedAttachments.Add(avm);
            avm.PropertyChanged += new PropertyChangedEventHandler(AttachmentViewModel_PropertyChanged);
            RaisePropertyChanged("IsAttachmentPresent");


        }

        private bool CheckAttachmentAlreadyAdded(string FilePath)
        {
            bool IsPresent = false;
            try
            {
                if (SelectedAttachments == null)
                {
                    IsPresent = false;
                }
                else if (SelectedAttachments.Count <= 0)
                {
                    IsPresent = false;
                }
                foreach (AttachmentViewModel avm in SelectedAttachments)
                {
                    if (avm.Attachment.FilePath == FilePath)
                        IsPresent = true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + "StackTrace :  " + e.StackTrace));
            }
            return IsPresent;
        }

        /// <summary>
        /// Only the Command property is handled; other changes on an attachment view model are
        /// ignored.
        /// </summary>
        public void AttachmentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AttachmentViewModel attvm;
            try
            {
                switch (e.PropertyName)
                {
                    case "Command":
                        if (sender == null)
                            return;
                        attvm = (AttachmentViewModel)sender;
                        if (attvm != null)
                        {
                            // An attachment removed from the compose area is dropped from
                            // SelectedAttachments, and the attachment indicator is updated.
                            if (attvm.Command == AttachmentViewModelCommands.Removed)
                            {
                                if (SelectedAttachments.Contains(attvm))
                                {
                                    SelectedAttachments.Remove(attvm);
                                    RaisePropertyChanged("IsAttachmentPresent");
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// The typing-off notice is sent on a worker, and errors are only logged.
        /// </summary>
        public void SendTypingOff()
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(sendTypingOffWorker_DoWork);
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        private void sendTypingOffWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // No notice is sent when the user's own number is unknown or blank.
                string ownMDN = SharedDataService.GetSelfAddressViewModel().Address.Content;
                if (!string.IsNullOrWhiteSpace(ownMDN))
                    IMAPAdapter.XType(ownMDN, Conversation.ConversationId, false);

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        public void SendTypingON()
        {
            // A typing-on notice is sent only while IsTypingOn is set. Typing-off is always sent.
            if (IsTypingOn)
            {
                try
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(sendTypingOnWorker_DoWork);
                    worker.RunWorkerAsync();
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                }
            }
        }
        private void sendTypingOnWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string ownMDN = SharedDataService.GetSelfAddressViewModel().Address.Content;
                if (!string.IsNullOrWhiteSpace(ownMDN))
                    IMAPAdapter.XType(ownMDN, Conversation.ConversationId, true);

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is ConversationViewModel))
                return false;
            ConversationViewModel objAsPerson = (ConversationViewModel)obj;
            // Equality and hashing rest on the Conversation model's hash code, so two view models
            // over the same conversation compare equal. Dictionary and Contains lookups depend on
            // this.
            if (this.GetHashCode() == objAsPerson.GetHashCode())
                return true;
            else
                return false;
        }
        override public int GetHashCode()
        {
            // Conversation must not be null here, otherwise GetHashCode throws.
            return Conversation.GetHashCode();
        }

        /// <summary>
        /// Resolves each brush name from the application resources in the order given by
        /// Constants.GetBrushNames. A resource that is not a SolidColorBrush adds null, and a name
        /// that is not found makes FindResource throw, which ends the loop and returns the brushes
        /// found so far.
        /// </summary>
        private List<SolidColorBrush> CreateBrushes()
        {
            List<SolidColorBrush> brushes = new List<SolidColorBrush>();
            List<string> brushNames = Constants.GetBrushNames();
            try
            {

                SolidColorBrush solidColorBrush;

                foreach (string brushName in brushNames)
                {
                    solidColorBrush = null;
                    solidColorBrush = Application.Current.FindResource(brushName) as SolidColorBrush;
                    brushes.Add(solidColorBrush);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

            return brushes;
        }

        /// <summary>
        /// Gives each recipient a bubble brush once; called from the constructor for group
        /// conversations.
        /// </summary>
        private void AssignBubbleColorCode()
        {
            try
            {
                List<SolidColorBrush> brushes = CreateBrushes();
                //Declare default brush color
                SolidColorBrush defaultBrush = Application.Current.FindResource("RedSolidBubbleBrush") as SolidColorBrush;
                //Default brush
                if (brushes == null)
                {
                    brushes.Add(defaultBrush);
                }

                if (Recipients.Count > 0)
                {
                    for (int i = 0; i < Recipients.Count; i++)
                    {
                        // Example: with five brush names and seven recipients, recipients 1 to 5
                        // get brushes 1 to 5, and recipients 6 and 7 get the default brush.
                        if (!GroupColourCodes.ContainsKey(Recipients[i]))
                        {
                            // Recipients are given bubble brushes from the resource list in order,
                            // and those past the end of the list share the default brush. Each
                            // recipient is assigned once.
                            if (i < brushes.Count)
                                GroupColourCodes.Add(Recipients[i], brushes[i]);
                            else
                                GroupColourCodes.Add(Recipients[i], defaultBrush);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ConversationViewModel conVM = (ConversationViewModel)e.Argument;
                Conversation con = conVM.Conversation;
                // The full load is skipped once messages are loaded; a null result makes the
                // completion handler do nothing.
                if (!conVM.IsMessagesLoaded)
                {
                    e.Result = QueryManager.GetMessagesByconversationId(con.Id);
                }
                else
                {
                    e.Result = null;
                }

            }
            catch (Exception ex)
            {
                e.Result = null;
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Completion of LoadMessages, on the UI thread. Records go through AddMessage, so the
        /// pager and date-window checks there decide which of them enter Messages.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    List<Message> records = (List<Message>)e.Result;
                    // Checked again on the UI thread, because a page load may have finished while
                    // the query ran.
                    if (IsMessagesLoaded)
                        return;
                    if (records == null)
                        return;
                    // Both collections are emptied before the records are added, so the full load
                    // replaces what a page or preview load put there.
                    if (Messages != null)
                        Messages.Clear();
                    if(MessagesView !=null)
                    MessagesView.Clear();
                    
                    foreach (Message mes in records)
                    {
                        if (mes != null && mes.Status != MessageStatus.Incomplete)
                        {
                           
                                // A record still downloading with no body is shown only if it has
                                // attachments, the same rule the page loader uses.
                                if (mes.Status == MessageStatus.Downloading && string.IsNullOrEmpty(mes.Body))
                                {
                                    List<Attachment> atts = QueryManager.GetAttachmentByMessageId(mes.Id);
                                    if (atts.Count > 0)
                                    {
                                        AddMessage(mes);
                                    }
                                }
                                else
                                {
                                    AddMessage(mes);
                                }
                            
                        }
                    }
                    // The flag is set after the additions, so they were not grouped one by one;
                    // RefeshMessages then builds the view in one pass.
                    IsMessagesLoaded = true;
                    
                    RefeshMessages();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        /// <summary>
        /// When messages are already loaded, no query runs and the result stays null, which the
        /// completion handler treats as nothing to do.
        /// </summary>
        void LoadLast3Messages_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ConversationViewModel conVM = (ConversationViewModel)e.Argument;
                Conversation con = conVM.Conversation;
                if (!conVM.IsMessagesLoaded)
                {
                    e.Result = QueryManager.GetLast3MessagesByConversationId(con.Id);
                }

            }
            catch (Exception ex)
            {
                e.Result = null;
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Completion of LoadLast3Messages. The records pass through AddMessage, and
        /// RefreshLast3Messages then builds the preview from Messages.
        /// </summary>
        void LoadLast3Messages_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    List<Message> records = (List<Message>)e.Result;
                    if (IsLast3MessagesLoaded)
                        return;
                    if (records == null)
                        return;

                    foreach (Message mes in records)
                    {
                        // Null entries in the result are skipped.
                        if (mes != null)
                           AddMessage(mes);
                    }
                    RefreshLast3Messages();
                    IsLast3MessagesLoaded = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            // IsBusy is cleared after the preview load whatever the outcome.
            IsBusy = false;

        }

        /// <summary>
        /// Removes through RemoveMessage only when the view model is in Messages, so a view model
        /// that is not loaded does not trigger the conversation checks.
        /// </summary>
        private void RemoveMessageViewModel(MessageViewModel messageToBeDeleted)
        {
            try
            {
                if (Messages != null && Messages.Contains(messageToBeDeleted))
                {
                     RemoveMessage(messageToBeDeleted);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        /// <summary>
        /// Guards the remove-and-add pair in the Date case of newVM_PropertyChanged.
        /// </summary>
        private object loc = new object();
        /// <summary>
        /// Handler attached to every message view model this class creates or adds. Command changes
        /// turn into delete, forward or reply actions, and date changes re-place the message.
        /// </summary>
        public void newVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "Command":
                        if (sender.GetType() == typeof(MessageViewModel))
                        {
                            MessageViewModel msgvm = (MessageViewModel)sender;
                            // The sender becomes SelectedMessage before acting, because
                            // DeleteMessage() works on SelectedMessage.
                            SelectedMessage = msgvm;
                            if (SelectedMessage != null)
                            {
                                switch (msgvm.Command)
                                {
                                    case MessageViewModelCommands.Delete:
                                        DeleteMessage();
                                        break;
                                    case MessageViewModelCommands.Forward:
                                        Command = ConversationViewModelCommands.ForwardMessage;
                                        break;
                                    case MessageViewModelCommands.Reply:
                                        Command = ConversationViewModelCommands.ReplyToSender;
                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                        break;
                   
                    case "Date":
                        if (sender.GetType() == typeof(MessageViewModel))
                        {
                            MessageViewModel msgvm = (MessageViewModel)sender;

                            // When a message's date changes, it is removed and added again, so the
                            // Add handler places it again under the matching day header.
                            lock (loc)
                            {

                                // Remove also fires the Remove case of
                                // _messages_CollectionChanged, which cleans the message and an
                                // empty header out of MessagesView.
                                Messages.Remove(msgvm);
                                Messages.Add(msgvm);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Removal used during multi-delete. Unlike RemoveMessage it neither reloads the
        /// conversation nor calls RefeshDeletedMessages, and the Remove event's view cleanup is
        /// skipped while IsMultipleMessagesDeleting is true.
        /// </summary>
        public void RemoveMessageForMultiple(MessageViewModel messageViewModel)
        {
            try
            {
                //Unregister the event before remove
                messageViewModel.PropertyChanged -= new PropertyChangedEventHandler(newVM_PropertyChanged);
                //Delete the message from the collection
                Messages.Remove(messageViewModel);
                // Listeners of AttachmentDeleted get the message model when it carried an
                // attachment.
                if (messageViewModel.Attachment != null)
                    AttachmentDeleted(this, new MessageEventArgs(messageViewModel.Message));
                
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Removes one message from Messages and decides what happens to the conversation. Called
        /// by DeleteMessage(), DeleteMessage(int) and RemoveMessageViewModel.
        /// </summary>
        public void RemoveMessage(MessageViewModel messageViewModel)
        {
            try
            {
                //Unregister the event before remove
                messageViewModel.PropertyChanged -= new PropertyChangedEventHandler(newVM_PropertyChanged);
                //Delete the message from the collection
                Messages.Remove(messageViewModel);
                // The AttachmentDeleted event is raised for messages that carry an attachment, so
                // attachment listeners can drop them. It is invoked without a null check.
                if (messageViewModel.Attachment != null)
                    AttachmentDeleted(this, new MessageEventArgs(messageViewModel.Message));
                // If one message or none is stored after removal, the conversation is removed from
                // the list. Otherwise only the removed message and an empty header are taken out
                // of the view.
                Conversation.Reload();
                // Example: with three stored messages only the view is cleaned; with one or none
                // the conversation is removed from the list.
                if (Conversation.MessageCount <= 1)
                    Command = ConversationViewModelCommands.RemoveConversation;
                else
                    RefeshDeletedMessages(messageViewModel);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private MessageViewModel _messageToBeDeleted;
        /// <summary>
        /// Deletes SelectedMessage after a confirmation prompt. The new last message is chosen from
        /// the loaded messages, and a fallback from storage runs on the dispatcher when none is
        /// left.
        /// </summary>
        internal void DeleteMessage()
        {
            try
            {
                if (SelectedMessage == null)
                return;
                MessageBoxResult result = MessageBox.Show("Do you want to delete this message?", "Message+", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    // The message is remembered in a field, so the server-delete worker can log it
                    // and check whether the conversation became empty.
                    _messageToBeDeleted = SelectedMessage;
                    RemoveMessage(_messageToBeDeleted);
                    _messageToBeDeleted.Message.IsDeleting = true;
                    CommandManager.SetMessageDeleteFlag(_messageToBeDeleted.Message.Id, true);
                    CommandManager.DeleteAttachment(_messageToBeDeleted.Message.Id);


                    if (LastMessage != null && LastMessage.Message.Id == _messageToBeDeleted.Message.Id)
                    {
                        if (Messages.Count() > 0)
                        {
                            // The new last message is the loaded message with the highest UID.
                            // When every remaining message has UID 0, the first of them is used,
                            // and HighestMessageID falls back to its local Id.
                            int maxuid = Messages.Max(i => i.Message.UID);
                            // Example: remaining UIDs 0, 12 and 15 give maxuid 15, and that
                            // message becomes LastMessage.
                            MessageViewModel lastMessageViewModel = Messages.Where(mess => mess.Message.UID == maxuid).FirstOrDefault();
                            
                            LastMessage = lastMessageViewModel;
                            if (LastMessage.Message.UID != 0)
                            {
                                Conversation.HighestMessageID = LastMessage.Message.UID;
                            }
                            else
                            {
                                Conversation.HighestMessageID = LastMessage.Message.Id;
                            }
                        }
                        else
                        {
                            LastMessage = null;
                            Conversation.HighestMessageID = 0;
                        }
                        Conversation.Update();
                    }
                    Conversation.Reload();
                    if (LastMessage == null && Conversation.MessageCount > 0)
                    {
                        
                        Message mess1 = QueryManager.GetLastMessage(Conversation.Id);
                        if (mess1 != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                            {
                                try
                                {
                                    LastMessage = new MessageViewModel(mess1);
                                    LastMessage._conversationViewModel = this;
                                    if (Conversation.HighestMessageID != mess1.UID)
                                    {
                                        Conversation.HighestMessageID = mess1.UID;
                                        Conversation.Update();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                }
                            }));
                        }
                    }
                    if (Conversation.MessageCount == 0 && Messages.Count <= 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                        {
                            try
                            {
                                SharedDataService.GetWELNEFENMainViewModel().ConversationListViewModel.SelectedConversation = this;
                                Command = ConversationViewModelCommands.DeleteConversation;
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                            }
                        }));
                    }
                    // Server removal runs last, on a worker.
                    DeleteMessageFromServerAndDB(_messageToBeDeleted);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Queues the server delete of a loaded message on a worker.
        /// </summary>
        private void DeleteMessageFromServerAndDB(MessageViewModel messageToBeDeleted)
        {
            try
            {
                BackgroundWorker deleteMsgWorker = new BackgroundWorker();
                deleteMsgWorker.DoWork += new DoWorkEventHandler(deleteMsgWorker_DoWork);
                deleteMsgWorker.RunWorkerAsync(messageToBeDeleted);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void deleteMsgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int delRes=0;
            MessageViewModel messageToBeDeleted = (MessageViewModel)e.Argument;
            if (messageToBeDeleted == null)
            {
                return;
            }
            try
            {
                // Messages that never reached the server (UID 0) have nothing to delete remotely.
                if (messageToBeDeleted.Message.UID == 0)
                {
                    return;
                }
                // IMAPAdapter.DeleteMessage addresses the message by its server UID.
                delRes = IMAPAdapter.DeleteMessage(messageToBeDeleted.Message.UID);
                // A result of 0 means the server delete worked. Any other result queues a Delete
                // event so the delete can be retried later.
                if (delRes == 0)
                {
                    // The success branch reads the field set by DeleteMessage(), not the argument;
                    // when that field was never set, nothing more happens here.
                    if (_messageToBeDeleted != null)
                    {
                        Conversation.Reload();
                        if (Conversation.MessageCount == 0)
                            Command = ConversationViewModelCommands.RemoveConversation;

                        Logger.Log(new LogEntry("Message " + _messageToBeDeleted.Message.Id + " deleted successfully"));
                    }
                }
                else
                {
                    Event ev = new Event()
                    {
                        MessageId = messageToBeDeleted.Message.UID,
                        Action = EventAction.Delete,
                        RetryCount = 0
                    };
                    // The event records the server UID with the Delete action and a retry count of
                    // zero.
                    ev.Insert();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                e.Result = null;
            }

        }
        #region DeleteMessageFromUI
        /// <summary>
        /// Overload for a stored record that was not loaded; it queues the server delete on its own
        /// worker handler.
        /// </summary>
        private void DeleteMessageFromServerAndDB(Message messageToBeDeleted)
        {
            try
            {
                BackgroundWorker deleteMsgWorker = new BackgroundWorker();
                deleteMsgWorker.DoWork += new DoWorkEventHandler(deleteMsgWorker1_DoWork);
                deleteMsgWorker.RunWorkerAsync(messageToBeDeleted);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void deleteMsgWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            int delRes=0;
            Message messageToBeDeleted = (Message)e.Argument;
            if (messageToBeDeleted == null)
            {
                return;
            }
            try
            {
                if (messageToBeDeleted.UID == 0)
                {
                    return;
                }
                delRes = IMAPAdapter.DeleteMessage(messageToBeDeleted.UID);
                if (delRes == 0)
                {
                    if (messageToBeDeleted != null)
                    {
                        Conversation.Reload();
                        // Unlike the view-model variant, removal of the conversation here also
                        // needs Messages to be empty.
                        if (Conversation.MessageCount == 0 && Messages.Count <= 0)
                            Command = ConversationViewModelCommands.RemoveConversation;

                        Logger.Log(new LogEntry("Message " + messageToBeDeleted.Id + " deleted successfully"));
                    }
                }
                else
                {
                    Event ev = new Event()
                    {
                        MessageId = messageToBeDeleted.UID,
                        Action = EventAction.Delete
                    };
                    // The event is stored with the UID and the Delete action only.
                    ev.Insert();
                }
            }
            catch (Exception ex)
            {
                // If the remote delete throws, the local delete flag is cleared again, so the
                // message is no longer marked as deleting.
                CommandManager.SetMessageDeleteFlag(messageToBeDeleted.Id, false);
                CommandManager.DeleteAttachment(messageToBeDeleted.Id);
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                e.Result = null;
            }

        }
        #endregion
        /// <summary>
        /// Builds the short recipient label shown in lists and titles, fitting names into
        /// maxLength. Names come from Recipients; the ConversationId fallback below is used only
        /// when the list is null.
        /// </summary>
        private string GetDisplayStringForNames(int maxLength)
        {
            string recepientNamesShortString = string.Empty;
            try
            {
                if (Recipients != null)
                {
                    if (Recipients.Count > 0)
                    {
                        // A recipient not linked to a contact (ContactID 0) shows its raw address;
                        // a linked one shows its name.
                        IEnumerable<string> results = Recipients.Cast<AddressViewModel>()
                                                         .Select(addVM => addVM.Address.ContactID == 0 ? (addVM.Address.Content) : addVM.Name);
                        if (results != null && results.Count() > 0)
                        {
                            // The first entry is replaced by "Me" when it is the user's own
                            // number. The other replacement below is a fixed label for one
                            // particular address.
                            if (results.ToList()[0] == UserSettings.MDN)
                            {
                                recepientNamesShortString = "Me";
                            }
                            else if (results.ToList()[0] == "5555")
                            {
                                recepientNamesShortString = "Dalradex Messages";
                            }
                            else
                            {
                                recepientNamesShortString = results.ToList()[0];
                                // Valid mobile numbers are shown in the formatted phone style.
                                if (CommonUtility.IsValidMobileNumber(recepientNamesShortString))
                                {
                                    recepientNamesShortString = CommonUtility.PhoneNumber(recepientNamesShortString);
                                }
                            }
                            // For two or more recipients the names are joined with ", " inside a
                            // budget of maxLength-6 characters, and the names that do not fit are
                            // counted as " + n". With maxLength 25 the budget is 19, so "Ann" and
                            // "Bob" with four more recipients give "Ann, Bob + 4".
                            if ((results.Count() - 1) != 0)
                            {
                                int remain = 0;
                                // If the first name alone fills the budget, it is cut to
                                // maxLength-7 characters, then "... + " and the number of the
                                // other recipients is appended.
                                if (recepientNamesShortString.Length >= maxLength - 6)
                                {
                                    if (CommonUtility.IsValidMobileNumber(recepientNamesShortString))
                                    {
                                        recepientNamesShortString = CommonUtility.PhoneNumber(recepientNamesShortString);
                                    }
                                    // Example: maxLength 25 and a first name
                                    // ABCDEFGHIJKLMNOPQRSTUVWXYZ (26 characters) with two more
                                    // recipients gives ABCDEFGHIJKLMNOPQR... + 2. remain stays 0
                                    // on this path, so the count is not appended again below.
                                    recepientNamesShortString = recepientNamesShortString.Substring(0, maxLength - 7) + "... + " + (results.Count() - 1);
                                }
                                else
                                {
                                    for (int i = 1; i < results.Count(); i++)
                                    {
                                        // Once the text reaches the budget, the remaining
                                        // iterations add nothing. remain keeps the count from the
                                        // last name that was appended.
                                        if (recepientNamesShortString.Length < maxLength - 6)
                                        {
                                            string nameStr = results.ToList()[i];
                                            if (CommonUtility.IsValidMobileNumber(nameStr))
                                            {
                                                nameStr = CommonUtility.PhoneNumber(nameStr);
                                            }
                                            if (recepientNamesShortString.Length + nameStr.Length < maxLength - 6)
                                            {
                                                recepientNamesShortString = recepientNamesShortString + ", " + nameStr;
                                                remain = results.Count() - (i + 1);
                                            }
                                            else
                                            {
                                                // The name that crosses the budget is cut so that
                                                // the text, including its ", " separator, ends near
                                                // maxLength-6, and "..." marks the cut. remain still
                                                // counts the recipients after this partly shown
                                                // name.
                                                int ll = recepientNamesShortString.Length + 1;
                                                // Example: budget 19, text ABCDEFGHIJ (10
                                                // characters) and next name KLMNOPQRST: 20 is not
                                                // below 19, ll is 11, so 8 characters are kept,
                                                // giving ABCDEFGHIJ, KLMNOPQR.... The cut length is
                                                // never negative, because the loop guard keeps the
                                                // text below the budget.
                                                recepientNamesShortString = recepientNamesShortString + ", " + nameStr.Substring(0, maxLength - 6 - ll) + "...";
                                                remain = results.Count() - (i + 1);
                                            }
                                        }
                                    }
                                }
                                // Example: with five names and only the first three fitting,
                                // remain is 2 and the text ends with + 2.
                                if (remain != 0)
                                {
                                    recepientNamesShortString = recepientNamesShortString + " + " + remain;
                                }
                            }
                            else if ((results.Count() - 1) == 0)
                            {
                                // Example: a single 30-character name with maxLength 25 keeps 24
                                // characters and gets ..., 27 characters in all.
                                if (recepientNamesShortString.Length > maxLength)
                                {
                                    recepientNamesShortString = recepientNamesShortString.Substring(0, maxLength - 1) + "...";
                                }
                            }
                        }
                    }
                }
                else
                {
                    // This branch is taken only when Recipients is null. The semicolon-separated
                    // ConversationId is then used as the list of names. Phone-number formatting is
                    // not applied on this path.
                    string[] conArray = Conversation.ConversationId.Split(';');
                    if (conArray != null && conArray.Count() > 0)
                    {
                        if (conArray[0] == UserSettings.MDN)
                        {
                            recepientNamesShortString = "Me";
                        }
                        else if (conArray[0] == "5555")
                        {
                            recepientNamesShortString = "Dalradex Messages";
                        }
                        else
                        {
                            recepientNamesShortString = conArray[0];
                        }
                        if ((conArray.Count() - 1) != 0)
                        {
                            int remain = 0;
                            if (recepientNamesShortString.Length >= maxLength - 6)
                            {
                                // Same cut as on the recipient path, applied to the raw id parts.
                                recepientNamesShortString = recepientNamesShortString.Substring(0, maxLength - 7) + "... + " + (conArray.Count() - 1);
                            }
                            else
                            {
                                for (int i = 1; i < conArray.Count(); i++)
                                {
                                    if (recepientNamesShortString.Length < maxLength - 6)
                                    {
                                        if (recepientNamesShortString.Length + conArray[i].Length < maxLength - 6)
                                        {
                                            recepientNamesShortString = recepientNamesShortString + ", " + conArray[i];
                                            remain = conArray.Count() - (i + 1);
                                        }
                                        else
                                        {
                                            int ll = recepientNamesShortString.Length + 1;
                                            recepientNamesShortString = recepientNamesShortString + ", " + conArray[i].Substring(0, maxLength - 6 - ll) + "...";
                                            remain = conArray.Count() - (i + 1);
                                        }
                                    }
                                }
                            }
                            if (remain != 0)
                            {
                                recepientNamesShortString = recepientNamesShortString + " + " + remain;
                            }
                        }
                        else if ((conArray.Count() - 1) == 0)
                        {
                            if (recepientNamesShortString.Length > maxLength)
                            {
                                recepientNamesShortString = recepientNamesShortString.Substring(0, maxLength - 1) + "...";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            return recepientNamesShortString;
        }
        /// <summary>
        /// Builds the comma-separated tooltip from ConversationId, filling the empty slot that
        /// stands for the user's own number.
        /// </summary>
        private string GetTooltipText()
        {
            string tooltipText = string.Empty;
            

            try
            {
                // ConversationId lists numbers separated by ";". An empty slot, seen as ";;" or a
                // leading ";", stands for the user's own number and is filled with
                // UserSettings.MDN. The separators then become commas. For example, "111;;222"
                // becomes "111,<own number>,222".
                if (Conversation.ConversationId.Contains(";;"))
                {
                    tooltipText = Conversation.ConversationId.Replace(";;", ";" + UserSettings.MDN + ";").Replace(';', ',');
                }
                else if (Conversation.ConversationId == ";")
                {
                    // A ConversationId of a single ; holds only the user's own slot, so the
                    // tooltip is just the own number.
                    tooltipText = UserSettings.MDN;
                }
                else if(Conversation.ConversationId.StartsWith(";"))
                {
                    // A leading ; means the own slot comes first, so the own number is inserted in
                    // front before the separators are changed.
                    tooltipText = Conversation.ConversationId.Insert(0, UserSettings.MDN + ";").Replace(';', ',');
                }
                else
                {
                    tooltipText = Conversation.ConversationId.Replace(';', ',');
                } 
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            return tooltipText;
        }

        /// <summary>
        /// Worker handler that saves the Conversation passed as argument; a null argument is
        /// ignored.
        /// </summary>
        private void SaveConversation(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument != null)
                {
                    Conversation cv = (Conversation)e.Argument;
                    cv.Save();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        /// <summary>
        /// Keeps MessagesView in step with Messages after the initial load. Only Add and Remove are
        /// handled; Messages.Clear raises Reset, which matches neither case, so callers that clear
        /// Messages clear MessagesView themselves.
        /// </summary>
        void _messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Incremental grouping runs only after the initial load. During bulk loads
                        // IsMessagesLoaded is false, and the view is rebuilt in one pass by
                        // RefeshMessages.
                        if (IsMessagesLoaded)
                        {
                            // The view is updated through the dispatcher. Items can be added to
                            // Messages from worker-thread paths such as PreviewComposeMessage, and
                            // MessagesView is bound to the UI.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    // Only the first new item is placed, because every
                                    // Messages.Add/Insert in this class adds a single item.
                                    MessageViewModel mvm = (MessageViewModel)e.NewItems[0];
                                    // The label from GetDateTimeToDesiredGroupName is the header
                                    // key, so each added message joins the header with the same
                                    // text.
                                    string gpName = GetDateTimeToDesiredGroupName(mvm);
                                    MessageGroup mg = MessagesView.OfType<MessageGroup>().Where(grp => grp.Name == gpName).FirstOrDefault();
                                    MessageGroup grpCon = mg;
                                    // If no header with this label exists yet, a new MessageGroup
                                    // is created and linked. If an equal group is already in the
                                    // view, the message is linked to that existing instance
                                    // instead.
                                    if (mg == null)
                                    {
                                        // The new header takes the message view model's Date.
                                        grpCon = new MessageGroup() { Name = gpName, Date = mvm.Date };
                                        if (!MessagesView.Contains(grpCon))
                                        {
                                            MessagesView.Add(grpCon);
                                            mvm.Group = grpCon;
                                        }
                                        else
                                        {
                                            MessageGroup mgcurent = MessagesView.OfType<MessageGroup>().Where(grp => grp.Name == gpName).FirstOrDefault();
                                            mvm.Group = mgcurent;
                                        }
                                        // The message is added after its header.
                                        MessagesView.Add(mvm);
                                    }
                                    else
                                    {

                                        mvm.Group = grpCon;
                                        if (!MessagesView.Contains(grpCon))
                                        {
                                            MessagesView.Add(grpCon);
                                        }
                                        MessagesView.Add(mvm);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                }
                            }), DispatcherPriority.Normal, null);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // During a multiple delete the per-item view cleanup is skipped, and the
                        // caller refreshes once at the end.
                        if (!IsMultipleMessagesDeleting)
                        {
                            for (int i = 0; i < e.OldItems.Count; i++)
                            {
                                if (e.OldItems[i].GetType() == typeof(MessageViewModel))
                                {
                                    // Each removed message is cleaned out of MessagesView,
                                    // together with its header when the header is left without
                                    // messages.
                                    RefeshDeletedMessages((MessageViewModel)e.OldItems[i]);
                                }
                            }
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }

        public void RefeshMessages()
        {
            // Re-entrancy guard: a rebuild already in progress sets Command to RefreshStarted, so
            // a nested call, such as one made from a handler raised by the rebuild, returns at
            // once instead of clearing MessagesView halfway through.
            if (Command == ConversationViewModelCommands.RefreshStarted)
            {
                return;
            }
            // Command is set to RefreshStarted before the rebuild and always set to RefreshEnded
            // after it, even when the try block logs an exception. Listeners can therefore treat
            // the pair as one refresh cycle. If Command is already DeleteConversation, its setter
            // ignores both values.
            Command = ConversationViewModelCommands.RefreshStarted;
            try
            {
                // newcollection is built completely before anything is copied into the bound
                // MessagesView.
                SortedObservableCollection<IMessageDateTime> newcollection = new SortedObservableCollection<IMessageDateTime>();
                    MessagesView.Clear();


                    // Messages already flagged IsDeleting are left out of the rebuilt view.
                    // Sorting by date ascending puts day groups and the messages inside each group
                    // in chronological order before they are inserted.
                    IOrderedEnumerable<MessageViewModel> messageCollection = Messages.Where(x=>x.Message.IsDeleting==false).OrderBy(y => y.Message.Date);
                    // The group key is the display label from GetDateTimeToDesiredGroupName.
                    // Today's messages therefore fall into groups keyed by their clock time
                    // ("hh:mm tt"), not into a single group for the day. Two messages share a
                    // group only when their labels match.
                    IEnumerable<IGrouping<string, MessageViewModel>> query = messageCollection.GroupBy(x => GetDateTimeToDesiredGroupName(x));
                    foreach (var grup in query)
                    {
                        // GroupBy yields distinct keys and newcollection holds only headers from
                        // earlier keys, so this lookup finds no header and each key gets a new
                        // one.
                        MessageGroup mg = newcollection.OfType<MessageGroup>().Where(grp => grp.Name == grup.Key.ToString()).FirstOrDefault();
                        MessageGroup grpCon = mg;
                        if (mg == null)
                        {
                            // GroupBy never yields an empty group, so the branch below runs only
                            // if that changes. It rebuilds the date by parsing the label back.
                            if (grup.Count() > 0)
                            {
                                // The header takes the date of the first message in its group,
                                // which is the earliest because GroupBy keeps the date order from
                                // above.
                                grpCon = new MessageGroup() { Date = grup.First().Date, Name = grup.Key.ToString() };
                            }
                            else
                            {
                                grpCon = new MessageGroup() { Date = GetDateTimeToDesiredGroupName(grup.Key), Name = grup.Key.ToString() };
                            }
                        }
                       
                        // A MessageGroup header is added once, and each message follows it. Every
                        // message's Group points at the header object that sits in the view, and
                        // RefeshDeletedMessages relies on that link to remove headers that become
                        // empty.
                        if (!newcollection.Contains(grpCon))
                        {
                            newcollection.Add(grpCon);
                          
                        }
                        
                        foreach (MessageViewModel mvm in grup)
                        {
                            mvm.Group = grpCon;
                            // A message is added once even if it shows up twice in the query.
                            if (!newcollection.Contains(mvm))
                            {
                                newcollection.Add(mvm);
                            }
                        }
                    }
                    // The sorted result is built off-screen first, then copied into the bound
                    // MessagesView item by item. The bound collection instance stays the same, so
                    // bindings held by the view stay attached.
                    for (int i = 0; i < newcollection.Count; i++)
                    {
                        // After the Clear above, inserting at index i appends in order, so
                        // MessagesView ends up with the same sequence as newcollection.
                        MessagesView.Insert(i, newcollection[i]);
                    }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
            Command = ConversationViewModelCommands.RefreshEnded;
        }


        public void RefreshLast3Messages()
        {
            try
            { 
                    Last3MessagesView.Clear();
                    if (Messages.Count > 0)
                    {
                        // The three newest messages by date, put back into ascending order for
                        // display. The order is newest first, take 3, then reverse again.
                        IEnumerable<MessageViewModel> last3Messages = Messages.OrderBy(y => y.Message.Date).Reverse().Take(3);
                        // Example: four messages A, B, C, D in date order give D, C, B, and
                        // reversing gives B, C, D. Unlike RefeshMessages, messages flagged
                        // IsDeleting are not filtered out and no Group links are set.
                        last3Messages = last3Messages.Reverse();
                        IEnumerable<IGrouping<string, MessageViewModel>> query = last3Messages.GroupBy(x => GetDateTimeToDesiredGroupName(x));
                        foreach (var grup in query)
                        {
                            MessageGroup mg = Last3MessagesView.OfType<MessageGroup>().Where(grp => grp.Name == grup.Key.ToString()).FirstOrDefault();
                            MessageGroup grpCon = mg;
                            if (mg == null)
                            {

                                // The header date is rebuilt from the label, so a time label gives
                                // today at that time.
                                grpCon = new MessageGroup() { Date = GetDateTimeToDesiredGroupName(grup.Key.ToString()), Name = grup.Key.ToString() };
                                Last3MessagesView.Add(grpCon);
                            }
                            foreach (MessageViewModel mvm in grup)
                            {
                                if (!Last3MessagesView.Contains(mvm))
                                {
                                    // Headers and messages are appended in grouping order, so each
                                    // header comes before its messages.
                                    Last3MessagesView.Add(mvm);
                                }
                            }
                        }
                    }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }

        /// <summary>
        /// Called by the page-fetch completion before Messages is cleared.
        /// </summary>
        public void DisposeFlowDocs()
        {
            try
            {
                if (Messages == null)
                    return;
                if (Messages.Count <= 0)
                    return;
                for (int i = Messages.Count - 1; i >= 0; i--)
                {
                    // Releasing the flow documents frees the rendered message content before the
                    // collection is cleared or reloaded.
                    Messages[i].Document = null;
                    Messages[i].LastMessageDocument = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, ex.Message, ExceptionPriority.Medium);
            }
        }

        private void RefeshDeletedMessages(MessageViewModel messvm)
        {
            if (messvm == null)
                return;
            if (MessagesView == null)
                return;
            if (MessagesView.Count <= 0)
                return;
            // IsBusy goes back to false as soon as the cleanup is queued, not when it finishes,
            // because the work below runs later on the dispatcher.
            IsBusy = true;
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // After the message is removed, its day header is removed as well when
                        // nothing follows it: the next item is another header, or the header is
                        // now the last item in the view.
                        if (MessagesView.Contains(messvm))
                        {
                            MessagesView.Remove(messvm);
                        }
                        if (messvm.Group != null)
                        {
                            // Example: view H1, m1, H2, m2. Removing m1 leaves H1 directly before
                            // H2, so H1 is removed. Removing m2 instead leaves H2 as the last
                            // item, so H2 is removed. A header still followed by a message stays.
                            int index = MessagesView.IndexOf(messvm.Group);
                            if (index >= 0)
                            {
                                int ll = index + 1;
                                if (ll < MessagesView.Count)
                                {
                                    IMessageDateTime lm = MessagesView[ll];
                                    if (lm.GetType() == typeof(MessageGroup))
                                    {
                                        MessagesView.Remove(messvm.Group);
                                    }
                                }
                                else if (ll == MessagesView.Count)
                                {
                                    IMessageDateTime lm1 = MessagesView[ll - 1];
                                    if (lm1.GetType() == typeof(MessageGroup))
                                    {
                                        MessagesView.Remove(lm1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A message without a Group link has its header found by recomputing
                            // the label from its date.
                            string grpkey = GetDateTimeToDesiredGroupName(messvm);
                            MessageGroup mg = MessagesView.OfType<MessageGroup>().Where(gp => gp.Name == grpkey).FirstOrDefault();
                            if (mg != null)
                            {
                                int index = MessagesView.IndexOf(mg);
                                if (index >= 0)
                                {
                                    int ll = index + 1;
                                    if (ll < MessagesView.Count)
                                    {
                                        IMessageDateTime lenm = MessagesView[ll];
                                        if (lenm.GetType() == typeof(MessageGroup))
                                        {
                                            MessagesView.Remove(mg);
                                        }
                                    }
                                    else if (ll == MessagesView.Count)
                                    {
                                        IMessageDateTime lenm1 = MessagesView[ll - 1];
                                        if (lenm1.GetType() == typeof(MessageGroup))
                                        {
                                            MessagesView.Remove(lenm1);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                    }
                }), DispatcherPriority.Normal, null);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
            IsBusy = false;
        }

        private string GetDateTimeToDesiredGroupName(MessageViewModel mvm)
        {
            if (mvm == null)
            {
                return string.Empty;
            }
            DateTime dat = mvm.Message.Date;
            string grpval = string.Empty;
            try
            {
                if (dat != DateTime.MinValue)
                {
                    // Labels: today's messages show their clock time, yesterday's show
                    // "Yesterday", and older ones use the short date M/dd/yy. For example, a
                    // message from two days before today on 7 March 2014 shows "3/07/14".
                    // DateTime.MinValue gives an empty label.
                    if (dat.Date == DateTime.Now.Date)
                    {
                        // hh is the 12-hour clock, and tt adds the AM/PM designator of the current
                        // culture.
                        grpval = dat.ToString("hh:mm tt");
                    }
                    // The checks run in sequence and each can overwrite the label, but the three
                    // date ranges do not overlap, so at most one of them matches. A date in the
                    // future leaves the label empty.
                    if ((DateTime.Now.Date - dat.Date) == TimeSpan.FromDays(1))
                    {
                        grpval = "Yesterday";
                    }
                    if ((DateTime.Now.Date - dat.Date) > TimeSpan.FromDays(1))
                    {
                        // The quoted slashes keep / literal whatever the culture's date separator
                        // is.
                        grpval = dat.ToString("M'/'dd'/'yy");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
            return grpval;
        }

        /// <summary>
        /// Overload for headers and messages: a MessageGroup uses its own Date, a MessageViewModel
        /// its message date, and anything else gives an empty label.
        /// </summary>
        private string GetDateTimeToDesiredGroupName(object mvm)
        {
            if (mvm == null)
            {
                return string.Empty;
            }
            DateTime dat;

            if (mvm.GetType() == typeof(MessageGroup))
            {
                dat = ((MessageGroup)mvm).Date;
            }
            else if (mvm.GetType() == typeof(MessageViewModel))
            {
                dat = ((MessageViewModel)mvm).Message.Date;
            }
            else
            {
                dat = DateTime.MinValue;
            }
            string grpval = string.Empty;
            try
            {
                if (dat != DateTime.MinValue)
                {
                    if (dat.Date == DateTime.Now.Date)
                    {
                        grpval = dat.ToString("hh:mm tt");
                    }
                    if ((DateTime.Now.Date - dat.Date) == TimeSpan.FromDays(1))
                    {
                        grpval = "Yesterday";
                    }
                    if ((DateTime.Now.Date - dat.Date) > TimeSpan.FromDays(1))
                    {
                        
                        grpval = dat.ToString("M'/'dd'/'yy");
                       
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
            return grpval;
        }

        /// <summary>
        /// Inverse of the label format: clock-time labels contain ":" and are parsed as today at
        /// that time, "Yesterday" maps to midnight of the day before, and any other label is read
        /// as M/dd/yy. A label that cannot be parsed gives DateTime.MinValue.
        /// </summary>
        private DateTime GetDateTimeToDesiredGroupName(string DateDisplayString)
        {
            // Blank labels, such as the one produced for DateTime.MinValue, map back to
            // DateTime.MinValue.
            if (string.IsNullOrWhiteSpace(DateDisplayString))
            {
                return DateTime.MinValue;
            }
            string dateformat = "M'/'dd'/'yy";
            DateTime grpval=DateTime.MinValue;
            try
            {
                if (DateDisplayString.Contains(":"))
                {
                    try
                    {
                        // A failed parse is ignored, and the result stays DateTime.MinValue.
                        grpval = DateTime.Parse(DateDisplayString);
                    }
                    catch (Exception)
                    {

                    }
                }
                else if (DateDisplayString == "Yesterday")
                {
                   
                        grpval = DateTime.Now.Date.AddDays(-1);
                }
                else
                {
                    // A null format provider means the current culture; the quoted slashes still
                    // require / in the text.
                    grpval = DateTime.ParseExact(DateDisplayString, dateformat, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
            return grpval;
        }



        internal bool CanAddMessageToCurrentView(MessageViewModel newMessageViewModel)
        {
            if (newMessageViewModel != null)
            {
                // With nothing loaded, the method returns false. An incoming message then does not
                // create a page by itself.
                if (Messages.Count > 0)
                {
                    // Example: loaded messages span 10:00 to 12:00. A new one at 11:00 fits; one
                    // at 13:00 fits only when the pager is on its last page; one at 09:00 is
                    // skipped.
                    List<MessageViewModel> messages = Messages.OrderBy(x => x.Message.Date).ToList();
                    if(messages.Count > 0)
                    {
                        // A message is put into the loaded page only when its date falls inside
                        // the page's date span, or when it is at or after the newest loaded
                        // message and the pager is on its last page. Otherwise it belongs to a
                        // page not shown yet and is skipped.
                        if((newMessageViewModel.Message.Date >= messages[0].Message.Date) && (newMessageViewModel.Message.Date <= messages[messages.Count - 1].Message.Date))
                        {
                            return true;
                        }
                        if ((newMessageViewModel.Message.Date >= messages[messages.Count - 1].Message.Date) && Pager.IsLastPage)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        internal void AddMessage(MessageViewModel newMessageViewModel)
        {
            try
            {
                if (newMessageViewModel != null)
                {
                    bool IsPresent = false;
                    // Duplicates are decided by MessageViewModel.Equals; a duplicate is ignored
                    // without touching its selection state.
                    for (int i = Messages.Count - 1; i >= 0; i--)
                    {
                        if (Messages[i].Equals(newMessageViewModel))
                        {
                            IsPresent = true;
                            break;
                        }
                    }
                    if (!IsPresent)
                    {
                        // Messages that already have a server UID go through the date-window
                        // check. Locally composed messages, with both Id and UID at 0, are kept in
                        // SentMessages so each page reload can add them again.
                        if (newMessageViewModel.Message.UID != 0)
                        {
                            // Without a pager no page is loaded, so a server message is dropped
                            // from the view here. MessageAdded is not set on this path.
                            if (Pager == null)
                                return;
                            if (CanAddMessageToCurrentView(newMessageViewModel))
                            {
                                // Setting the flag before the insert lets the Add event place this
                                // message in MessagesView at once.
                                IsMessagesLoaded = true;
                                // New items go in at index 0. Display order comes from
                                // RefeshMessages and the date-sorted MessagesView, not from the
                                // position in Messages.
                                Messages.Insert(0, newMessageViewModel);
                            }


                            // MessageAdded makes the next LoadNextChunk/LoadPreviousChunk call
                            // reset paging instead of fetching a chunk, because the chunk offsets
                            // no longer match the stored messages.
                            MessageAdded = true;
                        }
                        else if (newMessageViewModel.Message.Id == 0)
                        {
                            // This branch takes messages with both UID and Id at 0. A message with
                            // UID 0 but a nonzero Id matches neither branch and is not inserted
                            // into Messages; only its selection state is set below.
                            SentMessages.Add(newMessageViewModel);
                            MessageAdded = true;
                            if (Pager == null)
                                return;
                            // A message the user just sent should be visible. If the last page is
                            // already showing, it is inserted directly. Otherwise the last page is
                            // requested and loaded at background priority, and the reload adds the
                            // pending message from SentMessages.
                            if (Pager.IsLastPage)
                            {
                                PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadLastPage;
                                // Set before the insert, so the Add event groups the message into
                                // MessagesView right away.
                                IsMessagesLoaded = true;
                                Messages.Insert(0, newMessageViewModel);
                            }
                            else
                            {
                                // Both branches ask for the last page; only this one fetches it,
                                // at background priority.
                                PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadLastPage;
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                    new Action(() =>
                                    {
                                        try
                                        {
                                            FetchPage();
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
                                        }
                                    }));
                            }
                        }

                        // A message added during edit mode gets the same selection state as the
                        // existing ones. A sent message still showing "Sending..." cannot be
                        // selected, and the others keep their selection when their Id is already
                        // in SelectedMessages.
                        if (IsEditMode == Visibility.Visible)
                        {
                            if (newMessageViewModel.Message.IsSentMessage)
                            {
                                if (newMessageViewModel.DisplayStatus == "Sending...")
                                {
                                    newMessageViewModel.IsSelectionEnabled = Visibility.Collapsed;
                                    newMessageViewModel.IsSelected = false;
                                }
                                else
                                {
                                    newMessageViewModel.IsSelectionEnabled = Visibility.Visible;
                                    if (SelectedMessages.Contains(newMessageViewModel.Message.Id))
                                    {
                                        newMessageViewModel.IsSelected = true;
                                    }
                                    else
                                        newMessageViewModel.IsSelected = false;
                                }
                            }
                            else
                            {
                                newMessageViewModel.IsSelectionEnabled = Visibility.Visible;
                                if (SelectedMessages.Contains(newMessageViewModel.Message.Id))
                                {
                                    newMessageViewModel.IsSelected = true;
                                }
                                else
                                    newMessageViewModel.IsSelected = false;
                            }
                        }
                        else
                        {
                            newMessageViewModel.IsSelectionEnabled = Visibility.Collapsed;
                            newMessageViewModel.IsSelected = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }

        internal void AddMessage(Message mes)
        {
            try
            {
                if (mes != null)
                {
                    // Records are de-duplicated by database Id before a view model is created. The
                    // overload that takes a view model de-duplicates again with Equals.
                    MessageViewModel mvmDB = Messages.Where(messvm => messvm.Message.Id == mes.Id).FirstOrDefault();
                    // A record whose Id is already loaded is ignored completely, including the
                    // last-message check.
                    if (mvmDB == null)
                    {

                        MessageViewModel newMessageViewModel = new MessageViewModel(mes);
                        newMessageViewModel.PropertyChanged += new PropertyChangedEventHandler(newVM_PropertyChanged);
                        newMessageViewModel.ConversationViewModel = this;
                        AddMessage(newMessageViewModel);
                        // HighestMessageID follows the largest UID seen. The message with that UID
                        // becomes LastMessage, and the conversation is saved on a background
                        // worker so the UI thread does not wait on storage. Because the test is
                        // <=, a message with the same UID also takes over.
                        if (Conversation.HighestMessageID <= mes.UID)
                        {
                            // Example: HighestMessageID 40 and a record with UID 41 make 41 the
                            // highest and this message LastMessage. With HighestMessageID 0, a
                            // record with UID 0 also passes. LastMessage is set even when
                            // AddMessage did not insert the message into the page.
                            Conversation.HighestMessageID = mes.UID;
                            newMessageViewModel.IsLastMessage = true;
                            LastMessage = newMessageViewModel;

                            BackgroundWorker saveCon = new BackgroundWorker();
                            saveCon.DoWork += new DoWorkEventHandler(SaveConversation);
                            saveCon.RunWorkerAsync(Conversation);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }

        /// <summary>
        /// Adds the message to the current message list
        /// </summary>
        /// <param name="newMessageViewModel"></param>
        internal void AddMessageFromPageLoader(MessageViewModel newMessageViewModel)
        {
            try
            {
                
                if (newMessageViewModel != null)
                {
                    bool IsPresent = false;
                    for (int i = Messages.Count - 1; i >= 0; i--)
                    {
                        if (Messages[i].Equals(newMessageViewModel))
                        {
                            IsPresent = true;
                            break;
                        }
                    }
                    if (!IsPresent)
                    {
                            // Page loads insert without the date-window check that AddMessage
                            // applies, because the pager has already chosen which records belong
                            // on the page.
                            Messages.Insert(0, newMessageViewModel);
                        // Selection state for page-loaded messages follows the same rules as in
                        // AddMessage.
                        if (IsEditMode == Visibility.Visible)
                        {
                            if (newMessageViewModel.Message.IsSentMessage)
                            {
                                if (newMessageViewModel.DisplayStatus == "Sending...")
                                {
                                    newMessageViewModel.IsSelectionEnabled = Visibility.Collapsed;
                                    newMessageViewModel.IsSelected = false;
                                }
                                else
                                {
                                    newMessageViewModel.IsSelectionEnabled = Visibility.Visible;
                                    if (SelectedMessages.Contains(newMessageViewModel.Message.Id))
                                    {
                                        newMessageViewModel.IsSelected = true;
                                    }
                                    else
                                        newMessageViewModel.IsSelected = false;
                                }
                            }
                            else
                            {
                                newMessageViewModel.IsSelectionEnabled = Visibility.Visible;
                                if (SelectedMessages.Contains(newMessageViewModel.Message.Id))
                                {
                                    newMessageViewModel.IsSelected = true;
                                }
                                else
                                    newMessageViewModel.IsSelected = false;
                            }
                        }
                        else
                        {
                            newMessageViewModel.IsSelectionEnabled = Visibility.Collapsed;
                            newMessageViewModel.IsSelected = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }
        /// <summary>
        /// Wraps a page record in a view model, adds it and returns it; returns null for a null
        /// record or an Id already loaded, which the chunk loaders use to count what they added.
        /// </summary>
        internal MessageViewModel AddMessageFromPageLoader(Message mes)
        {

            MessageViewModel newMessageViewModel = null;
            try
            {
                if (mes != null)
                {
                    MessageViewModel mvmDB = Messages.Where(messvm => messvm.Message.Id == mes.Id).FirstOrDefault();
                    if (mvmDB == null)
                    {
                        newMessageViewModel = new MessageViewModel(mes);
                        newMessageViewModel.PropertyChanged += new PropertyChangedEventHandler(newVM_PropertyChanged);
                        newMessageViewModel.ConversationViewModel = this;
                        AddMessageFromPageLoader(newMessageViewModel);
                        // The last-message flag accepts a match on UID or on local Id, because
                        // HighestMessageID holds a local Id when the newest message has no UID yet
                        // (see DeleteMessage).
                        if (mes.UID == Conversation.HighestMessageID)
                        {
                            newMessageViewModel.IsLastMessage = true;
                        }
                        else if (Conversation.HighestMessageID == mes.Id)
                        {
                            newMessageViewModel.IsLastMessage = true;
                        }
                        else
                        {
                            newMessageViewModel.IsLastMessage = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
            return newMessageViewModel;
        }

        /// <summary>
        /// The parameter is the message to look for, but the call goes ahead only when
        /// ShowInConversationMessageId is also positive.
        /// </summary>
        public void ScrollToMessage(int MessageId)
        {
            try
            {
                // Scrolling happens only in LoadPage mode with a target id. If the message is not
                // loaded, the page containing it is fetched first.
                if (PageLoadInfo == PageLoadInfo.LoadPage)
                {
                    if (ShowInConversationMessageId > 0)
                    {
                        MessageViewModel messagevm = Messages.Cast<MessageViewModel>().Where(mv => mv.Message.Id == MessageId).FirstOrDefault();
                        if (messagevm != null)
                        {
                            ShowInConversationMessageId = MessageId;
                            PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadPage;
                            IsScrollToMessage = true;
                        }
                        else
                        {
                            PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadPage;
                            // If a fetch is already running, FetchPage returns at once and this
                            // request is not repeated.
                            FetchPage();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        /// <summary>
        /// Locally composed messages that have no database Id yet or have just received one. Each
        /// page fetch adds them again; those with an Id are added one last time and removed.
        /// </summary>
        private List<MessageViewModel> SentMessages = new List<MessageViewModel>();
        /// <summary>
        /// Set when a message enters outside paging or after a partial multi-delete; the chunk
        /// loaders then reset paging, and ResetPagingInfo clears it.
        /// </summary>
        private bool MessageAdded;
        /// <summary>
        /// True while a page or chunk fetch is running; FetchPage and the chunk loaders return at
        /// once while it is set.
        /// </summary>
        private bool lockLoadPage;

        private PageLoadInfo _pageLoadInfo;

        /// <summary>
        /// How the next page fetch chooses its page. No notification is raised; FetchPage reads it
        /// when the fetch starts.
        /// </summary>
        public PageLoadInfo PageLoadInfo
        {
            get { return _pageLoadInfo; }
            set { _pageLoadInfo = value; }
        }


        private MessageViewModelPager _pager;
        /// <summary>
        /// Created by InitPager and dropped by DisposePager; null means no paging is active, and
        /// most load paths then do nothing.
        /// </summary>
        public MessageViewModelPager Pager
        {
            get { return _pager; }
        }

        /// <summary>
        /// Creates the pager once and chooses the first page mode. The first fetch itself starts
        /// from _pager_PropertyChanged when the pager reports Initialized.
        /// </summary>
        public void InitPager()
        {
            if (Pager == null)
            {
                // A fresh pager starts unlocked.
                lockLoadPage = false;
                // The pager works on the conversation's database Id.
                _pager = new MessageViewModelPager(Conversation.Id);
                // When the window is opened to show a particular message, the first load is the
                // page that contains it. Otherwise the first load is the last page, which holds
                // the newest messages.
                if (ShowInConversationMessageId > 0)
                {
                    PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadPage;
                }
                else
                {
                    PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadLastPage;
                }
                // Detaching first keeps the handler from being attached twice to the same pager.
                _pager.PropertyChanged -= new PropertyChangedEventHandler(_pager_PropertyChanged);
                _pager.PropertyChanged += new PropertyChangedEventHandler(_pager_PropertyChanged);
                // Marks messages as not loaded, so additions during the first fetch are not
                // grouped one by one.
                IsMessagesLoaded = false;
            }
        }

        public void DisposePager()
        {
            if (Pager != null)
            {
                // Dropping the pager also clears the loaded flag, so the next InitPager starts
                // from a clean state.
                _pager.PropertyChanged -= new PropertyChangedEventHandler(_pager_PropertyChanged);
                _pager = null;
                lockLoadPage = false;
                IsMessagesLoaded = false;
            }
        }
        private void _pager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Status":
                    if (Pager != null)
                    {
                        switch (Pager.Status)
                        {
                            case MessageViewModelPagerStatus.PageFetchComplete:
                                break;
                           
                            case MessageViewModelPagerStatus.PageFetching:
                                break;
                           
                            case MessageViewModelPagerStatus.PageFetchingError:
                                break;
                            case MessageViewModelPagerStatus.InitializingError:
                                ResetPagingInfo(false);
                                break;
                            
                            // Initialized starts the first fetch with the current PageLoadInfo. An
                            // initializing error resets paging, which clears the busy flags when
                            // the pager is not idle.
                            case MessageViewModelPagerStatus.Initialized:
                                FetchPage();
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Worker side of FetchPage. The argument holds the load mode and the target message id
        /// captured when the fetch started. Any other mode leaves the result null, and the
        /// completion handler then only releases lockLoadPage.
        /// </summary>
        private void FetchPageworker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument != null)
                {
                    object[] objs = (object[])e.Argument;
                    PageLoadInfo plinfo = (PageLoadInfo)objs[0];
                    int sower = (int)objs[1];
                    if (Pager == null)
                        return;
                    // LoadPage fetches the page that contains the message id given in the
                    // argument. None fetches the pager's current page.
                    switch (plinfo)
                    {
                        case WinWELNEFENClient.ViewModels.PageLoadInfo.LoadFirstPage:
                            e.Result = Pager.FetchFirstPage();
                            break;
                        case WinWELNEFENClient.ViewModels.PageLoadInfo.None:
                            e.Result = Pager.FetchPage();
                            break;
                        case WinWELNEFENClient.ViewModels.PageLoadInfo.LoadLastPage:
                            e.Result = Pager.FetchLastPage();
                            break;
                        case WinWELNEFENClient.ViewModels.PageLoadInfo.LoadPage:
                            e.Result = Pager.FetchPage(sower);
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the result is an empty list, not null, so the completion handler
                // still clears the view and releases the busy flags.
                e.Result = new List<Message>();
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs on the UI thread after a page fetch.
        /// </summary>
        private void FetchPageworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    List<Message> messages = (List<Message>)e.Result;
                    if (messages == null)
                    {
                        lockLoadPage = false;
                        IsBusyLoadingPage = false;
                        IsBusy = false;
                        return;
                    }
                    // A page fetch replaces the whole loaded window. Flow documents are released,
                    // and Messages, MessagesView and AllAttachments are cleared before the new
                    // records are added.
                    DisposeFlowDocs();
                    if (Messages != null)
                        Messages.Clear();
                    if (MessagesView != null)
                        MessagesView.Clear();
                    // Both loaded flags are cleared, so the Add events of the new records skip
                    // per-item grouping until RefeshMessages runs.
                    IsMessagesLoaded = false;
                    IsLast3MessagesLoaded = false;
                    if (AllAttachments != null)
                        AllAttachments.Clear();
                    List<MessageViewModel> checkList = new List<MessageViewModel>();
                    foreach (Message mes in messages)
                    {
                        if (mes != null && !mes.IsDeleting && mes.Status != MessageStatus.Incomplete)
                        {
                            // A record still downloading with no body is shown only if it already
                            // has attachments. Otherwise it would appear as an empty bubble.
                            if (mes.Status == MessageStatus.Downloading && string.IsNullOrEmpty(mes.Body))
                            {
                                List<Attachment> atts = QueryManager.GetAttachmentByMessageId(mes.Id);
                                if (atts.Count > 0)
                                {
                                    AddMessageFromPageLoader(mes);
                                }
                            }
                            else
                            {
                                AddMessageFromPageLoader(mes);
                            }
                        }
                    }

                    {
                        // count is taken before the loop, because confirmed messages are removed
                        // from SentMessages during it. A reload that brings no new records still
                        // refreshes the view when sent messages were pending.
                        int count = SentMessages.Count;
                        for (int i = SentMessages.Count - 1; i >= 0; i--)
                        {
                            MessageViewModel messageVM = SentMessages[i];
                            // A sent message that still has Id 0 stays in SentMessages and is
                            // added to every page load. Once the message has a database Id, it is
                            // added one last time and dropped from the list.
                            // RaisePropertyChanged("Attachment") makes the bubble re-read its
                            // attachment.
                            if (messageVM.Message.Id == 0)
                            {
                                AddMessageFromPageLoader(messageVM);
                            }
                            else
                            {
                                AddMessageFromPageLoader(messageVM);
                                SentMessages.Remove(messageVM);
                                messageVM.RaisePropertyChanged("Attachment");
                            }
                        }
                        // Set before RefeshMessages, so later single additions are grouped
                        // incrementally.
                        IsMessagesLoaded = true;
                        if (checkList.Count > 0 || messages.Count > 0 || count > 0)
                        {

                            RefeshMessages();

                        }
                        else
                        {
                            IsBusy = false;
                        }
                    }
                }
                // lockLoadPage is released on every exit path of the completion handler, including
                // the exception path, so later page requests are not blocked for good.
                lockLoadPage = false;
            }
            catch (Exception ex)
            {
                lockLoadPage = false;
                IsBusyLoadingPage = false;
                IsBusy = false;
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        public void FetchPage()
        {
            // lockLoadPage allows only one page or chunk fetch at a time. All access happens on
            // the UI thread: the flag is set before the worker starts and cleared in the
            // completion handlers.
            if (lockLoadPage)
            {
                return;
            }
            if (Pager != null)
            {
                try
                {
                    lockLoadPage = true;
                    IsBusyLoadingPage = true;
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(FetchPageworker_DoWork);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FetchPageworker_RunWorkerCompleted);
                    // The load mode and the target message id are captured now and passed to the
                    // worker, so later changes to PageLoadInfo do not affect a fetch that is
                    // already running.
                    object[] paramsAndResult = new object[] { PageLoadInfo, ShowInConversationMessageId };
                    worker.RunWorkerAsync(paramsAndResult);
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                    lockLoadPage = false;
                    IsBusy = false;
                    IsBusyLoadingPage = false;
                }
            }
        }

        /// <summary>
        /// Loads the next, newer chunk into the loaded window on a worker, or resets paging when a
        /// message was added outside paging. The lock is taken here; ResetPagingInfo releases it on
        /// both of its branches, and the completion handler releases it after a fetch.
        /// </summary>
        public void LoadNextChunk()
        {
            if (Pager != null)
            {
                try
                {
                    if (lockLoadPage)
                    {
                        return;
                    }
                    lockLoadPage = true;
                    // After a message was added outside paging, chunk offsets are stale. Paging is
                    // reset to start over instead of fetching the next chunk.
                    // ResetPagingInfo(false) keeps the view at the last page if it was there.
                    if (MessageAdded)
                    {
                        ResetPagingInfo(false);
                    }
                    else
                    {
                        IsBusy = true;
                        // While false, the chunk's additions are not grouped one by one; the
                        // completion handler rebuilds the view.
                        IsMessagesLoaded = false;
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += new DoWorkEventHandler(FetchNextChunk_DoWork);
                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FetchNextChunk_RunWorkerCompleted);
                        worker.RunWorkerAsync();
                    }
                }
                catch (Exception ex)
                {
                    lockLoadPage = false;
                    IsBusy = false;
                    Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                }
            }
        }
        /// <summary>
        /// Mirror of LoadNextChunk for the previous, older chunk.
        /// </summary>
        public void LoadPreviousChunk()
        {
            if (Pager != null)
            {
                try
                {
                    if (lockLoadPage)
                    {
                        return;
                    }
                    lockLoadPage = true;
                    // When scrolling toward older messages, isScrolltoTop is true, so a reset does
                    // not jump back to the last page.
                    if (MessageAdded)
                    {
                        ResetPagingInfo(true);
                    }
                    else
                    {
                        IsBusy = true;
                        IsMessagesLoaded = false;
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += new DoWorkEventHandler(FetchPrevChunk_DoWork);
                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FetchPrevChunk_RunWorkerCompleted);
                        worker.RunWorkerAsync();
                    }
                }
                catch (Exception ex)
                {
                    lockLoadPage = false;
                    IsBusy = false;
                    Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                }
            }
        }
        public void ResetPagingInfo(bool isScrolltoTop)
        {
            try
            {
                if (Pager == null)
                    return;
                // A reset only happens when the pager is idle (Initialized or PageFetchComplete).
                // Otherwise the busy flags and the lock are cleared, so the UI is not left
                // waiting.
                if (Pager.Status == MessageViewModelPagerStatus.Initialized || Pager.Status == MessageViewModelPagerStatus.PageFetchComplete)
                {
                    IsBusyLoadingPage = true;
                    lockLoadPage = false;
                    // Example: on the last page and called from LoadNextChunk, the reset reloads
                    // the last page; called from LoadPreviousChunk, the current mode is kept.
                    if (Pager.IsLastPage && !isScrolltoTop)
                    {
                        PageLoadInfo = WinWELNEFENClient.ViewModels.PageLoadInfo.LoadLastPage;

                    }
                    // Pager.ResetPagingInfo is expected to re-initialize the pager and raise
                    // Status Initialized, which leads to FetchPage through _pager_PropertyChanged.
                    Pager.ResetPagingInfo();
                    IsMessagesLoaded = false;
                    // MessageAdded is cleared only on this idle branch; a reset of a busy pager
                    // leaves it set for the next chunk request.
                    MessageAdded = false;
                }
                else
                {
                    lockLoadPage = false;
                    IsBusy = false;
                    IsBusyLoadingPage = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message));
            }
        }

        /// <summary>
        /// Exceptions produce an empty list, so the completion handler still runs its normal path
        /// and rebuilds the view.
        /// </summary>
        private void FetchNextChunk_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = Pager.FetchNextChunk();
            }
            catch (Exception ex)
            {
                e.Result = new List<Message>();
                Logger.Log(new LogEntry(ex.Message));
            }
        }

        /// <summary>
        /// Merges a newer chunk into Messages and trims the oldest messages, so the window keeps
        /// its size.
        /// </summary>
        private void FetchNextChunk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    List<Message> messages = (List<Message>)e.Result;
                    if (messages == null)
                    {
                        IsBusy = false;
                        lockLoadPage = false;
                        return;
                    }

                    List<MessageViewModel> checkList = new List<MessageViewModel>();
                    foreach (Message mes in messages)
                    {
                        if (mes != null && !mes.IsDeleting && mes.Status != MessageStatus.Incomplete)
                        {
                            if (mes.Status == MessageStatus.Downloading && string.IsNullOrEmpty(mes.Body))
                            {
                                List<Attachment> atts = QueryManager.GetAttachmentByMessageId(mes.Id);
                                if (atts.Count > 0)
                                {
                                    MessageViewModel messageVM = AddMessageFromPageLoader(mes);
                                    if (messageVM != null)
                                        checkList.Add(messageVM);
                                }
                            }
                            else
                            {
                                MessageViewModel messageVM = AddMessageFromPageLoader(mes);
                                if (messageVM != null)
                                    checkList.Add(messageVM);
                            }
                        }
                    }
                    // The loaded window keeps a fixed size. After newer messages are appended, the
                    // same number of the oldest messages is removed from Messages.
                    if (checkList.Count > 0)
                    {
                        // Example: 30 loaded messages and a chunk of 10 new ones give 40; the 10
                        // oldest by date are removed, leaving 30.
                        List<MessageViewModel> checkLists = Messages.Cast<MessageViewModel>().Select(mvm => mvm).OrderBy(x => x.Message.Date).ToList();
                        int index = 0;
                        // The CollectionChanged handler is detached while trimming, so the
                        // removals do not run RefeshDeletedMessages for every item. The full
                        // RefeshMessages below rebuilds the view once instead.
                        _messages.CollectionChanged -= new NotifyCollectionChangedEventHandler(_messages_CollectionChanged);
                        for (int iterator = 0; iterator <= checkLists.Count - 1; iterator++)
                        {
                            index++;
                            MessageViewModel newMessageViewModel = checkLists[iterator];
                            // The flow document of each trimmed message is released before it
                            // leaves the collection.
                            newMessageViewModel.Document = null;
                            Messages.Remove(newMessageViewModel);
                            // index counts removals; the loop stops after as many removals as
                            // messages were added.
                            if (index == checkList.Count)
                                break;
                        }
                        // Reattached right after the trim, so later removals clean the view again.
                        _messages.CollectionChanged += new NotifyCollectionChangedEventHandler(_messages_CollectionChanged);

                    }
                    IsMessagesLoaded = true;
                    // Unlike the previous-chunk handler, this rebuilds the view even when the
                    // chunk was empty.
                    RefeshMessages();
                }
                else
                {
                    IsBusy = false;
                }
                lockLoadPage = false;
            }
            catch (Exception ex)
            {
                lockLoadPage = false;
                Logger.Log(new LogEntry(ex.Message));
            }
        }

        private void FetchPrevChunk_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = Pager.FetchPrevChunk();
            }
            catch (Exception ex)
            {
                e.Result = new List<Message>();
                Logger.Log(new LogEntry(ex.Message));
            }
        }

        /// <summary>
        /// Merges an older chunk and trims the newest messages by the same count.
        /// </summary>
        private void FetchPrevChunk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    List<Message> messages = (List<Message>)e.Result;
                    if (messages == null)
                    {
                        IsBusy = false;
                        lockLoadPage = false;
                        return;
                    }
                    List<MessageViewModel> checkList = new List<MessageViewModel>();
                    foreach (Message mes in messages)
                    {
                        if (mes != null && !mes.IsDeleting && mes.Status != MessageStatus.Incomplete)
                        {
                            if (mes.Status == MessageStatus.Downloading && string.IsNullOrEmpty(mes.Body))
                            {
                                List<Attachment> atts = QueryManager.GetAttachmentByMessageId(mes.Id);
                                if (atts.Count > 0)
                                {
                                    MessageViewModel messageVM = AddMessageFromPageLoader(mes);
                                    if (messageVM != null)
                                        checkList.Add(messageVM);
                                }
                            }
                            else
                            {
                                MessageViewModel messageVM = AddMessageFromPageLoader(mes);
                                if (messageVM != null)
                                    checkList.Add(messageVM);
                            }
                        }
                    }
                    // Mirror of the next-chunk trim: after older messages are added, the same
                    // number of the newest messages is removed, starting from the end of the date
                    // order.
                    if (checkList.Count > 0)
                    {
                        List<MessageViewModel> checkLists = Messages.Cast<MessageViewModel>().Select(mvm => mvm).OrderBy(x => x.Message.Date).ToList();
                        int index = 0;
                        _messages.CollectionChanged -= new NotifyCollectionChangedEventHandler(_messages_CollectionChanged);
                        // Walking from the end of the date order removes the newest messages
                        // first.
                        for (int iterator = checkLists.Count - 1; iterator >= 0; iterator--)
                        {
                            index++;
                            MessageViewModel newMessageViewModel = checkLists[iterator];
                            newMessageViewModel.Document = null;
                            Messages.Remove(newMessageViewModel);
                            if (index == checkList.Count)
                                break;
                        }
                        // Removing the handler before adding it again makes sure exactly one
                        // subscription remains.
                        _messages.CollectionChanged -= new NotifyCollectionChangedEventHandler(_messages_CollectionChanged);
                        _messages.CollectionChanged += new NotifyCollectionChangedEventHandler(_messages_CollectionChanged);

                    }
                    IsMessagesLoaded = true;
                    // An empty chunk skips the rebuild and only clears IsBusy.
                    if (checkList.Count > 0 || messages.Count > 0)
                        RefeshMessages();
                    else
                    {
                        IsBusy = false;
                    }
                }
                else
                {
                    IsBusy = false;
                }
                lockLoadPage = false;
            }
            catch (Exception ex)
            {
                lockLoadPage = false;
                Logger.Log(new LogEntry(ex.Message));
            }
        }

    }
}
