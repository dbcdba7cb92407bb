/*
 * Maintains the conversation list: ConversationViewModel rows shown through a sorted, filterable
 * ListCollectionView, plus the mode, selection, search and gallery state the view binds to.
 * IMAPAdapter conversation and message events are handed to BackgroundWorker threads. These read
 * stored data through QueryManager and post row and collection changes back through the
 * dispatcher. Each added row's PropertyChanged is watched, and its Command becomes this list's
 * Command or a delete or gallery toggle. Deleting removes the row first, then deletes from the
 * store and the server on a worker. A lazily built FlowDocument shows the auto-reply text with
 * emoticons as images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENClient.Helpers;
using WinWELNEFENClient.Views;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.IMAPCommunicationLayer;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon;
using System.Windows.Data;
using System.Collections;
using System.Windows.Threading;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;

namespace WinWELNEFENClient.ViewModels
{
    public partial class ConversationListViewModel : BaseViewModel
    {
        #region Member Varaiables
        /// <summary>
        /// Built by ConstructFlowDocument on the first read of Document. Nothing in this class sets
        /// it back to null, so a later change to the auto-reply text shows only if a caller assigns
        /// Document.
        /// </summary>
        private FlowDocument _document;
        /// <summary>
        /// Created on first read of ConversationViewModels. Rows are added through
        /// AddConversationViewModel and removed through RemoveConversation. The background workers
        /// in this class only read it with LINQ queries and post every add and remove through the
        /// dispatcher.
        /// </summary>
        private ObservableCollection<ConversationViewModel> _conversationViewModels;
        /// <summary>
        /// Holds the search text exactly as typed. MessageFilter trims and lowercases a copy, while
        /// RefreshAfterSearch hands this raw value to each row.
        /// </summary>
        private string _serachText;
        private Visibility _conversationListVisibility;
        private ListCollectionView _conversationsView;
        private ConversationViewModel _selectedConversation;
        /// <summary>
        /// Rebuilt from the rows' IsSelected flags each time a confirm command runs, and cleared
        /// again at the end of that command.
        /// </summary>
        private List<ConversationViewModel> _selectedConversations;
        private Visibility _isAutoReplyOn = Visibility.Collapsed;
        private ConversationListViewModelCommands _command;
        private ConversationListOperationMode _mode;
        private bool _isMediaGalleryOpen;
        /// <summary>
        /// Starts true. Entering Edit mode sets it false, and any change of Mode to a value other
        /// than Edit sets it true again.
        /// </summary>
        private bool _isMediaGalleryEnabled = true;
        /// <summary>
        /// Starts true and is set true again on every Mode change to a non-Edit value.
        /// OnSearchMessages sets it false while the list gallery or any row gallery is open;
        /// OnCancel sets it false while the list gallery is open.
        /// </summary>
        private bool _isInEditMode = true;
        /// <summary>
        /// Remembers the row whose own media gallery was last opened through
        /// Conversation_PropertyChanged, so a later toggle can tell whether the same row or a
        /// different one was clicked. Null means no row gallery is being tracked.
        /// </summary>
        private ConversationViewModel _previousSelectedConversation;

        /// <summary>
        /// Raised with this list as sender whenever any row added through AddConversationViewModel
        /// raises its own AttachmentDeleted.
        /// </summary>
        public event EventHandler<WinWELNEFENDataLibrary.Models.MessageEventArgs> AttachmentDeleted;
        #endregion

        /// <summary>
        /// Attaches the update handlers in the constructor. Nothing in this class detaches them, so
        /// they keep firing for as long as the event sources hold this instance.
        /// </summary>
        public ConversationListViewModel()
        {
            IMAPAdapter.ConversationUpdate += new EventHandler<FetchConversationEventArgs>(IMAPAdapter_ConversationUpdate);
            IMAPAdapter.MessageUpdate += new EventHandler<FetchMessageEventArgs>(IMAPAdapter_MessageUpdate);
            IMAPAdapter.MessageStausUpdated += new EventHandler<MessageEventAgrs>(IMAPAdapter_MessageStausUpdated);
            SenMessageHelper.Attachmentsaved += new EventHandler<MessageEventAgrs>(SenMessageHelper_Attachmentsaved);
        }

        /// <summary>
        /// Refreshes an attachment shown in an open conversation window after SenMessageHelper
        /// reports it saved. The row is found by an exact, case-sensitive ConversationId match,
        /// unlike the ToLower comparisons used elsewhere in this class; the message is found by its
        /// database Id. Closed windows and unknown conversations or messages are ignored. Any
        /// exception, including one from a null e or e.Message, is logged rather than thrown back
        /// to the event source.
        /// </summary>
        void SenMessageHelper_Attachmentsaved(object sender, MessageEventAgrs e)
        {
            try
            {
                
                ConversationViewModel convvm = ConversationViewModels.Cast<ConversationViewModel>().Where(convm => convm.Conversation.ConversationId == e.Message.ConversationId).FirstOrDefault();
                if (convvm == null)
                    return;

                if (convvm.IsWindowClosed == false)
                {
                    MessageViewModel msg = convvm.Messages.Cast<MessageViewModel>().Where(msvm => msvm.Message.Id == e.Message.Id).FirstOrDefault();
                    if(msg!=null)
                    {
                        try
                        {
                            // Reading Attachment inside the inner try means that an exception from
                            // that getter is logged and the notification below is skipped.
                            AttachmentViewModel attchm = msg.Attachment;

                            // Raising PropertyChanged for Attachment makes bindings on this
                            // message re-read the property. It runs on whichever thread raised
                            // Attachmentsaved, because it is not posted to the dispatcher.
                            msg.RaisePropertyChanged("Attachment");
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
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
        /// Copies a new message status onto the matching message in an open conversation window.
        /// The row comes from SharedDataService.GetConversation rather than from this list, and
        /// SingleOrDefault expects at most one message per Id. Null arguments, unknown
        /// conversations, closed windows and unknown messages all return without any change.
        /// </summary>
        void IMAPAdapter_MessageStausUpdated(object sender, MessageEventAgrs e)
        {
            if (e == null)
                return;
            if (e.Message == null)
                return;

            ConversationViewModel conversationViewModel = SharedDataService.GetConversation(e.Message.ConversationId);
            if (conversationViewModel == null)
                return;
            if (conversationViewModel.IsWindowClosed == false)
            {

                MessageViewModel message = conversationViewModel.Messages.Cast<MessageViewModel>().Where(messvm => messvm.Message.Id == e.Message.Id).SingleOrDefault();
                if (message == null)
                    return;
                // The status is written on the dispatcher thread at DataBind priority, after this
                // handler has returned, so the bound Message object is changed on that thread
                // rather than on the event's thread.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    try
                    {
                        message.Message.Status = e.Message.Status;
                    }
                    catch (Exception ex)
                    {
                        WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
                    }

                }));
            }
        }

       

        /// <summary>
        /// Raises change notifications for the banner's visibility and text so that bindings
        /// re-read the messaging settings. It does not rebuild Document, which keeps the
        /// FlowDocument built on its first read.
        /// </summary>
        public void updateAutoReply()
        {
            RaisePropertyChanged(() => IsAutoReplyOn);
            RaisePropertyChanged(() => AutoReplyMessage);
        }
        #region Properties

        public FlowDocument Document
        {

            // The first read builds the document. ConstructFlowDocument assigns _document even
            // when building the auto-reply paragraph throws, so a failure there still leaves an
            // empty document rather than null.
            get
            {
                if (_document == null)
                    ConstructFlowDocument();
                return _document;
            }
            set
            {
                _document = value;
            }
        }

        public ObservableCollection<ConversationViewModel> ConversationViewModels
        {
            get
            {
                if (_conversationViewModels == null)
                {
                    _conversationViewModels = new ObservableCollection<ConversationViewModel>();
                }
                return _conversationViewModels;
            }
            // Replacing the collection raises a change notification. ConversationsView, however,
            // keeps the default view it made of whichever collection was read first, so sorting
            // and filtering stay on that earlier collection.
            set
            {
                _conversationViewModels = value;

                RaisePropertyChanged(() => ConversationViewModels);
            }
        }

        public string AutoReplyMessage
        {
            get
            {
                // Reads the auto-reply text from the messaging settings through SharedDataService
                // on every access. Null and empty both come back as an empty string, so callers
                // never see null.
                if (!String.IsNullOrEmpty(SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.AutoReplyTxtMsg))
                    return SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.AutoReplyTxtMsg;
                return string.Empty;
            }
            // no need for the setter here because AutoReply gets the setter from Settings tab.
        }
        public Visibility IsAutoReplyOn
        {
            get
            {
                // Visible only when auto-reply is switched on and its text is not empty. For
                // example, auto-reply switched on with empty text gives Collapsed.
                if (SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.IsAutoReplyOn && !String.IsNullOrEmpty(SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.AutoReplyTxtMsg))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public string SearchText
        {
            get
            {

                return _serachText;
            }
            set
            {
                // The search is applied from here only when the text becomes null, empty or
                // whitespace, which clears the filter at once; non-blank text waits for
                // SearchMessagesCommand. Typing "ann" changes nothing until that command runs,
                // while clearing the box restores every row.
                _serachText = value;
                RaisePropertyChanged(() => SearchText);
                if (string.IsNullOrWhiteSpace(_serachText))
                {
                    OnSearchMessages();
                }
            }
        }
        public Visibility ConversationListVisibility
        {
            get { return _conversationListVisibility; }
            set
            {
                // ConversationListVisibilityMessage depends on the view's row count, so it is
                // announced again together with the visibility.
                _conversationListVisibility = value;
                RaisePropertyChanged(() => ConversationListVisibility);
                RaisePropertyChanged(() => ConversationListVisibilityMessage);
            }
        }
        public string ConversationListVisibilityMessage
        {
            get
            {
                // Picks the empty-list text. An empty view with blank search text gives "No
                // conversation yet". Any other case, such as a search for "bob" that leaves no
                // rows, gives "No matching results found". The setter ignores assigned values.
                if (ConversationsView.Count == 0 && string.IsNullOrWhiteSpace(SearchText))
                    return "No conversation yet";
                else
                    return "No matching results found";
            }
            set
            { }
        }

        public ListCollectionView ConversationsView
        {
            get
            {
                // Built on first read over the default view of ConversationViewModels, which for
                // an ObservableCollection is a ListCollectionView. CustomSort orders the rows with
                // ConversationSorter, OnSearchMessages sets or clears Filter, and each Refresh
                // applies both again.
                if (_conversationsView == null)
                {
                    _conversationsView = CollectionViewSource.GetDefaultView(ConversationViewModels) as ListCollectionView;
                    _conversationsView.CustomSort = new ConversationSorter();
                }
                return _conversationsView;
            }
        }
        public ConversationViewModel SelectedConversation
        {
            get
            {
                return _selectedConversation;
            }
            set
            {
                _selectedConversation = value;
                RaisePropertyChanged(() => SelectedConversation);
            }
        }

        public List<ConversationViewModel> SelectedConversations
        {
            get
            {
                return _selectedConversations;
            }
            set
            {
                _selectedConversations = value;
                RaisePropertyChanged(() => SelectedConversations);

            }
        }

        /// <summary>
        /// Counted afresh on every read from the rows' IsSelected flags; for example, three
        /// selected rows give "3 Conversations Selected". Conversation_PropertyChanged announces it
        /// again whenever a row reports an IsSelected change.
        /// </summary>
        public string SelectedConversationsCount
        {
            get
            {
                int count = ConversationViewModels.Cast<ConversationViewModel>().Where(con => con.IsSelected).ToList().Count;
                return count + " Conversations Selected";
            }

        }

        public ConversationListViewModelCommands Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }

        public ConversationListOperationMode Mode
        {
            get
            {
                return _mode;
            }
            // Row updates run only when the mode actually changes, while the Mode notification at
            // the end is raised on every assignment. Entering Edit disables the media gallery
            // button and shows each row's selection box. Changing to any other mode turns edit
            // mode and the gallery back on, then clears and hides every row's selection, so going
            // from Edit straight to Search also drops the selection.
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    if (_mode == ConversationListOperationMode.Edit)
                    {
                        _isMediaGalleryEnabled = false;
                        RaisePropertyChanged(() => IsMediaGalleryEnabled);
                        foreach (ConversationViewModel copyconvViewItem in ConversationViewModels)
                        {
                            // Every current row shows its selection box; rows added later while in
                            // Edit mode get it from Add.
                            copyconvViewItem.IsSelectionEnabled = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // The field is written directly and announced through IsInEditModeEnabled
                        // below, which has the same effect as using its setter.
                        _isInEditMode = true;
                        _isMediaGalleryEnabled = true;
                        RaisePropertyChanged(() => IsInEditModeEnabled);
                        RaisePropertyChanged(() => IsMediaGalleryEnabled);
                        foreach (ConversationViewModel copyconvViewItem in ConversationViewModels)
                        {
                            // Clearing IsSelected on each row that announces the change makes
                            // Conversation_PropertyChanged raise a SelectedConversationsCount
                            // notification.
                            copyconvViewItem.IsSelected = false;
                            copyconvViewItem.IsSelectionEnabled = Visibility.Collapsed;
                        }
                    }

                }
                RaisePropertyChanged(() => Mode);
            }
        }

        public bool IsMediaGalleryOpen
        {
            get
            {
                return _isMediaGalleryOpen;
            }
            set
            {
                _isMediaGalleryOpen = value;
                RaisePropertyChanged(() => IsMediaGalleryOpen);
                // Assigning either value closes every row's own gallery, so this setter never
                // leaves the list-level gallery and the per-row galleries open together.
                foreach (ConversationViewModel con in ConversationViewModels)
                {
                    if (con.IsgalleryOpen)
                        con.IsgalleryOpen = false;
                }

            }
        }

        public bool IsMediaGalleryEnabled
        {
            get
            {
                return _isMediaGalleryEnabled;
            }
            set
            {
                _isMediaGalleryEnabled = value;
                RaisePropertyChanged(() => IsMediaGalleryEnabled);
            }
        }

        public bool IsInEditModeEnabled
        {
            get
            {
                return _isInEditMode;
            }
            set
            {
                _isInEditMode = value;
                RaisePropertyChanged(() => IsInEditModeEnabled);
            }
        }

        public ConversationViewModel PreviousSelectedConversation
        {
            get
            {
                return _previousSelectedConversation;
            }
            set
            {
                _previousSelectedConversation = value;
                RaisePropertyChanged(() => PreviousSelectedConversation);
            }
        }
        #endregion

        void IMAPAdapter_MessageUpdate(object sender, FetchMessageEventArgs e)
        {

            try
            {
                // Picks the work from the deleted flag. Live messages go to
                // UpdateMessgWorker_DoWork and deleted ones to deleteMessgWorker_DoWork, each on
                // its own BackgroundWorker, so the store reads stay off the thread that raised the
                // event.
                if (e.bDeleted == false)
                {
                    BackgroundWorker updateMessgWorker = new BackgroundWorker();
                    updateMessgWorker.DoWork += new DoWorkEventHandler(UpdateMessgWorker_DoWork);
                    // The slot order is a contract with UpdateMessgWorker_DoWork, which casts slot
                    // 0 to int, slot 1 to string and slot 2 to bool. Changing one side alone makes
                    // the casts throw inside the worker, where the exception is only logged.
                    object[] updatmsgParams = new object[3];
                    updatmsgParams[0] = e.uid;
                    updatmsgParams[1] = e.conversationID;
                    // The flag is true only for an urgent message not yet seen; an urgent message
                    // already seen, or an unseen normal one, gives false. The worker uses it to
                    // decide whether to flash a window.
                    if (e.priority == (int)enMessagePriority.Urgent && !e.bSeen)
                    {
                        updatmsgParams[2] = true;
                    }
                    else
                    {
                        updatmsgParams[2] = false;
                    }
                    updateMessgWorker.RunWorkerAsync(updatmsgParams);
                    Logger.Log(new LogEntry("Message update event handling Message uid: " + e.uid + " Conversation Id: " + e.conversationID));
                }
                else
                {
                    // Same slot layout as the update path, minus the flag.
                    // deleteMessgWorker_DoWork reads slot 0 as the int uid and slot 1 as the
                    // string conversation id.
                    object[] parameters = new object[2];
                    parameters[0] = e.uid;
                    parameters[1] = e.conversationID;
                    BackgroundWorker deleteMessgWorker = new BackgroundWorker();
                    deleteMessgWorker.DoWork += new DoWorkEventHandler(deleteMessgWorker_DoWork);
                    deleteMessgWorker.RunWorkerAsync(parameters);
                }

            }

            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Reflects a message deletion in the list. On the worker thread it finds the row by
        /// case-insensitive id and removes the message view model. If the deleted message was the
        /// row's LastMessage, it loads the newest remaining one from the store. After reloading the
        /// conversation it fills an empty LastMessage. When no messages remain, it selects the row
        /// and sets the row's Command to DeleteConversation, which Conversation_PropertyChanged
        /// turns into a full delete once the row announces it. All view changes are posted to the
        /// dispatcher.
        /// </summary>
        private void deleteMessgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument != null)
                {
                    object[] parameter = (object[])e.Argument;
                    string conversationID = (string)parameter[1];
                    int uid = (int)parameter[0];
                    ConversationViewModel newconVM = null;
                    // ToLower on both sides makes the match case-insensitive. A row or argument
                    // with a null id throws here, and the outer catch only logs it.
                    ConversationViewModel con = ConversationViewModels.Where(cv => cv.Conversation.ConversationId.ToLower() == conversationID.ToLower()).FirstOrDefault();
                    if (con != null)
                    {
                        newconVM = con;
                        MessageViewModel msg = newconVM.Messages.Where(mess => mess.Message.UID == uid).FirstOrDefault();
                        if (msg != null)
                        {
                            // RemoveMessageFromMainThread checks membership here on the worker
                            // thread but performs the removals later on the dispatcher.
                            RemoveMessageFromMainThread(msg);
                        }

                        // Only the deletion of the message currently shown as the row's
                        // LastMessage needs a replacement; other deletions leave LastMessage
                        // alone.
                        if (newconVM.LastMessage != null && newconVM.LastMessage.Message.UID == uid)
                        {
                            // The newest remaining message is read on the worker thread and
                            // installed on the dispatcher. For example, if UID 57 is deleted and
                            // the store now returns UID 55, LastMessage becomes 55; because
                            // HighestMessageID differs, it is set to 55 and Update is called.
                            Message mess = QueryManager.GetLastMessage(newconVM.Conversation.Id);
                            if (mess != null)
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                {
                                    try
                                    {
                                        newconVM.LastMessage = new MessageViewModel(mess);
                                        newconVM.LastMessage._conversationViewModel = newconVM;
                                        if (newconVM.Conversation.HighestMessageID != mess.UID)
                                        {
                                            newconVM.Conversation.HighestMessageID = mess.UID;
                                            newconVM.Conversation.Update();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                    }
                                }));
                            }
                        }
                        // Reload refreshes the conversation, including MessageCount, before the
                        // checks below. The actions posted above may not have run yet, so the
                        // LastMessage test below sees whatever is assigned at this moment.
                        newconVM.Conversation.Reload();
                        // Covers a row that has messages in the store but no LastMessage, loading
                        // the newest message the same way as above.
                        if (newconVM.LastMessage == null && newconVM.Conversation.MessageCount > 0)
                        {
                            Message mess = QueryManager.GetLastMessage(newconVM.Conversation.Id);
                            if (mess != null)
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                {
                                    try
                                    {
                                        newconVM.LastMessage = new MessageViewModel(mess);
                                        newconVM.LastMessage._conversationViewModel = newconVM;
                                        if (newconVM.Conversation.HighestMessageID != mess.UID)
                                        {
                                            newconVM.Conversation.HighestMessageID = mess.UID;
                                            newconVM.Conversation.Update();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                    }
                                }));
                            }
                        }
                        // Both counts must be zero: MessageCount from the reloaded conversation
                        // and the row's Messages collection. The removal posted by
                        // RemoveMessageFromMainThread may still be pending, so Messages can still
                        // hold the deleted message when this runs.
                        if (newconVM.Conversation.MessageCount == 0 && newconVM.Messages.Count <= 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                            {
                                try
                                {
                                    // Selects the row on the list held by the main view model
                                    // before setting its Command. Conversation_PropertyChanged
                                    // sets SelectedConversation from the sender again when it
                                    // handles the Command change.
                                    SharedDataService.GetWELNEFENMainViewModel().ConversationListViewModel.SelectedConversation = newconVM;
                                    newconVM.Command = ConversationViewModelCommands.DeleteConversation;
                               	}
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                }
                            }));
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Removes a message and its attachment from its row. Membership is checked on the calling
        /// thread, and each removal is posted separately at DataBind priority, attachment first, so
        /// both run in that order on the dispatcher. A null message does nothing; for a message
        /// without an attachment, only the message removal is posted.
        /// </summary>
        private void RemoveMessageFromMainThread(MessageViewModel msg)
        {
            try
            {
                if (msg != null)
                {
                    if (msg.Attachment != null)
                    {
                        if (msg.ConversationViewModel.AllAttachments.Contains(msg.Attachment))
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                            {
                                try
                                {
                                    msg.ConversationViewModel.AllAttachments.Remove(msg.Attachment);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                }
                            }));
                        }
                    }
                    if (msg.ConversationViewModel.Messages.Contains(msg))
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                        {
                            try
                            {
                                msg.ConversationViewModel.RemoveMessage(msg);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Brings one message from the store into the list. With no row yet, it builds one from a
        /// stored conversation that has messages, and adds the message too if this uid is the
        /// conversation's highest. With a row, when the uid is the highest or the row's window is
        /// open, a message not yet in the row is added, and one already present gets its changed
        /// fields copied from the store. For any other uid on a row whose window is closed, the
        /// main window flashes for a new urgent message once full sync has completed.
        /// </summary>
        private void UpdateMessgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument != null)
                {
                    object[] parameter = (object[])e.Argument;
                    string conversationID = (string)parameter[1];
                    // Slot 0 is the uid of the message that changed. It is named highestUID, but
                    // it is compared against the conversation's HighestMessageID below to see
                    // whether it is the newest.
                    int highestUID = (int)parameter[0];
                    bool isNewMessage = (bool)parameter[2];
                    ConversationViewModel newconVM = null;
                    ConversationViewModel con = ConversationViewModels.Where(cv => cv.Conversation.ConversationId.ToLower() == conversationID.ToLower()).FirstOrDefault();
                    if (con == null)
                    {
                        // No row yet, so the conversation is read from the store. An unknown id,
                        // or a conversation with no messages, ends the work without adding a row.
                        Conversation tbdConversation = QueryManager.GetConversationByConversationId(conversationID);
                        if (tbdConversation == null)
                            return;
                        if (tbdConversation.MessageCount != 0)
                        {
                            newconVM = new ConversationViewModel(tbdConversation);
                            // HighestMessageID is looked up as a UID, and the row is added only if
                            // that message exists. The add is posted at Background priority, lower
                            // than the DataBind priority of the AddMessage posted below, so the
                            // message can reach the row before the row reaches the list.
                            Message highestMsg = QueryManager.GetMessageByUId(tbdConversation.HighestMessageID);
                            if (highestMsg != null)
                            {
                                MessageViewModel messvm = new MessageViewModel(highestMsg);
                                messvm.ConversationViewModel = newconVM;
                                messvm.PropertyChanged += new PropertyChangedEventHandler(newconVM.newVM_PropertyChanged);
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    try
                                    {
                                        newconVM.LastMessage = messvm;
                                        Add(newconVM);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                                    }
                                }));
                            }



                            // Only the newest message is added to a freshly built row. For
                            // example, with HighestMessageID 120, an event for uid 118 adds the
                            // row but no message.
                            if (highestUID == newconVM.Conversation.HighestMessageID)
                            {
                                Message msg = QueryManager.GetMessageByUId(highestUID);



                                if (msg == null)
                                {
                                    return;
                                }

                                // Here the lookup uses the view model's Compare, while the
                                // existing-conversation path compares Message.Id. Both detect a
                                // message already present.
                                MessageViewModel Messquery = newconVM.Messages.Where(mess => mess.Compare(msg)).FirstOrDefault();

                                if (Messquery == null)
                                {
                                    if (msg != null)
                                    {
                                        // A message flagged IsDeleting is not turned into a view
                                        // model, so a message being deleted is not shown again.
                                        if (msg.IsDeleting)
                                        {
                                            return;
                                        }

                                        MessageViewModel newMessageViewModel = new MessageViewModel(msg);
                                        newMessageViewModel.ConversationViewModel = newconVM;
                                        newMessageViewModel.PropertyChanged += new PropertyChangedEventHandler(newconVM.newVM_PropertyChanged);
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                        {
                                            try
                                            {
                                                AddMessage(newMessageViewModel, newconVM);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(new LogEntry("In Message update AddMessage :" + ex.Message + ex.StackTrace));
                                            }
                                        }));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        newconVM = con;
                        // Work happens only for the conversation's newest message or for a row
                        // whose window is open. For example, uid 118 with HighestMessageID 120 and
                        // a closed window goes to the flash branch at the end instead.
                        if (highestUID == newconVM.Conversation.HighestMessageID || newconVM.IsWindowClosed == false)
                        {
                            if (highestUID == newconVM.Conversation.HighestMessageID)
                            {
                                newconVM.IsLast3MessagesLoaded = false;
                            }
                            Message msg = QueryManager.GetMessageByUId(highestUID);

                            if (msg == null)
                            {
                                return;
                            }

                            // Here an existing message is recognised by its database Id, so a
                            // stored message whose UID changed is still found and goes to the
                            // field-copy branch.
                            MessageViewModel Messquery = newconVM.Messages.Where(mess => mess.Message.Id == msg.Id).FirstOrDefault();



                            if (Messquery == null)
                            {
                                if (msg != null)
                                {
                                    if (msg.IsDeleting)
                                    {
                                        return;
                                    }

                                    Attachment tbdSavedAttachment = QueryManager.GetAttachmentByMessageUId(msg.UID).FirstOrDefault();
                                    // A new message for the row. The newest one becomes
                                    // LastMessage and is added; otherwise, with the window open,
                                    // the message is added and the window is marked read or
                                    // flashed.
                                    if (highestUID == newconVM.Conversation.HighestMessageID)
                                    {
                                        MessageViewModel newMessageViewModel = new MessageViewModel(msg);
                                        newMessageViewModel.ConversationViewModel = newconVM;
                                        // LastMessage is set here on the worker thread, before the
                                        // posted AddMessage runs. AddMessage sets it again,
                                        // because HighestMessageID is not above this message's
                                        // UID.
                                        newconVM.LastMessage = newMessageViewModel;
                                        newMessageViewModel.PropertyChanged += new PropertyChangedEventHandler(newconVM.newVM_PropertyChanged);
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                        {
                                            try
                                            {
                                                AddMessage(newMessageViewModel, newconVM);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(new LogEntry("In Message update AddMessage :" + ex.Message + ex.StackTrace));
                                            }
                                        }));
                                    }
                                    else if (newconVM.IsWindowClosed == false)
                                    {
                                        MessageViewModel newMessageViewModel = new MessageViewModel(msg);
                                        newMessageViewModel.ConversationViewModel = newconVM;
                                        newMessageViewModel.PropertyChanged += new PropertyChangedEventHandler(newconVM.newVM_PropertyChanged);
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                        {
                                            try
                                            {
                                                AddMessage(newMessageViewModel, newconVM);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(new LogEntry("In Message update AddMessage :" + ex.Message + ex.StackTrace));
                                            }
                                        }));
                                        if (newconVM.ConversationWindow != null)
                                        {
                                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                            {
                                                try
                                                {
                                                    // The window state is read on the dispatcher. A
                                                    // window that is not minimized is marked read at
                                                    // once. A minimized one is flashed only after full
                                                    // sync and only for a new urgent unseen message, so
                                                    // messages arriving before full sync completes never
                                                    // flash it.
                                                    if (newconVM.ConversationWindow.WindowState != System.Windows.WindowState.Minimized)
                                                    {
                                                        newconVM.MarkConversationRead();
                                                    }
                                                    else
                                                    {
                                                        if (newconVM.ConversationWindow.WindowState == System.Windows.WindowState.Minimized && SharedDataService.IsFullSyncCompleted == true)
                                                        {
                                                            if (isNewMessage == true)
                                                            {
                                                                WindowFlashHelper windowFlash = new WindowFlashHelper();
                                                                windowFlash.FashWindow(newconVM.ConversationWindow);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                                }
                                            }));
                                        }
                                    }
                                    else if (SharedDataService.IsFullSyncCompleted == true)
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                        {
                                            try
                                            {
                                                if (isNewMessage == true)
                                                {
                                                    foreach (Window win in Application.Current.Windows)
                                                    {
                                                        // The exact type is compared, so a subclass of
                                                        // WELNEFENMainView would not flash. Only the first
                                                        // instance found flashes.
                                                        if (win.GetType() == typeof(WELNEFENMainView))
                                                        {
                                                            WindowFlashHelper windowFlash = new WindowFlashHelper();
                                                            windowFlash.FashWindow(win);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                            }
                                        }));
                                    }
                                }
                            }
                            else if (newconVM.IsWindowClosed == false)
                            {
                                if (msg != null)
                                {

                                    // When the stored UID differs, every delivery status saved for
                                    // this message's Id is moved to the new UID first, and only
                                    // then does the view model's UID change. For example, UID 12
                                    // becoming 15 rewrites and saves each delivery status whose
                                    // MessageUID is not 15.
                                    if (Messquery.Message.UID != msg.UID)
                                    {
                                        Collection<DeliveryStatus> deliveryStatus = QueryManager.GetDeliveryStatusByMessageId(Messquery.Message.Id);
                                        if (deliveryStatus != null && deliveryStatus.Count > 0)
                                        {
                                            foreach (DeliveryStatus delStatus in deliveryStatus)
                                            {
                                                if (delStatus.MessageUID != msg.UID)
                                                {
                                                    delStatus.MessageUID = msg.UID;
                                                    if (delStatus != null)
                                                        delStatus.Save();
                                                }
                                            }
                                        }
                                        Messquery.Message.UID = msg.UID;
                                    }

                                    // A changed date is copied and the view refreshed on the
                                    // dispatcher, so ConversationSorter is applied again with the
                                    // new date.
                                    if (Messquery.Message.Date != msg.Date)
                                    {
                                        Messquery.Message.Date = msg.Date;
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                        {
                                            try
                                            {
                                                ConversationsView.Refresh();
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(new LogEntry("In Message update conversation view refresh :" + ex.Message + ex.StackTrace));
                                            }
                                        }));
                                    }


                                    // Each remaining field is copied only when it differs, so a
                                    // message whose values already match the store gets no
                                    // assignments at all.
                                    if (Messquery.Message.FailureCause != msg.FailureCause)
                                    {
                                        Messquery.Message.FailureCause = msg.FailureCause;
                                    }
                                    if (Messquery.Message.ErrorCode != msg.ErrorCode)
                                    {
                                        Messquery.Message.ErrorCode = msg.ErrorCode;
                                    }
                                    if (Messquery.Message.IsLocked != msg.IsLocked)
                                    {
                                        Messquery.Message.IsLocked = msg.IsLocked;
                                    }
                                    if (Messquery.Message.IsRead != msg.IsRead)
                                    {
                                        Messquery.Message.IsRead = msg.IsRead; ;
                                    }
                                    if (Messquery.Message.IsReadReportRequested != msg.IsReadReportRequested)
                                    {
                                        Messquery.Message.IsReadReportRequested = msg.IsReadReportRequested;
                                    }
                                    if (Messquery.Message.Priority != msg.Priority)
                                    {
                                        Messquery.Message.Priority = msg.Priority;
                                    }

                                    if (Messquery.Message.Status != msg.Status)
                                    {
                                        Messquery.Message.Status = msg.Status;
                                    }
                                    if (Messquery.Message.Size != msg.Size)
                                    {
                                        Messquery.Message.Size = msg.Size;
                                    }
                                    if (Messquery.Message.StorageLocation != msg.StorageLocation)
                                    {
                                        Messquery.Message.StorageLocation = msg.StorageLocation;
                                    }
                                    if (Messquery.Message.Subject != msg.Subject)
                                    {
                                        Messquery.Message.Subject = msg.Subject;
                                    }

                                    if (Messquery.Message.SubjectContent != msg.SubjectContent)
                                    {
                                        Messquery.Message.SubjectContent = msg.SubjectContent;
                                    }
                                    if (Messquery.Message.Type != msg.Type)
                                    {
                                        Messquery.Message.Type = msg.Type;
                                    }

                                    if (Messquery.Message.WELNEFENMessageId != msg.WELNEFENMessageId)
                                    {
                                        Messquery.Message.WELNEFENMessageId = msg.WELNEFENMessageId;
                                    }

                                    // A message whose UID is above the stored HighestMessageID
                                    // becomes the row's newest. HighestMessageID and LastMessage
                                    // are updated, and the conversation is saved on another
                                    // worker. For example, HighestMessageID 90 and UID 95 give
                                    // HighestMessageID 95.
                                    if (newconVM.Conversation.HighestMessageID < msg.UID)
                                    {
                                        if (newconVM.Conversation.HighestMessageID != msg.UID)
                                        {
                                            newconVM.Conversation.HighestMessageID = msg.UID;
                                        }
                                        if (newconVM.LastMessage != Messquery)
                                        {
                                            newconVM.LastMessage = Messquery;
                                        }
                                        BackgroundWorker worker = new BackgroundWorker();
                                        worker.DoWork += new DoWorkEventHandler(SaveConversation);
                                        worker.RunWorkerAsync(newconVM.Conversation);
                                    }
                                }
                                else if (newconVM.IsWindowClosed == false || newconVM.Conversation.HighestMessageID == highestUID)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                                    {
                                        try
                                        {
                                            RemoveMessageFromMainThread(Messquery);
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Log(new LogEntry("In Message update RemoveMessage :" + ex.Message + ex.StackTrace));
                                        }
                                    }));
                                    newconVM.IsLast3MessagesLoaded = false;
                                }
                            }

                        }
                        else if (newconVM.IsWindowClosed && SharedDataService.IsFullSyncCompleted)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                            {
                                try
                                {
                                    if (isNewMessage == true)
                                    {
                                        foreach (Window win in Application.Current.Windows)
                                        {
                                            if (win.GetType() == typeof(WELNEFENMainView))
                                            {
                                                WindowFlashHelper windowFlash = new WindowFlashHelper();
                                                windowFlash.FashWindow(win);
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                                }
                            }));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Adds a message to a row and advances the row's newest message. Callers post it through
        /// the dispatcher because it changes bound collections. A UID equal to HighestMessageID
        /// also counts: with HighestMessageID 100, UID 100 becomes LastMessage, while UID 99 is
        /// added without changing it. Null arguments do nothing.
        /// </summary>
        private void AddMessage(MessageViewModel msg, ConversationViewModel con)
        {
            try
            {
                if (con != null)
                {
                    if (msg != null)
                    {
                        con.AddMessage(msg);
                        if (con.Conversation.HighestMessageID <= msg.Message.UID)
                        {
                            con.LastMessage = msg;
                            con.Conversation.HighestMessageID = msg.Message.UID;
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
        /// Saves the Conversation passed as the worker argument. Exceptions from Save are logged,
        /// and the in-memory values stay as they were set.
        /// </summary>
        private void SaveConversation(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument != null)
                {
                    Conversation con = (Conversation)e.Argument;
                    con.Save();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Hands a conversation-level update to UpdateconWorker_DoWork on a BackgroundWorker. The
        /// slots must match the worker's casts: slot 0 is the string conversation id, slot 1 the
        /// int highest uid and slot 2 the int unread count.
        /// </summary>
        void IMAPAdapter_ConversationUpdate(object sender, FetchConversationEventArgs e)
        {
            try
            {
                BackgroundWorker updateconWorker = new BackgroundWorker();
                updateconWorker.DoWork += new DoWorkEventHandler(UpdateconWorker_DoWork);
                object[] upConParams = new object[3];
                upConParams[0] = e.conversationID;
                upConParams[1] = e.highestUid;
                upConParams[2] = e.unreadCount;
                updateconWorker.RunWorkerAsync(upConParams);


                Logger.Log(new LogEntry("Conversation update event handling Highest Message uid: " + e.highestUid + " Conversation Id: " + e.conversationID + " UnreadCount :" + e.unreadCount));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Applies a conversation-level update. For a row already listed, it installs a newer
        /// highest message as LastMessage, copies the unread count and marks the conversation read
        /// when its window is open. For a conversation not yet listed, it builds a row from the
        /// store if the conversation has messages and is not being deleted. That row is added even
        /// if its highest message cannot be found. Row and collection changes are posted at
        /// Background priority.
        /// </summary>
        private void UpdateconWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument == null)
                {
                    return;
                }
                object[] parameter = (object[])e.Argument;

                if (parameter == null)
                {
                    return;
                }
                // An empty array ends the work. A non-empty one with fewer than three slots throws
                // at the indexing below, and the outer catch logs it.
                if (parameter.Count() <= 0)
                {
                    return;
                }
                string conversationID = (string)parameter[0];
                int highestUID = (int)parameter[1];
                int unReadCount = (int)parameter[2];

                ConversationViewModel query = ConversationViewModels.Where(cv => conversationID.ToLower() == cv.Conversation.ConversationId.ToLower()).FirstOrDefault();

                try
                {
                    if (query != null)
                    {
                        // Only a strictly higher uid counts. A stored 50 and an event of 50 change
                        // nothing, while an event of 52 loads UID 52 from the store.
                        if (query.Conversation.HighestMessageID < highestUID)
                        {
                            Message msg = QueryManager.GetMessageByUId(highestUID);

                            if (msg != null)
                            {

                                MessageViewModel messvm = new MessageViewModel(msg);
                                messvm.ConversationViewModel = query;
                                messvm.PropertyChanged += new PropertyChangedEventHandler(query.newVM_PropertyChanged);
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    try
                                    {
                                        // HighestMessageID changes only when this posted action
                                        // runs. Until then, a second update for the same
                                        // conversation still compares against the old value and
                                        // loads the message again.
                                        messvm.ConversationViewModel.Conversation.HighestMessageID = highestUID;
                                        query.LastMessage = messvm;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                                    }
                                }));

                            }
                        }

                        if (query.Conversation.UnReadMessageCount != unReadCount)
                        {
                            query.Conversation.UnReadMessageCount = unReadCount;
                        }
                        // An open window marks the conversation read right after the unread count
                        // is copied, on this worker thread.
                        if (query.IsWindowClosed == false)
                        {
                            query.MarkConversationRead();
                        }
                    }
                    else
                    {
                        // The row is not listed yet, so the store decides. A conversation with no
                        // messages, or one flagged IsDeleting, is skipped, so a conversation being
                        // deleted is not brought back.
                        Conversation tbdConversation = QueryManager.GetConversationByConversationId(conversationID);
                        if (tbdConversation != null)
                        {
                            if (tbdConversation.MessageCount != 0 && tbdConversation.IsDeleting == false)
                            {
                                ConversationViewModel model = new ConversationViewModel(tbdConversation);
                                Message msg = QueryManager.GetMessageByUId(tbdConversation.HighestMessageID);
                                MessageViewModel messvm = null;
                                if (msg != null)
                                {

                                    messvm = new MessageViewModel(msg);
                                    messvm.ConversationViewModel = model;
                                    messvm.PropertyChanged += new PropertyChangedEventHandler(model.newVM_PropertyChanged);

                                }
                                // The row is added even when the highest message was not found,
                                // leaving LastMessage null. The message-update path, by contrast,
                                // adds a new row only when that message exists.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    try
                                    {
                                        model.LastMessage = messvm;
                                        Add(model);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                                    }
                                }));
                                if (model.Conversation.IsDeleting == true)
                                {
                                    CommandManager.SetConversationDeleteFlag(model.Conversation.Id, false);
                                }
                            }
                        }
                        else if (query != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                try
                                {
                                    Remove(query);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                                }
                            }));
                        }

                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                }
            }

            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Removing through this method is a full delete: DeleteConversation also removes the
        /// conversation from the store and the server, not only from the list.
        /// </summary>
        private void Remove(ConversationViewModel model)
        {
            try
            {
                if (model != null)
                {
                    DeleteConversation(model);

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Adds a conversation row and listens to it; RemoveConversation undoes the first.
        /// </summary>
        private void AddConversationViewModel(ConversationViewModel model)
        {
            model.PropertyChanged += new PropertyChangedEventHandler(this.Conversation_PropertyChanged);
            model.AttachmentDeleted += newViewModel_AttachmentDeleted;
            ConversationViewModels.Add(model);
            // Every add makes the list visible, so the first row after an empty list brings it
            // back.
            ConversationListVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Passes the row's event arguments through unchanged, with this list as sender.
        /// </summary>
        private void newViewModel_AttachmentDeleted(object sender, WinWELNEFENDataLibrary.Models.MessageEventArgs e)
        {
            AttachmentDeleted(this, e);
        }

        /// <summary>
        /// Takes a row out of the list. It hides the list when the list becomes empty, stops
        /// listening to the row, asks for the row's gallery to be hidden, closes its open window,
        /// and applies sort and filter again. A null row, or one not in the list, does nothing.
        /// Exceptions go to ExceptionHandler at medium priority rather than only to the log.
        /// </summary>
        private void RemoveConversation(ConversationViewModel conversationToBeRemoved)
        {
            try
            {
                if (conversationToBeRemoved == null)
                    return;

                if (ConversationViewModels.Contains(conversationToBeRemoved))
                {
                    ConversationViewModels.Remove(conversationToBeRemoved);
                    if (ConversationViewModels.Count <= 0)
                    {
                        ConversationListVisibility = Visibility.Collapsed;
                    }
                    // Removing a newly created delegate works because delegates compare equal by
                    // target and method.
                    conversationToBeRemoved.PropertyChanged -= new PropertyChangedEventHandler(this.Conversation_PropertyChanged);

                    // Setting Command lets whatever observes this list hide a gallery that
                    // belonged to the removed row.
                    if (conversationToBeRemoved.IsgalleryOpen)
                    {
                        Command = ConversationListViewModelCommands.HideMediaGalleryFromConversationList;
                    }
                    // A row whose window is open has that window closed, so no window remains for
                    // a row that has left the list.
                    if (conversationToBeRemoved.IsWindowClosed == false)
                    {
                        conversationToBeRemoved.ConversationWindow.Close();
                    }

                    ConversationsView.Refresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, ex.Message, ExceptionPriority.Medium);
            }
        }

        /// <summary>
        /// Schedules the store and server delete on a worker and returns at once; the caller has
        /// already removed the list row.
        /// </summary>
        private void DeleteConversationFromServerandDB(Conversation conversation)
        {
            try
            {
                if (conversation == null)
                    return;

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(deleteWorker_DoWork);
                worker.RunWorkerAsync(conversation);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Deletes a conversation from the store, then from the server. The store delete is tried
        /// twice, and the server delete runs whatever the store result. A server result other than
        /// Success saves a DeleteConversation Event with RetryCount 0. Any exception sets the
        /// conversation's delete flag and saves such an Event.
        /// </summary>
        private void deleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument == null)
                return;

            Conversation conversation = (Conversation)e.Argument;


            if (conversation == null)
                return;

            try
            {

                // A first-attempt success is only logged. A success on the second attempt also
                // sets the conversation's delete flag to true before logging.
                bool isDeleted = CommandManager.DeleteConversation(conversation);
                if (isDeleted)
                {
                    Logger.Log(new LogEntry("Conversation Deleted : ID " + conversation.ConversationId));
                }
                else
                {
                    isDeleted = CommandManager.DeleteConversation(conversation);
                    if (!isDeleted)
                    {
                        Logger.Log(new LogEntry("Unable to delete Conversation of ID : " + conversation.ConversationId));
                    }
                    else
                    {
                        CommandManager.SetConversationDeleteFlag(conversation.Id, true);
                        Logger.Log(new LogEntry("Successfully deleted Conversation of ID : " + conversation.ConversationId + " From DB."));
                    }
                }


                // The server is given the conversation id and its HighestMessageID, and the int
                // result is compared with ReturnCode.Success.
                int response = IMAPAdapter.DeleteConversation(conversation.ConversationId, conversation.HighestMessageID);

                if (response == (int)ReturnCode.Success)
                {
                    Logger.Log(new LogEntry("Successfully deleted Conversation of ID : " + conversation.ConversationId + " From Server."));
                }
                else
                {
                    // The saved Event records the conversation id, HighestMessageID as MessageId
                    // and the DeleteConversation action, with RetryCount starting at zero.
                    WinWELNEFENDataLibrary.Models.Event convEvent = new WinWELNEFENDataLibrary.Models.Event();

                    convEvent.ConversationId = conversation.ConversationId;
                    convEvent.MessageId = conversation.HighestMessageID;
                    convEvent.Action = EventAction.DeleteConversation;
                    convEvent.RetryCount = 0;

                    convEvent.Save();

                    Logger.Log(new LogEntry("Unable to delete Conversation from server and adding to event queue:  ID =  " + conversation.ConversationId));
                }
            }
            catch (Exception)
            {
                // Any exception from the store, the server or the Event save above lands here. The
                // delete flag is set and an Event is saved without setting RetryCount, so the
                // Event keeps its default. An exception thrown inside this block is not caught in
                // this method; it ends up in the BackgroundWorker's Error result rather than in
                // the log.
                CommandManager.SetConversationDeleteFlag(conversation.Id, true);
                WinWELNEFENDataLibrary.Models.Event convEvent = new WinWELNEFENDataLibrary.Models.Event();

                convEvent.ConversationId = conversation.ConversationId;
                convEvent.MessageId = conversation.HighestMessageID;
                convEvent.Action = EventAction.DeleteConversation;
                convEvent.Save();

                Logger.Log(new LogEntry("Unable to delete Conversation and adding to event queue:  ID =  " + conversation.ConversationId));

            }
        }

        /// <summary>
        /// Runs ReloadConversations on the worker thread. That method catches and logs its own
        /// exceptions, so this catch sees only what escapes it.
        /// </summary>
        private void loadConversationsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ReloadConversations();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ":" + ex.StackTrace));
            }
        }

        /// <summary>
        /// Raised from the worker's RunWorkerCompleted with null event data. The rows are added by
        /// actions that ReloadConversations posts to the dispatcher, so they are not guaranteed to
        /// be in the list when this fires.
        /// </summary>
        public event EventHandler LoadCompleted;

        private void loadConversationsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadCompleted(this, null);
        }

        /// <summary>
        /// Loads every stored conversation that has messages. Each row gets its newest message as
        /// LastMessage and is added through a DataBind-priority post. A null result hides the list
        /// and stops; an empty result hides it as well. Rows are appended without clearing or
        /// checking for existing ones, so each call adds one row per such conversation.
        /// </summary>
        private void ReloadConversations()
        {
            try
            {

                List<Conversation> conversations = QueryManager.GetAllConversations();

                if (conversations == null)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                    {
                        ConversationListVisibility = Visibility.Collapsed;
                    }));
                    return;
                }

                if (conversations.Count <= 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                    {
                        ConversationListVisibility = Visibility.Collapsed;
                    }));
                }

                foreach (Conversation conv in conversations)
                {
                    if (conv.MessageCount > 0)
                    {
                        ConversationViewModel newconVM = new ConversationViewModel(conv);
                        Message msginfo = QueryManager.GetMessageByUId(newconVM.Conversation.HighestMessageID);

                        if (msginfo == null)
                        {
                            // When no message has HighestMessageID as its UID, the same number is
                            // tried as a database Id. For example, if 77 is not found as a UID,
                            // the message whose Id is 77 is looked up.
                            msginfo = QueryManager.GetMessageById(newconVM.Conversation.HighestMessageID);
                        }

                        if (msginfo != null)
                        {
                            MessageViewModel messvm = new MessageViewModel(msginfo);
                            messvm.ConversationViewModel = newconVM;
                            newconVM.LastMessage = messvm;
                        }
                        // A conversation whose newest message is found by neither lookup is still
                        // added, with LastMessage null.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                        {
                            try
                            {
                                AddConversationViewModel(newconVM);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                            }
                        }));
                    }
                }
            }

            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ":" + ex.StackTrace));
            }
        }

        /// <summary>
        /// Builds the auto-reply document: left-aligned, font size 14, with 2-unit padding. When
        /// auto-reply text exists, it adds a centered size-11 paragraph with the emoticons shown as
        /// images. The text is normalised through TextEncodeAndDecoder, placed in a temporary
        /// Message marked UTF8, and run through MessageBodyToDecodeConverter as a binding would run
        /// it. Exceptions in the paragraph step are logged and leave the document without a
        /// paragraph, but the document is still stored in _document.
        /// </summary>
        private void ConstructFlowDocument()
        {
            FlowDocument doc = new FlowDocument();

            doc.TextAlignment = TextAlignment.Left;
            doc.FontSize = 14.0;

            doc.FontFamily = new FontFamily("Segoe UI Regular");
           
            doc.PagePadding = new Thickness(2, 2, 2, 2);

            try
            {
                if (!string.IsNullOrWhiteSpace(AutoReplyMessage))
                {
                    WinWELNEFENClient.Converters.MessageBodyToDecodeConverter convert = new WinWELNEFENClient.Converters.MessageBodyToDecodeConverter();

                    bool unicodeCharacters = false;
                    unicodeCharacters = TextEncodeAndDecoder.IsUnicodeCharactersPresent(AutoReplyMessage);

                    string newmsg;
                    Message convMsg = new Message { };
                    // Text for which IsUnicodeCharactersPresent returns true goes through
                    // EncodeMessageToBase64_1 and back through DecodeMessageFromBase64ToMessage.
                    // Other text is only passed through EncodeMessageToBase64. Either result
                    // becomes the Body the converter reads.
                    if (unicodeCharacters)
                    {
                        newmsg = TextEncodeAndDecoder.EncodeMessageToBase64_1(AutoReplyMessage);
                        newmsg = TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(newmsg);
                    }
                    else
                    {
                        newmsg = TextEncodeAndDecoder.EncodeMessageToBase64(AutoReplyMessage);
                    }

                    convMsg.Body = newmsg;
                    convMsg.ContentEncoding = MessageContentEncoding.UTF8;
                    string messageToDisplay = (string)convert.Convert(convMsg, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                    Paragraph para = new Paragraph();

                    para.Margin = new Thickness(0, 0, 0, 0);

                    para.FontSize = 11.0;
                    para.FontFamily = new FontFamily("Segoe UI Regular");
                    para.Inlines.Add(new Run(messageToDisplay));

                    para.TextAlignment = TextAlignment.Center;
                    // The paragraph holds one Run with the whole converted text, which FindEmoji
                    // splits around each emoticon image.
                    FindEmoji(ref para, ref messageToDisplay, EmojiHelper.EmojiIconSize.Small);

                    doc.Blocks.Add(para);

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            this._document = doc;
        }

        /// <summary>
        /// Replaces emoticon text in a paragraph's runs with inline images. The pattern is matched
        /// case-insensitively against body, and a match is used only when its exact text is a key
        /// of EmojiHelper.EmojiList. For each such match, every Run in the paragraph has its first
        /// case-insensitive occurrence cut out and an image inserted in its place. Afterwards,
        /// every matched text, known or not, is removed from the body string passed by reference.
        /// Exceptions are logged and keep any replacements already made.
        /// </summary>
        private void FindEmoji(ref Paragraph p, ref string body, EmojiHelper.EmojiIconSize emojiIconSize)
        {
            try
            {
                Regex r = new Regex(@"0{1}x{1}F{1}0{2}x{1}9{1}F{1}0{1}x{1}8{1}7{1}0{1}x{1}\w{2}0{1}x{1}F{1}0{2}x{1}9{1}F{1}0{1}x{1}8{1}7{1}0{1}x{1}\w{2}|0{1}x{1}F{1}0{1}0{1}x{1}9{1}F{1}0{1}x{1}\w{2}0{1}x{1}\w{2}|0{1}x{1}E{1}[0-9]{1}0{1}x{1}\w{2}0{1}x{1}\w{2}|0{1}x{1}C{1}2{1}0{1}x{1}\w{2}|0{1}x{1}([0-9]{3})x{1}E{1}\d{2}x{1}([0-9]{3})x{1}\w{2}|:{1}\({1}|:{1}'{1}\({1}|:{1}D{1}|:{1}-{1}O{1}|:{1}o{1}|={1}-{1}o{1}|={1}-{1}0{1}|:{1}-{1}P{1}|:{1}P{1}|;{1}-{1}\){1}|;{1}\){1}|:{1}-{1}S{1}|:{1}s{1}|'{1}:{1}-{1}\\{1}|:{1}-{1}/{1}|o{1}_{1}O{1}|:{1}-{1}\|{1}|:{1}\|{1}|:{1}-{1}@{1}|:{1}@{1}|x{1}-{1}\({1}|:{1}O{1}|O{1}:{1}-{1}\){1}|o{1}:{1}\){1}|>{1}:{1}\){1}|B{1}-{1}\){1}|8{1}-{1}\){1}|:{1}-{1}\*{1}|:{1}-{1}\){1}|:{1}\){1}|<{1}3{1}|:{1}-{1}\({1}|\({1}h{1}\)|:{1}-{1}\${1}|:{1}\${1}|:{1}-{1}[A-Z]{1}|:{1}[A-Z]{1}|:{1}-{1}\#{1}|:{1}\#{1}|:{1}-{1}\[{1}", RegexOptions.IgnoreCase);

                MatchCollection mc = r.Matches(body);

                foreach (Match m in mc)
                {
                    if (EmojiHelper.EmojiList.Keys.Contains(m.ToString()))
                    {
                        // Inlines.Count is read again on each pass, so the runs created when an
                        // image splits a run are visited too.
                        for (int j = 0; j < p.Inlines.Count; j++)
                        {
                            Inline k = p.Inlines.ElementAt(j);

                            if (k is Run)
                            {
                                string emoFound = m.ToString();
                                Run r1 = k as Run;
                                string s1 = r1.Text;
                                string s2 = m.ToString();
                                TextRange tr = new TextRange(r1.ContentStart, r1.ContentEnd);
                                // Offsets inside a Run's content match character offsets, so the
                                // match index maps straight to text pointers. For example, if ":)"
                                // is a key, in the Run "hi :)" index 3 gives the range from offset
                                // 3 to 5, which is emptied before the image goes in at offset 3.
                                int i = r1.Text.IndexOf(s2, StringComparison.OrdinalIgnoreCase);
                                if (i >= 0)
                                {
                                    TextPointer tpStart = null;
                                    tpStart = tr.Start.GetPositionAtOffset(i);
                                    TextPointer tpEnd = tr.Start.GetPositionAtOffset(i + emoFound.Length);
                                    TextRange emoTR = new TextRange(tpStart, tpEnd);
                                    emoTR.Text = "";
                                    string imgFile = EmojiHelper.EmojiList[emoFound].Icon;
                                    Image emojiImage = new Image();
                                    BitmapImage emoji = new BitmapImage();
                                    emoji.BeginInit();
                                    // Icon is appended to the application pack prefix, so it must
                                    // be a path within the application's resources that starts
                                    // with a slash.
                                    emoji.UriSource = new Uri("pack://application:,,," + imgFile, UriKind.RelativeOrAbsolute);
                                    emoji.EndInit();
                                    emojiImage.Source = emoji;

                                    // Small gives 16 by 16, Normal 22 by 22 and Large 32 by 32.
                                    // Any other value leaves the image to size itself.
                                    switch (emojiIconSize)
                                    {
                                        case EmojiHelper.EmojiIconSize.Small:
                                            emojiImage.Width = 16;
                                            emojiImage.Height = 16;
                                            break;

                                        case EmojiHelper.EmojiIconSize.Large:
                                            emojiImage.Width = 32;
                                            emojiImage.Height = 32;
                                            break;
                                        case EmojiHelper.EmojiIconSize.Normal:
                                            emojiImage.Width = 22;
                                            emojiImage.Height = 22;
                                            break;
                                    }

                                    emojiImage.Stretch = Stretch.Fill;

                                    // This InlineUIContainer constructor inserts the container at
                                    // tpStart, which splits the Run, so the container is not added
                                    // to Inlines separately.
                                    InlineUIContainer inlineImage = new InlineUIContainer(emojiImage, tpStart);
                                    inlineImage.BaselineAlignment = BaselineAlignment.Center;
                                }
                            }
                        }
                    }
                }
                // Strips every matched text from body, including matches not found in EmojiList;
                // this step does not touch the paragraph.
                foreach (Match m in mc)
                {
                    if (body.Contains(m.ToString()))
                    {
                        body = body.Replace(m.ToString(), "");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Applies the custom sort and the current filter to every row again; failures are logged.
        /// </summary>
        public void RefreshCollectionView()
        {
            try
            {
                ConversationsView.Refresh();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Adds a row only once, checking existing rows with Contains. In Edit mode it shows the
        /// row's selection box even when the row was already present. Null is ignored. Callers in
        /// this class post it to the dispatcher.
        /// </summary>
        public void Add(ConversationViewModel model)
        {
            try
            {
                if (model == null)
                    return;

                if (!ConversationViewModels.Contains(model))
                {
                    AddConversationViewModel(model);
                }

                if (_mode == ConversationListOperationMode.Edit)
                {
                    model.IsSelectionEnabled = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Copies list state from one row to another, always including the unread count and
        /// HighestMessageID. A null source LastMessage clears the target's. A source message equal
        /// to the target's has its fields copied over. A different one replaces the target's only
        /// if its database Id is higher, so Id 30 replaces 25 but not 35. When the target has no
        /// LastMessage and the source does, nothing is assigned. Open windows are marked read after
        /// a non-null source message.
        /// </summary>
        public void Update(ConversationViewModel fromModel, ConversationViewModel toViewModel)
        {
            try
            {
                if (fromModel != null && toViewModel != null)
                {
                    toViewModel.Conversation.UnReadMessageCount = fromModel.Conversation.UnReadMessageCount;
                    toViewModel.Conversation.HighestMessageID = fromModel.Conversation.HighestMessageID;

                    if (fromModel.LastMessage == null)
                    {
                        toViewModel.LastMessage = fromModel.LastMessage;
                    }
                    else
                    {
                        if (toViewModel.LastMessage != null)
                        {
                            if (toViewModel.LastMessage.Equals(fromModel.LastMessage))
                            {
                                toViewModel.LastMessage.Message.UID = fromModel.LastMessage.Message.UID;
                                toViewModel.LastMessage.Message.FailureCause = fromModel.LastMessage.Message.FailureCause;
                                toViewModel.LastMessage.Message.ErrorCode = fromModel.LastMessage.Message.ErrorCode;
                                toViewModel.LastMessage.Message.IsLocked = fromModel.LastMessage.Message.IsLocked;
                                toViewModel.LastMessage.Message.IsRead = fromModel.LastMessage.Message.IsRead;
                                toViewModel.LastMessage.Message.IsReadReportRequested = fromModel.LastMessage.Message.IsReadReportRequested;
                                toViewModel.LastMessage.Message.Priority = fromModel.LastMessage.Message.Priority;
                                toViewModel.LastMessage.Message.SenderId = fromModel.LastMessage.Message.SenderId;
                                toViewModel.LastMessage.Message.Status = fromModel.LastMessage.Message.Status;
                                toViewModel.LastMessage.Message.Size = fromModel.LastMessage.Message.Size;
                                toViewModel.LastMessage.Message.StorageLocation = fromModel.LastMessage.Message.StorageLocation;
                                toViewModel.LastMessage.Message.Subject = fromModel.LastMessage.Message.Subject;
                                toViewModel.LastMessage.Message.SubjectContent = fromModel.LastMessage.Message.SubjectContent;
                                toViewModel.LastMessage.Message.Type = fromModel.LastMessage.Message.Type;
                                toViewModel.LastMessage.Message.WELNEFENMessageId = fromModel.LastMessage.Message.WELNEFENMessageId;

                                if (toViewModel.IsWindowClosed == false)
                                {
                                    toViewModel.MarkConversationRead();
                                }
                            }
                            else
                            {
                                if (fromModel.LastMessage.Message.Id > toViewModel.LastMessage.Message.Id)
                                {
                                    toViewModel.LastMessage = fromModel.LastMessage;
                                }
                                if (toViewModel.IsWindowClosed == false)
                                {
                                    toViewModel.MarkConversationRead();
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }


        /// <summary>
        /// Removes the row from the list first, then schedules the store and server delete for its
        /// Conversation on a worker. The delete is scheduled even when the row was not in the list.
        /// </summary>
        public void DeleteConversation(ConversationViewModel conversationVMToBDeleted)
        {
            try
            {
                if (conversationVMToBDeleted == null)
                    return;
                ConversationViewModel conversationToBeRemoved = conversationVMToBDeleted;

                RemoveConversation(conversationToBeRemoved);
                DeleteConversationFromServerandDB(conversationToBeRemoved.Conversation);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + " from DeleteConversation. Stacktrace: " + ex.StackTrace));
            }
        }

       


        /// <summary>
        /// Starts the initial load on a BackgroundWorker; RunWorkerCompleted raises LoadCompleted
        /// after ReloadConversations returns.
        /// </summary>
        public void LoadConversationsFormDB()
        {
            try
            {
                BackgroundWorker loadConversationsWorker = new BackgroundWorker();
                loadConversationsWorker.DoWork += new DoWorkEventHandler(loadConversationsWorker_DoWork);
                loadConversationsWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loadConversationsWorker_RunWorkerCompleted);
                loadConversationsWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }



        #region Commands

        /// <summary>
        /// Looks a row up by conversation id, ignoring case, and returns null when none matches. A
        /// null id throws NullReferenceException to the caller, as there is no catch here.
        /// </summary>
        public ConversationViewModel GetConversation(string conversationID)
        {
            ConversationViewModel conv = ConversationViewModels.Where(conv1 => conv1.Conversation.ConversationId.ToLower() == conversationID.ToLower()).FirstOrDefault();
            return conv;
        }

        /// <summary>
        /// Looks a row up by the conversation's numeric local Id and returns the first match or
        /// null.
        /// </summary>
        public ConversationViewModel GetConversationByLocalId(int conversationID)
        {
            ConversationViewModel conv = ConversationViewModels.Where(conv1 => conv1.Conversation.Id == conversationID).FirstOrDefault();
            return conv;
        }

        private bool _selectAllCommand;
        public bool SelectAllCommand
        {
            get
            {
                return _selectAllCommand;
            }
            // Assigning applies the value to every row at once through OnSelectAll; no change
            // notification is raised for this property.
            set
            {
                _selectAllCommand = value;
                OnSelectAll();
            }
        }

        /// <summary>
        /// Separate from SelectAllCommand: the confirm commands set this to false after acting, and
        /// assigning it does not select or deselect any row.
        /// </summary>
        private bool _isSelectAll;

        public bool IsSelectAll
        {
            get
            {
                return _isSelectAll;
            }
            set
            {
                _isSelectAll = value;
                RaisePropertyChanged(() => IsSelectAll);
            }
        }

        #region Show media gallery command

        private DelegateCommand _showMediaGalleryCommand;
        public DelegateCommand ShowMediaGalleryCommand
        {
            get
            {
                if (_showMediaGalleryCommand == null)
                {
                    // Always executable; the command object is created on first read and reused.
                    _showMediaGalleryCommand = new DelegateCommand(new Action(OnShowMediaGallery), () => { return true; });
                }
                return _showMediaGalleryCommand;
            }
            set
            {
                _showMediaGalleryCommand = value;
            }
        }

        /// <summary>
        /// Closes the selected row's preview, toggles the list-level gallery only when no row
        /// gallery is being tracked, and always publishes ShowMediaGallery. The toggle goes through
        /// IsMediaGalleryOpen, whose setter also closes every row gallery. For example, with no
        /// tracked row and the gallery closed, this opens it.
        /// </summary>
        private void OnShowMediaGallery()
        {
            try
            {
                if (SelectedConversation != null)
                {
                    SelectedConversation.ClosePreviewWindowCommand.Execute(null);
                }
                if (PreviousSelectedConversation == null)
                {
                    IsMediaGalleryOpen = !IsMediaGalleryOpen;
                }
                Command = ConversationListViewModelCommands.ShowMediaGallery;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        #endregion Show media gallery command

        #region Compose command

        private DelegateCommand _composeCommand;
        public DelegateCommand ComposeCommand
        {
            get
            {
                if (_composeCommand == null)
                {
                    _composeCommand = new DelegateCommand(new Action(OnCompose), () => { return true; });
                }
                return _composeCommand;
            }
            set
            {
                _composeCommand = value;
            }
        }

        /// <summary>
        /// Only publishes Compose through Command; whatever observes Command does the work.
        /// </summary>
        public void OnCompose()
        {
            Command = ConversationListViewModelCommands.Compose;
        }

        #endregion Compose command

        #region Edit conversations command

        private DelegateCommand _editConversationsCommand;
        public DelegateCommand EditConversationsCommand
        {
            get
            {
                if (_editConversationsCommand == null)
                {
                    // Can run only while SharedDataService.IsBrowseOffline is false; the check is
                    // evaluated each time the command is asked whether it can execute.
                    _editConversationsCommand = new DelegateCommand(new Action(OnEditConversations), () => { return SharedDataService.IsBrowseOffline == false; });
                }
                return _editConversationsCommand;
            }
            set
            {
                _editConversationsCommand = value;
            }
        }

        public void OnEditConversations()
        {
            Mode = ConversationListOperationMode.Edit;
        }

        #endregion Edit conversations command

        #region Search conversations command

        private DelegateCommand _searchConversationsCommand;
        public DelegateCommand SearchConversationsCommand
        {
            get
            {
                if (_searchConversationsCommand == null)
                {
                    _searchConversationsCommand = new DelegateCommand(new Action(OnSearchConversations), () => { return true; });
                }
                return _searchConversationsCommand;
            }
            set
            {
                _searchConversationsCommand = value;
            }
        }

        /// <summary>
        /// Switching to Search goes through the Mode setter, so coming from Edit clears every row's
        /// selection.
        /// </summary>
        private void OnSearchConversations()
        {
            Mode = ConversationListOperationMode.Search;
        }

        #endregion Search conversations command

        #region Search Messages Command

        private DelegateCommand _searchMessagesCommand;
        public DelegateCommand SearchMessagesCommand
        {
            get
            {
                if (_searchMessagesCommand == null)
                {
                    _searchMessagesCommand = new DelegateCommand(new Action(OnSearchMessages), () => { return true; });
                }
                return _searchMessagesCommand;
            }
            set
            {
                _searchMessagesCommand = value;
            }
        }

        /// <summary>
        /// Applies SearchText. Blank text removes the filter, other text filters the rows with
        /// MessageFilter, and Refresh runs in either case. The list is hidden when no row passes.
        /// Edit mode is allowed only while neither the list gallery nor any row gallery is open.
        /// Each row then receives the search text through RefreshAfterSearch, posted at Loaded
        /// priority, which is below DataBind.
        /// </summary>
        private void OnSearchMessages()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    ConversationsView.Filter = null;
                }
                else
                {
                    ConversationsView.Filter = new Predicate<Object>(MessageFilter);
                }
                ConversationsView.Refresh();

                if(ConversationsView.IsEmpty)
                {
                    ConversationListVisibility = Visibility.Collapsed;
                }
                else
                {
                    ConversationListVisibility = Visibility.Visible;
                }
                if (IsMediaGalleryOpen == true)
                {
                    IsInEditModeEnabled = false;
                }
                else
                {
                    IsInEditModeEnabled = true;
                }
                // The row check runs after the list-level one and can only turn edit mode off. For
                // example, a closed list gallery gives true, and one open row gallery then turns
                // it false. ToList iterates a snapshot.
                foreach (ConversationViewModel con in ConversationViewModels.ToList())
                {
                    if (con.IsgalleryOpen)
                    {
                        IsInEditModeEnabled = false;
                    }
                }

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    try
                    {
                        RefreshAfterSearch();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Copies the raw field value, untrimmed and in the case typed, to every row, including
        /// rows the filter hides.
        /// </summary>
        private void RefreshAfterSearch()
        {
            foreach (ConversationViewModel con in ConversationViewModels)
            {
                con.SearchText = _serachText;
            }
        }

        #endregion Search Messages Command

        #region Confirm Delete Conversations Command

        private DelegateCommand _confirmDeleteConversationsCommand;
        public DelegateCommand ConfirmDeleteConversationsCommand
        {
            get
            {
                if (_confirmDeleteConversationsCommand == null)
                {
                    _confirmDeleteConversationsCommand = new DelegateCommand(new Action(OnConfirmDeleteConversations), () => { return true; });
                }
                return _confirmDeleteConversationsCommand;
            }
            set
            {
                _confirmDeleteConversationsCommand = value;
            }
        }

        /// <summary>
        /// Deletes the selected rows after a Yes/No prompt. The selection list is rebuilt from the
        /// IsSelected flags. The loop walks this separate list, so rows leaving
        /// ConversationViewModels inside OnDeleteConversation do not disturb it. Answering No keeps
        /// the rows and their IsSelected flags, unlike mark-as-read, which clears them. With
        /// nothing selected, a notice is shown. Exceptions go to ExceptionHandler at medium
        /// priority.
        /// </summary>
        private void OnConfirmDeleteConversations()
        {
            try
            {

                if (SelectedConversations != null)
                {
                    SelectedConversations.Clear();
                }

                SelectedConversations = ConversationViewModels.Cast<ConversationViewModel>().Where(con => con.IsSelected == true).ToList();


                if (SelectedConversations != null)
                {
                    if (SelectedConversations.Count > 0)
                    {
                        MessageBoxResult result = MessageBox.Show("Do you want the selected messages to be deleted permanently ?", "Message+", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes)
                        {
                            foreach (ConversationViewModel convMsg in SelectedConversations)
                            {
                                OnDeleteConversation(convMsg);
                            }
                        }
                        IsSelectAll = false;
                        SelectedConversations.Clear();
                        RaisePropertyChanged(() => SelectedConversationsCount);
                    }
                    else
                    {
                        MessageBox.Show("Please select at least one conversation to delete.", "Message+", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, ex.Message, ExceptionPriority.Medium);
            }
        }

        /// <summary>
        /// Publishes DeleteConversation through Command before deleting, so observers see it while
        /// the row is still in the list. A row whose gallery was open then publishes
        /// HideMediaGalleryFromConversationList and drops the tracked row; RemoveConversation has
        /// already published that same value once.
        /// </summary>
        public void OnDeleteConversation(ConversationViewModel model)
        {
            try
            {
                if (model == null)
                    return;

                Command = ConversationListViewModelCommands.DeleteConversation;
                DeleteConversation(model);

                if (model.IsgalleryOpen)
                {
                    Command = ConversationListViewModelCommands.HideMediaGalleryFromConversationList;
                    PreviousSelectedConversation = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        #endregion Confirm Delete Conversations Command

        #region Confirm Mark As Read Command

        private DelegateCommand _confirmMarkAsReadCommand;
        public DelegateCommand ConfirmMarkAsReadCommand
        {
            get
            {
                if (_confirmMarkAsReadCommand == null)
                {
                    _confirmMarkAsReadCommand = new DelegateCommand(new Action(OnConfirmMarkAsReadConversations), () => { return true; });
                }
                return _confirmMarkAsReadCommand;
            }
            set
            {
                _confirmMarkAsReadCommand = value;
            }
        }

        /// <summary>
        /// Marks the selected unread rows read after a Yes/No prompt. Only rows with
        /// UnReadMessageCount above zero are offered, and whatever the answer, every selected row
        /// is deselected and the selection cleared. If all selected rows are already read, a notice
        /// is shown and they are deselected too. With nothing selected, only a notice is shown.
        /// </summary>
        private void OnConfirmMarkAsReadConversations()
        {
            try
            {

                if (SelectedConversations != null)
                {
                    SelectedConversations.Clear();
                }

                SelectedConversations = ConversationViewModels.Cast<ConversationViewModel>().Where(con => con.IsSelected == true).ToList();


                if (SelectedConversations != null)
                {
                    if (SelectedConversations.Count > 0)
                    {
                        // For example, three selected rows with unread counts 0, 2 and 5 give one
                        // prompt, and on Yes the last two are marked read.
                        List<ConversationViewModel> unreadConVms = SelectedConversations.Cast<ConversationViewModel>().Where(con => con.Conversation.UnReadMessageCount > 0).ToList();
                        if (unreadConVms.Count > 0)
                        {
                            MessageBoxResult result = MessageBox.Show("Do you want to mark the selected conversations as read?", "Message+", MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.Yes)
                            {
                                foreach (ConversationViewModel unreadCon in unreadConVms)
                                {
                                    unreadCon.MarkConversationRead();
                                }
                            }
                            foreach (ConversationViewModel con in SelectedConversations)
                            {
                                con.IsSelected = false;
                            }
                            IsSelectAll = false;
                            SelectedConversations.Clear();
                            RaisePropertyChanged(() => SelectedConversationsCount);
                        }
                        else
                        {
                            MessageBox.Show("The selected conversations are already read", "Message+", MessageBoxButton.OK);
                            foreach (ConversationViewModel con in SelectedConversations)
                            {
                                con.IsSelected = false;
                            }
                            IsSelectAll = false;
                            SelectedConversations.Clear();
                            RaisePropertyChanged(() => SelectedConversationsCount);
                        }

                    }
                    else
                    {
                        MessageBox.Show("Please select at least one conversation to mark as read.", "Message+", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, ex.Message, ExceptionPriority.Medium);
            }
        }
        #endregion Confirm Mark As Read Command

        #region Cancel Command
        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new DelegateCommand(new Action(OnCancel), () => { return true; });
                }
                return _cancelCommand;
            }
            set
            {
                _cancelCommand = value;
            }
        }

        /// <summary>
        /// Leaves edit or search. When edit mode is enabled or the mode is Search, the mode returns
        /// to None and the search is cleared. Assigning the empty SearchText already applies the
        /// search again, so OnSearchMessages runs a second time. Otherwise only the mode is reset.
        /// Edit mode is then enabled unless the list gallery is open.
        /// </summary>
        private void OnCancel()
        {
            try
            {
                if (IsInEditModeEnabled == true || Mode == ConversationListOperationMode.Search)
                {
                    Mode = ConversationListOperationMode.None;
                    SearchText = string.Empty;
                    OnSearchMessages();
                }
                else
                {
                    Mode = ConversationListOperationMode.None;
                }
                if (IsMediaGalleryOpen)
                {
                    IsInEditModeEnabled = false;
                }
                else
                {
                    IsInEditModeEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Deletes the selected row through DeleteConversation after publishing DeleteConversation;
        /// with no selection it does nothing.
        /// </summary>
        public void OnDeleteConversation()
        {
            try
            {
                if (SelectedConversation == null)
                    return;

                Command = ConversationListViewModelCommands.DeleteConversation;
                DeleteConversation(SelectedConversation);

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }
        #endregion Cancel Command

        /// <summary>
        /// Reacts to changes on rows added through AddConversationViewModel. A LastMessage change
        /// is announced again by this list at Background priority. A Command change selects the
        /// sending row, maps gallery, forward and reply commands onto this list's Command, deletes
        /// or removes the row, and toggles row galleries. An IsSelected change announces
        /// SelectedConversationsCount again. Other property names are ignored.
        /// </summary>
        private void Conversation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "LastMessage":
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            try
                            {
                                RaisePropertyChanged("LastMessage");
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                            }
                        }));

                        break;
                    case "Command":
                        // The exact-type test means rows of a type derived from
                        // ConversationViewModel are ignored.
                        if (sender.GetType() == typeof(ConversationViewModel))
                        {
                            SelectedConversation = (ConversationViewModel)sender;
                            if (SelectedConversation == null)
                                return;
                            // The mapped value is published at once. Unless the command is
                            // ShowMediaGalleryFromConversationList or
                            // HideMediaGalleryFromConversationList, the final else branch then
                            // sets Command to None, so observers see the mapped value followed by
                            // None.
                            if (SelectedConversation.Command == ConversationViewModelCommands.ForwardMessage)
                                Command = ConversationListViewModelCommands.ForwardMessage;

                            if (SelectedConversation.Command == ConversationViewModelCommands.ReplyToSender)
                                Command = ConversationListViewModelCommands.ReplyToSender;

                            if (SelectedConversation.Command == ConversationViewModelCommands.ShowMediaGallery)
                                Command = ConversationListViewModelCommands.ShowMediaGallery;

                            if (SelectedConversation.Command == ConversationViewModelCommands.ShowMediaGalleryFromConversationList)
                                Command = ConversationListViewModelCommands.ShowMediaGalleryFromConversationList;

                            if (SelectedConversation.Command == ConversationViewModelCommands.ShowMediaGalleryFromBubble)
                                Command = ConversationListViewModelCommands.ShowMediaGalleryFromBubble;

                            if (SelectedConversation.Command == ConversationViewModelCommands.HideMediaGalleryFromConversationList)
                                Command = ConversationListViewModelCommands.HideMediaGalleryFromConversationList;

                            // DeleteConversation removes the row and deletes it from the store and
                            // the server. RemoveConversation, below, only sets the delete flag and
                            // removes the row from the list.
                            if (SelectedConversation.Command == ConversationViewModelCommands.DeleteConversation)
                            {
                                DeleteConversation(SelectedConversation);
                            }
                            if (SelectedConversation.Command == ConversationViewModelCommands.RemoveConversation)
                            {
                                CommandManager.SetConversationDeleteFlag(SelectedConversation.Conversation.Id, true);
                                RemoveConversation(SelectedConversation);
                            }
                            // Gallery toggle. With nothing tracked, the clicked row becomes
                            // tracked. The tracked row toggles its gallery and is untracked when
                            // the gallery closes. A different row closes the tracked row's
                            // gallery, opens its own and becomes tracked; for example, with A open
                            // and B clicked, A closes, B opens and B is tracked. An open
                            // list-level gallery is closed first, and its setter closes every row
                            // gallery before the toggle reads IsgalleryOpen.
                            if (SelectedConversation.Command == ConversationViewModelCommands.ShowMediaGalleryFromConversationList || SelectedConversation.Command == ConversationViewModelCommands.HideMediaGalleryFromConversationList)
                            {
                                if (IsMediaGalleryOpen == true)
                                {
                                    IsMediaGalleryOpen = false;
                                }

                                if (PreviousSelectedConversation == null)
                                {
                                    PreviousSelectedConversation = SelectedConversation;
                                }
                                if (PreviousSelectedConversation == SelectedConversation)
                                {
                                    if (SelectedConversation.IsgalleryOpen)
                                    {
                                        SelectedConversation.IsgalleryOpen = false;
                                        PreviousSelectedConversation = null;

                                    }
                                    else
                                    {
                                        SelectedConversation.IsgalleryOpen = true;
                                    }
                                }
                                else
                                {
                                    PreviousSelectedConversation.IsgalleryOpen = false;
                                    SelectedConversation.IsgalleryOpen = true;
                                    PreviousSelectedConversation = SelectedConversation;
                                }

                            }
                            else
                            {
                                Command = ConversationListViewModelCommands.None;
                            }
                        }
                        break;
                    case "IsSelected":
                        RaisePropertyChanged("SelectedConversationsCount");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        #endregion Commands

        /// <summary>
        /// Sets every row's IsSelected to the value of SelectAllCommand. Each row that announces
        /// the change updates SelectedConversationsCount through Conversation_PropertyChanged.
        /// </summary>
        private void OnSelectAll()
        {
            try
            {
                if (SelectAllCommand)
                {
                    foreach (ConversationViewModel con in ConversationViewModels)
                    {
                        con.IsSelected = true;
                    }
                }
                else
                {
                    foreach (ConversationViewModel con in ConversationViewModels)
                    {
                        con.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
        }

        #region Message Filter
        /// <summary>
        /// Decides whether a row passes the search. The text is lowercased and trimmed of
        /// whitespace at both ends, so " Ann " searches for "ann". A row passes if any recipient's
        /// name or address, the short recipient string, or the last message body contains that
        /// text. A deleted or blank last message fails the body test. Items that are not rows pass.
        /// Any exception, such as one from a null recipient name, is logged and the row fails.
        /// </summary>
        private bool MessageFilter(object item)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    result = true;
                    return result;
                }

                if (!(string.IsNullOrWhiteSpace(SearchText)))
                {
                    string searchText = SearchText.ToLower();
                    searchText = searchText.TrimStart(null);
                    searchText = searchText.TrimEnd(null);

                    ConversationViewModel convMsg = item as ConversationViewModel;
                    if (convMsg == null)
                    {
                        return true;
                    }
                    MessageViewModel lastMessage = convMsg.LastMessage;
                    if (convMsg.Recipients.Count > 0)
                    {
                        for (int i = 0; i < convMsg.Recipients.Count; i++)
                        {
                            if ((convMsg.Recipients[i].Name.ToLower().Contains(searchText)) || convMsg.Recipients[i].Address.Content.ToLower().Contains(searchText))
                            {
                                result = true;
                                return result;
                            }
                        }
                    }
                    if (convMsg.RecepientNamesShortString.ToLower().Contains(searchText))
                    {
                        result = true;
                        return result;
                    }

                    if (lastMessage == null)
                    {
                        result = false;
                        return result;
                    }
                    Message message = convMsg.LastMessage.Message;
                    if (message == null)
                    {
                        result = false;
                        return result;
                    }
                    // Recipients are checked first, so a row whose last message is deleted can
                    // still pass on a recipient match.
                    if (message.Status == MessageStatus.Deleted)
                    {
                        result = false;
                        return result;
                    }

                    if (string.IsNullOrWhiteSpace(message.Body))
                    {
                        result = false;
                        return result;
                    }
                   
                    if (message.Body.ToLower().Contains(searchText))
                    {
                        result = true;
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
            return result;
        }

        #endregion Message Filter
    }
}
