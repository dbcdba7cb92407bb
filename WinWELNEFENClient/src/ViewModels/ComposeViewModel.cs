/*
 * Backs the compose area of a messaging window: it holds the draft text, the recipients (up to 20)
 * and the attachments (up to seven), checks them on send, and turns them into local preview
 * messages and a SendMessageData package. OnSend checks the draft, appends any signature and picks
 * ASCII or base64 encoding. It then calls SendMessageToReceipients, which builds previews through
 * PreviewComposeMessage, either in one shared conversation or, for a text-only just-me send, in
 * one conversation per recipient. The previews go into ComposedConversations and ComposedMessages,
 * are copied into the package with the recipients, and all three lists are cleared before the
 * package goes to SendPrecessor. Attachments enter through Addfile, which copies or resizes the
 * file and makes a thumbnail, then through AddAttachment, which keeps TotalSizeOfAttachments in
 * step; the image editor's Attached event feeds edited images into the same path.
 */
#region using directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Utilities;
using WinWELNEFENCommon.Utilities;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Controls;
using WinWELNEFENClient.Views;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENClient.Helpers;
using WinWELNEFENClient.Views.ImageEditor;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
#endregion

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// ComposeViewModel class to bind the compose control
    /// </summary>
    public class ComposeViewModel : BaseViewModel
    {
        #region private members

        /// <summary>
        /// Draft text bound to the input box; OnSend reads it and clears it once every check has
        /// passed.
        /// </summary>
        string _mesaageText = string.Empty;
        ConversationWindow _conversationWindow;
        private string _addressFilterText;
        private List<AddressViewModel> _filteredAddresses;
        private AddressViewModel _selectedRecipient;
        private ObservableCollection<AddressViewModel> _recipients;
        private ObservableCollection<AttachmentViewModel> _selectedAttachments;
        private ObservableCollection<AttachmentViewModel> _attachments;
        /// <summary>
        /// Running byte total of SelectedAttachments, raised by AddAttachment and lowered when an
        /// attachment reports Removed.
        /// </summary>
        private long _totalSizeOfAttachments;
        /// <summary>
        /// Conversations touched by the previews of the current send; SendMessageToReceipients
        /// copies them into SendMessageData and then clears the list.
        /// </summary>
        private List<ConversationViewModel> _composedConversations;
        /// <summary>
        /// Preview messages built by PreviewComposeMessage for the current send, in creation order;
        /// for MMS the last entry receives the message body.
        /// </summary>
        private List<MessageViewModel> _composedMessages;
        /// <summary>
        /// When true and the draft has no attachments, SendMessageToReceipients sends the text to
        /// each recipient in a separate one-to-one conversation instead of one group conversation.
        /// </summary>
        private bool _isJustMe = false;
        EmojiViewModel _emojies;
        ComposeViewModelCommands _command;
        /// <summary>
        /// Cached value only; the IsJustMeVisible getter recomputes it from the recipient count on
        /// every read.
        /// </summary>
        private Visibility _isJustMeVisible = Visibility.Collapsed;
        private ImageEditorViewModel _imgEditorVM;
        /// <summary>
        /// Placeholder for the input box; the DefaultText getter rebuilds it on each read, so a
        /// value stored through the setter does not persist.
        /// </summary>
        private string _defaultText = "Type a Message...";
        /// <summary>
        /// Bound to the attach control's enabled state; it is turned off while the image editor
        /// window is open.
        /// </summary>
        private bool _isAttachmentEnabled = true;
        private bool _isAttachmentChecked = false;

        #endregion

        #region Public Members

        public ComposeViewModel()
        {
            // Emojies is created here so the emoji picker has a model from the start; the
            // collections are instead created lazily by their getters.
            Emojies = new EmojiViewModel();
        }

        public string MessageText
        {
            get { return _mesaageText; }
            set
            {
                _mesaageText = value;
                RaisePropertyChanged(() => MessageText);
            }
        }

        public ConversationWindow ConversationWindow
        {
            get
            {
                return _conversationWindow;
            }
            set
            {
                _conversationWindow = value;
                RaisePropertyChanged(() => ConversationWindow);
            }
        }

        public AddressesViewModel Addresses
        {
            get
            {
                // Reads the address list through WELNEFENMainViewModel on every access;
                // SetAddressFilter queries it.
                return WELNEFENMainViewModel.AddressesViewModel;
            }
        }

        public ContactsViewModel Contacts
        {
            get
            {
                return WELNEFENMainViewModel.ContactsViewModel;
            }
        }

        public string AddressFilterText
        {
            get
            {
                return _addressFilterText;
            }
            set
            {
                _addressFilterText = value;
                RaisePropertyChanged(() => AddressFilterText);
                // Every assignment, including null or whitespace, rebuilds FilteredAddresses at
                // once; blank text yields the full sorted list.
                SetAddressFilter();
            }
        }

        /// <summary>
        /// Stays null until AddressFilterText is first assigned.
        /// </summary>
        public List<AddressViewModel> FilteredAddresses
        {
            get
            {
                return _filteredAddresses;
            }
            set
            {
                _filteredAddresses = value;
                RaisePropertyChanged(() => FilteredAddresses);
            }
        }

        public AddressViewModel SelectedRecipient
        {
            get
            {
                return _selectedRecipient;
            }
            set
            {
                _selectedRecipient = value;
                RaisePropertyChanged(() => SelectedRecipient);
            }
        }

        /// <summary>
        /// Created lazily, so the getter never returns null, even after ClearData assigns null;
        /// only the setter raises a change notification when the collection is replaced.
        /// </summary>
        public ObservableCollection<AddressViewModel> Recipients
        {
            get
            {
                if (_recipients == null)
                {
                    _recipients = new ObservableCollection<AddressViewModel>();
                }

                return _recipients;
            }
            set
            {
                _recipients = value;
                RaisePropertyChanged(() => Recipients);
            }
        }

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

        /// <summary>
        /// Derived from SelectedAttachments, so it has no change notification of its own; code that
        /// adds or removes attachments raises "IsAttachmentPresent" itself, as AddAttachment and
        /// the Removed handler do.
        /// </summary>
        public Visibility IsAttachmentPresent
        {
            get
            {
                if (SelectedAttachments.Count > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public ObservableCollection<AttachmentViewModel> Attachments
        {
            get
            {
                if (_attachments == null)
                {
                    _attachments = new ObservableCollection<AttachmentViewModel>();
                }

                return _attachments;
            }
            set
            {
                _attachments = value;
                RaisePropertyChanged(() => Attachments);
            }
        }

        public long TotalSizeOfAttachments
        {
            get
            {
                return _totalSizeOfAttachments;
            }
            // A negative value is stored as zero, so subtracting a removed attachment's size
            // cannot drive the total below zero; for example 500 KB minus 700 KB yields 0.
            set
            {
                if (value >= 0)
                {
                    _totalSizeOfAttachments = value;
                    RaisePropertyChanged(() => TotalSizeOfAttachments);
                }
                else
                {
                    _totalSizeOfAttachments = 0;
                    RaisePropertyChanged(() => TotalSizeOfAttachments);
                }
            }
        }

        public Visibility IsJustMeVisible
        {
            // The getter ignores any value set earlier and derives visibility from Recipients: two
            // or more recipients show the just-me option, zero or one hide it. The setter mainly
            // serves to raise the change notification.
            get
            {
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
        /// <summary>
        /// Hook for code outside this class that changes SelectedAttachments and must refresh the
        /// IsAttachmentPresent binding.
        /// </summary>
        public void RaiseProChangedofIsAttachmentPresent()
        {
            RaisePropertyChanged(() => IsAttachmentPresent);
        }
        /// <summary>
        /// Created lazily like Recipients, but the setter raises no notification; the list serves
        /// as working storage inside SendMessageToReceipients and PreviewComposeMessage.
        /// </summary>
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

        public bool IsJustMe
        {
            get
            {
                return _isJustMe;
            }
            set
            {
                _isJustMe = value;
                RaisePropertyChanged(() => IsJustMe);
                // DefaultText depends on IsJustMe, so the placeholder binding is refreshed along
                // with it.
                RaisePropertyChanged(() => DefaultText);
            }
        }


        /// <summary>
        /// Emoji Model
        /// </summary>
        public EmojiViewModel Emojies
        {
            get
            {
                return _emojies;
            }
            set
            {
                _emojies = value;
                RaisePropertyChanged(() => Emojies);
            }
        }

        public ComposeViewModelCommands Command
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
        public string DefaultText
        {
            get
            {
                // Precedence is mass text, then group, then plain: with three recipients and
                // IsJustMe true, the later check wins and "Type a Mass Text..." is returned.
                _defaultText = "Type a Message...";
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

        public ImageEditorViewModel ImgEditorVM
        {
            get
            {
                return _imgEditorVM;
            }
            set
            {
                _imgEditorVM = value;
                RaisePropertyChanged(() => ImgEditorVM);
            }
        }

        public bool IsAttachmentEnabled
        {
            get
            {
                return _isAttachmentEnabled;
            }
            set
            {
                _isAttachmentEnabled = value;
                RaisePropertyChanged(() => IsAttachmentEnabled);
            }
        }

        /// <summary>
        /// Within this class only ShowImageEditorWindow assigns it, and it sets it to true.
        /// </summary>
        public bool IsAttachmentChecked
        {
            get
            {
                return _isAttachmentChecked;
            }
            set
            {
                _isAttachmentChecked = value;
                RaisePropertyChanged(() => IsAttachmentChecked);
            }
        }


        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    // Created on first read and cached; the can-execute delegate returns true, so
                    // Cancel is never disabled.
                    _cancelCommand = new DelegateCommand(
                        () => OnCancel(),
                        () => { return true; }
                        );
                }
                return _cancelCommand;
            }
            set
            {
                _cancelCommand = value;
            }
        }

        private DelegateCommand _contactsCommand;
        public DelegateCommand ContactsCommand
        {
            get
            {
                if (_contactsCommand == null)
                {
                    // Same lazy, always-enabled pattern; executing it opens the contact picker
                    // through OnContacts.
                    _contactsCommand = new DelegateCommand(
                        () => OnContacts(),
                        () => { return true; }
                        );
                }
                return _contactsCommand;
            }
            set
            {
                _contactsCommand = value;
            }
        }

        private DelegateCommand _attachmentsCommand;
        public DelegateCommand AttachmentsCommand
        {
            get
            {
                if (_attachmentsCommand == null)
                {
                    _attachmentsCommand = new DelegateCommand(
                        () => OnAttachments_Click(),
                        () => { return true; }
                        );
                }
                return _attachmentsCommand;
            }
            set
            {
                _attachmentsCommand = value;
            }
        }

        #endregion Public Members

        #region Public Methods
        private void OnCancel()
        {
            // Signals cancellation only through Command's change notification; nothing is cleared
            // here, so the draft stays until ClearData is called.
            Command = ComposeViewModelCommands.Cancel;
        }

        /// <summary>
        /// Checks the draft, builds a SendMessageData and hands it to SendMessageToReceipients. It
        /// returns false when a check fails or an exception is logged, and true once the send has
        /// been started. IsEmojiPresent comes from the caller and forces base64 encoding.
        /// </summary>
        public bool OnSend(bool IsEmojiPresent)
        {
            try
            {
                // Text-only, attachment-only and combined drafts all pass; only a draft with
                // neither text nor attachments is refused, and whitespace-only text counts as
                // empty.
                if (string.IsNullOrWhiteSpace(MessageText) && SelectedAttachments.Count <= 0)
                {
                    System.Windows.MessageBox.Show("Please enter a message to send.", "Message+");
                    return false;
                }

                if (Recipients.Count <= 0)
                {
                    System.Windows.MessageBox.Show("Please select a recipient to send message.", "Message+");
                    return false;
                }

                // Repeats the 20 limit that OnContacts enforces, since Recipients is a public
                // collection that other callers can fill directly.
                if (Recipients.Count > 20)
                {
                    MessageBox.Show("Maximum Limit of Recipients exceeded. Only maximum of 20 Recipients can be added to a conversation.", "Message+", MessageBoxButton.OK);
                    // Recipients Exceeded the limit.
                    return false;
                }

                // Each attachment later becomes its own preview message, so seven attachments
                // yield seven messages; an eighth is refused here, before any state changes.
                if (SelectedAttachments.Count > 7)
                {
                    System.Windows.MessageBox.Show("Maximum of seven attachments can be sent. There are " + SelectedAttachments.Count + " attachments in this MMS. Please try removing some attachments.", "Message+");
                    return false;
                }

                bool value = false;
                // Detection runs on the draft before the signature is appended, so non-ASCII
                // characters that appear only in the signature do not set this flag.
                value = Utilities.TextEncodeAndDecoder.IsUnicodeCharactersPresent(MessageText);

                SendMessageData dat = new SendMessageData();
                // The attachments are put into the package before SelectedAttachments is cleared
                // below, so the send keeps them even though the compose area is emptied.
                dat.Attachments.AddRange(SelectedAttachments as IEnumerable<AttachmentViewModel>);

                string messageText = MessageText;

                // The signature is appended only when it is enabled and contains non-whitespace
                // text; it is trimmed and placed on a new line, so "Hi" plus signature " Thanks "
                // becomes "Hi", a newline, then "Thanks".
                if (Utilities.SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.IsSignatureOn && !string.IsNullOrEmpty(Utilities.SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.SignatureText) && !string.IsNullOrWhiteSpace(Utilities.SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.SignatureText))
                {
                    messageText += System.Environment.NewLine + Utilities.SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.SignatureText.Trim();
                }

                // The caller's emoji flag wins, then non-ASCII detection; both produce base64
                // through different encoders, and only plain text is sent unchanged as ascii.
                if (IsEmojiPresent)
                {
                    dat.MessageText = TextEncodeAndDecoder.EncodeMessageToBase64(messageText);
                    dat.ContentEncoding = MessageContentEncoding.base64;
                }
                else if (value)
                {
                    dat.MessageText = TextEncodeAndDecoder.EncodeMessageToBase64_1(messageText);
                    dat.ContentEncoding = MessageContentEncoding.base64;
                }
                else
                {
                    dat.MessageText = messageText;
                    dat.ContentEncoding = MessageContentEncoding.ascii;
                }

                // The compose area is cleared before sending, so the input is empty even if
                // SendMessageToReceipients then throws; that exception reaches the catch below and
                // makes OnSend return false.
                MessageText = string.Empty;
                SelectedAttachments.Clear();

                // Copied into the package because PreviewComposeMessage reads it on each call to
                // decide whether to play the send sound.
                dat.IsSendMsgSoundOn = SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.NotificationSettingsVM.IsSendMsgSoundOn;

                SendMessageToReceipients(dat);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                return false;
            }
        }

        /// <summary>
        /// Sends the message to receipients.
        /// </summary>
        /// <param name="dat">The dat.</param>
        public void SendMessageToReceipients(SendMessageData dat)
        {
            // Builds local preview messages for the current Recipients, packs the previews and
            // recipients into dat, resets the compose state and passes dat to SendPrecessor.
            // Unlike the other methods here, it rethrows after logging, so OnSend's catch decides
            // the outcome.
            try
            {
                List<Address> selfRecipient = new List<Address>();
                string conversationID = string.Empty;

                foreach (AddressViewModel recipient in Recipients)
                {
                    selfRecipient.Add(recipient.Address);
                }

                // The ID is derived from all recipients, including the self address if present,
                // before the self address is removed below.
                conversationID = Utilities.SharedDataService.GenerateConversationID(selfRecipient);

                ConversationViewModel cvm = Utilities.SharedDataService.GetConversation(conversationID);
                if (cvm != null)
                {
                    // An existing conversation is tagged with the current mass-text flag; a
                    // conversation that does not exist yet gets no flag here.
                    cvm.IsJustMe = IsJustMe;
                }
                // Attachments force the shared-conversation path even in mass mode, so a just-me
                // draft with a photo goes to everyone in one conversation; only text-only just-me
                // drafts fan out per recipient.
                if (IsJustMe == false || dat.Attachments.Count > 0)
                {
                    // With more than one recipient, the user's own address is dropped so the
                    // preview conversation lists only the others; a lone self recipient is kept.
                    if (Recipients.Count > 1)
                    {
                        AddressViewModel selfAddress = Utilities.SharedDataService.GetSelfAddressViewModel();
                        if (Recipients.Contains(selfAddress))
                        {
                            Recipients.Remove(selfAddress);
                        }
                    }
                  
                    PreviewComposeMessage(conversationID, Recipients, dat);
                }
                else

                { 
                    //For Mass Message
                    foreach (AddressViewModel recipient in Recipients)
                    {
                        // selfRecipient is reused as scratch space: it is cleared and filled with
                        // one address, so each recipient gets the ID of a one-to-one conversation.
                        // Three recipients yield three IDs and three preview calls that share the
                        // same dat.
                        selfRecipient.Clear();
                        selfRecipient.Add(recipient.Address);

                        AddressViewModel avm = Utilities.SharedDataService.GetAddressViewModelFor(recipient.Address.Id);

                        conversationID = Utilities.SharedDataService.GenerateConversationID(selfRecipient);
                        ObservableCollection<AddressViewModel> recipients = new ObservableCollection<AddressViewModel>();
                        recipients.Add(recipient);
                        PreviewComposeMessage(conversationID, recipients, dat);
                        selfRecipient.Clear();
                    }
                }

                // For addresses not yet stored (Id 0), whitespace-only Content becomes the empty
                // string before the recipients are copied into dat.
                foreach (AddressViewModel vm in Recipients)
                {
                    if (vm.Address.Id == 0)
                    {
                        if (string.IsNullOrWhiteSpace(vm.Address.Content))
                        {
                            vm.Address.Content = "";
                        }
                    }
                }

                // Same step for unsaved conversations (Id 0): a whitespace-only ConversationId
                // becomes empty.
                foreach (ConversationViewModel vm in ComposedConversations)
                {
                    if (vm.Conversation.Id == 0)
                    {
                        if (string.IsNullOrWhiteSpace(vm.Conversation.ConversationId))
                        {
                            vm.Conversation.ConversationId = "";
                        }
                    }
                }

               // Raised before the package is built, so listeners of Command see Send while
               // Recipients and the composed lists still hold this send's data.
               Command = ComposeViewModelCommands.Send;


                #region Send Message Constructor

                //For each message preview , Add the respective composed conversation & messages
                dat.ComposedConversations.AddRange(ComposedConversations);
                // The AddRange calls run before the Clear calls, so dat receives this send's
                // entries while the view model is emptied for the next draft.
                dat.ComposedMessages.AddRange(ComposedMessages);
                dat.Recipients.AddRange(Recipients);
                ComposedMessages.Clear();
                ComposedConversations.Clear();
                Recipients.Clear();
                // The total is reset directly because OnSend emptied SelectedAttachments with
                // Clear, which does not go through the Removed handler.
                TotalSizeOfAttachments = 0;
                RaisePropertyChanged("IsAttachmentPresent");


                // Hands the finished package to the send pipeline; everything above only prepared
                // local previews.
                SendPrecessor.Send(new SenMessageHelper { MessageData = dat });

                #endregion


            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Creates the local "sending" message view models for one conversation, looking the
        /// conversation up by ID or creating an unsaved one. With attachments it makes one MMS
        /// message per attachment and puts the text only on the last one; without attachments it
        /// makes one SMS message. Exceptions are logged and swallowed, so a failed preview does not
        /// stop the send.
        /// </summary>
        private void PreviewComposeMessage(string conversationID, ObservableCollection<AddressViewModel> recipients, SendMessageData dat)
        {
            try
            {
               
                ConversationViewModel newCVM = Utilities.SharedDataService.GetConversation(conversationID);

                if (newCVM == null)
                {
                    Conversation conversation = new Conversation
                    {
                        ConversationId = conversationID,
                        Date = DateTime.Now,
                        IsDeleting = false,
                    };

                    newCVM = new ConversationViewModel(conversation);
                }

                // Walks the conversation's messages backwards and clears the last-message flag on
                // sent messages, so that afterwards only the new message carries that flag among
                // sent ones.
                if (newCVM.Messages.Count > 0)
                {
                    for (int i = newCVM.Messages.Count - 1; i >= 0; i--)
                    {
                        MessageViewModel existingCVM = newCVM.Messages[i];
                        if (existingCVM.IsLastMessage && existingCVM.Message.IsSentMessage == true)
                        {
                            existingCVM.IsLastMessage = false;
                        }
                    }
                }

                WinWELNEFENDataLibrary.Models.Message message = null;

                MessageViewModel newVM = null;

                if (dat.Attachments.Count > 0)
                {
                    // One message per attachment: three photos with text produce three messages
                    // whose bodies start null, and the block after the loop sets the text on the
                    // third.
                    foreach (AttachmentViewModel at in dat.Attachments)
                    {
                        //New MMS message - Same composed message & attachment as VM = MessageViewModel
                        message = new WinWELNEFENDataLibrary.Models.Message
                        {
                            Date = DateTime.Now,
                            IsLocked = false,
                            MMSType = AttachmentType.TEXT_PLAIN,
                            Priority = 0,
                            SenderMDN = UserSettings.MDN,
                            Status = MessageStatus.Sending,
                            StorageLocation = MessageStorageLocation.SENTMESSAGE,
                            ConversationId = conversationID,
                            Body = null,
                            ContentEncoding = dat.ContentEncoding
                        };

                        newVM = new MessageViewModel(message);

                        if (newCVM.Recipients.Count > 1)
                        {
                            newVM.Message.Type = MessageType.GroupMMS;
                        }
                        else
                        {
                            newVM.Message.Type = MessageType.COMMON;
                        }

                        //Set Converstion VM
                        newVM.ConversationViewModel = newCVM;


                        if (newVM.Attachment != null)
                        {
                            newVM.Attachment = null;
                        }
                        newVM.Attachment = at;
                        // The attachment is also added to the conversation's AllAttachments and
                        // tagged with the conversation's Id.
                        newVM.ConversationViewModel.AllAttachments.Add(at);
                        at.ConversationId = newCVM.Conversation.Id;

                        newVM.Message.Type = MessageType.GroupMMS;
                        //Track our compose message for Mass sent category
                        ComposedMessages.Add(newVM);

                        // Subscribed before AddMessage, so the conversation's handler receives
                        // every property change the message raises from here on.
                        newVM.PropertyChanged += new PropertyChangedEventHandler(newCVM.newVM_PropertyChanged);

                        newCVM.AddMessage(newVM);

                        // LastMessage and ComposedConversation are reassigned on every iteration;
                        // after the loop they hold the final attachment's message and this
                        // conversation.
                        newCVM.LastMessage = newVM;
                        ComposedConversation = newCVM;
                    }

                    // The Contains check keeps one entry per conversation even when several
                    // attachments or several PreviewComposeMessage calls target the same
                    // conversation.
                    if (!ComposedConversations.Contains(newCVM))
                    {
                        ComposedConversations.Add(newCVM);
                    }

                    // The last entry of ComposedMessages is the message from the final attachment
                    // just added; it gets the text body and the last-message flag. Its body is
                    // collapsed when the text is blank, such as a photo sent without text.
                    if (ComposedMessages.Count > 0)
                    {
                        ComposedMessages[ComposedMessages.Count - 1].Message.Body = dat.MessageText;
                        if (!string.IsNullOrWhiteSpace(dat.MessageText))
                        {
                            ComposedMessages[ComposedMessages.Count - 1].IsBodyVisible = Visibility.Visible;
                        }
                        else
                        {
                            ComposedMessages[ComposedMessages.Count - 1].IsBodyVisible = Visibility.Collapsed;
                        }
                        ComposedMessages[ComposedMessages.Count - 1].IsLastMessage = true;
                    }
                }
                else
                {
                    //SMS
                    message = new WinWELNEFENDataLibrary.Models.Message
                    {
                        Body = dat.MessageText,
                        Date = DateTime.Now,
                        IsLocked = false,
                        MMSType = AttachmentType.TEXT_PLAIN,
                        Priority = 0,
                        SenderMDN = UserSettings.MDN,
                        Status = MessageStatus.Sending,
                        StorageLocation = MessageStorageLocation.SENTMESSAGE,
                        ConversationId = conversationID,
                        ContentEncoding = dat.ContentEncoding
                    };

                    newVM = new MessageViewModel(message);

                    if (newCVM.Recipients.Count > 1)
                    {
                        newVM.Message.Type = MessageType.GroupMMS;
                    }
                    else
                    {
                        newVM.Message.Type = MessageType.COMMON;
                    }
                    newVM.ConversationViewModel = newCVM;
                    // An SMS preview is flagged as the last message when it is created; the MMS
                    // path sets the flag only on its final message.
                    newVM.IsLastMessage = true;
                    //Track our compose message for Mass sent category
                    ComposedMessages.Add(newVM);

                    newVM.PropertyChanged += new PropertyChangedEventHandler(newCVM.newVM_PropertyChanged);

                    newCVM.AddMessage(newVM);

                    newCVM.LastMessage = newVM;

                    ComposedConversation = newCVM;
                    if (!ComposedConversations.Contains(newCVM))
                    {
                        ComposedConversations.Add(newCVM);
                    }


                    // A blank or whitespace body is collapsed; because SendMessageToReceipients is
                    // public, dat may arrive here without passing OnSend's text check.
                    if (!string.IsNullOrWhiteSpace(newVM.Message.Body))
                    {
                        newVM.IsBodyVisible = Visibility.Visible;
                    }
                    else
                    {
                        newVM.IsBodyVisible = Visibility.Collapsed;
                    }
                }

                // The sound plays once per call, so a mass send to three recipients plays it three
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

        private ConversationViewModel _composedConversation;
        /// <summary>
        /// Points to the conversation of the most recent preview; after a mass send it is the last
        /// recipient's conversation. SendMessageToReceipients does not clear it; only ClearData
        /// does.
        /// </summary>
        public ConversationViewModel ComposedConversation
        {
            get
            {
                return _composedConversation;
            }
            set
            {
                _composedConversation = value;
                RaisePropertyChanged(() => ComposedConversation);
            }
        }

        void OnAttachments_Click()
        {

        }

        /// <summary>
        /// Opens the contact picker as a modal dialog and, if the user confirms, appends each
        /// chosen contact's default address. Contacts without a default address and duplicates are
        /// skipped; reaching 20 recipients shows a message and stops, so the remaining contacts are
        /// not added. Exceptions are logged and swallowed.
        /// </summary>
        void OnContacts()
        {
            try
            {
                ContactsSelectionWindow window = null;
                window = new ContactsSelectionWindow();
                ContactsSelectionViewModel vm = new ContactsSelectionViewModel();
                window.DataContext = vm;
                // Topmost keeps the dialog above other windows while it is open; it is reset after
                // ShowDialog returns.
                window.Topmost = true;
                if (window.ShowDialog() == true)
                {
                    AddressViewModel addressVM;
                    foreach (ContactViewModel cvm in vm.SelectedContacts)
                    {
                        addressVM = cvm.GetDefaultAddressVM();
                        if (addressVM != null)
                        {
                            // Contains uses the element type's equality, which is reference
                            // equality unless AddressViewModel overrides Equals; duplicates under
                            // that test are skipped.
                            if (!Recipients.Contains(addressVM))
                            {
                                // Example: with 19 recipients and three picked contacts, the first
                                // is added, and the second triggers the message and the break.
                                if (Recipients.Count < 20)
                                {
                                    Recipients.Add(addressVM);
                                    RaisePropertyChanged(() => DefaultText);
                                }
                                else
                                {
                                    MessageBox.Show("Maximum Limit of Recipients exceeded. Only maximum of 20 Recipients can be added to a conversation.", "Message+", MessageBoxButton.OK);
                                    break;
                                }
                            }
                        }
                    }
                    // The assignment raises the notification; the value that is read back still
                    // comes from the getter's recount.
                    if (Recipients.Count > 1)
                    {
                        IsJustMeVisible = Visibility.Visible;
                    }
                    else
                    {
                        IsJustMeVisible = Visibility.Collapsed;
                    }
                }
                window.Topmost = false;
                vm = null;
                window = null;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Resets the compose state for a new draft. The lazily created collections are set to
        /// null, and their getters create fresh empty ones on the next read; IsJustMe is set last,
        /// which also refreshes DefaultText.
        /// </summary>
        public void ClearData()
        {
            try
            {
                MessageText = string.Empty;
                Recipients = null;
                ComposedConversation = null;
                ComposedConversations = null;
                ComposedMessages = null;
                SelectedAttachments = null;
                IsJustMeVisible = Visibility.Collapsed;
                IsJustMe = false;
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Rebuilds FilteredAddresses from Addresses.AddressViewModels. A non-blank filter keeps
        /// addresses whose trimmed Content contains the trimmed filter, ignoring case, so the
        /// filter " AN " matches "joanne". Results are sorted by Content, and Distinct drops
        /// repeated instances without changing that order. On an error the previous list remains.
        /// </summary>
        private void SetAddressFilter()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(AddressFilterText))
                {
                    IEnumerable<AddressViewModel> items = ((from avm in Addresses.AddressViewModels where (avm.Address.Content.Trim().ToLower().Contains(AddressFilterText.Trim().ToLower())) select avm).OrderBy(avm => avm.Address.Content)).Distinct();
                    FilteredAddresses = items.ToList();
                }
                else
                {
                    IEnumerable<AddressViewModel> items = (from avm in Addresses.AddressViewModels select avm).OrderBy(avm => avm.Address.Content).Distinct();
                    FilteredAddresses = items.ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private bool CheckAttachmentAlreadyAdded(string FilePath)
        {
            bool isAlreadyAdded = false;
            try
            {
                if (SelectedAttachments != null)
                {
                    if (SelectedAttachments.Count > 0)
                    {
                        foreach (AttachmentViewModel avm in SelectedAttachments)
                        {
                            if (avm.Attachment.FilePath == FilePath)
                            {
                                isAlreadyAdded = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            return isAlreadyAdded;
        }
        /// <summary>
        /// Adds the file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="Mimetype">The mimetype.</param>
        public void Addfile(FileInfo file, AttachmentType Mimetype)
        {
            // A null file leaves everything unchanged.
            if (file == null)
            {
                return;
            }
            try
            {
                // Copies the file into a per-type folder under UserSettings.RootAttachmentPath,
                // makes a thumbnail for images and a placeholder path for audio, video and vCard,
                // then registers the file through AddAttachment. Failures are logged or reported
                // rather than thrown.
                string path2 = string.Empty;
                string newFilepath = string.Empty;
                var thumbPath = string.Empty;
                string original = string.Empty;
                switch (Mimetype)
                {
                    case AttachmentType.AUDIO:
                        path2 = UserSettings.RootAttachmentPath + "\\Audio\\";
                        break;

                    case AttachmentType.IMAGE:
                        path2 = UserSettings.RootAttachmentPath + "\\Images\\";
                        break;

                    case AttachmentType.LINK:
                        path2 = UserSettings.RootAttachmentPath + "\\Link\\";
                        break;

                    case AttachmentType.MAP:
                        path2 = UserSettings.RootAttachmentPath + "\\Maps\\";
                        break;

                    case AttachmentType.VCARD:
                        path2 = UserSettings.RootAttachmentPath + "\\vCard\\";
                        break;

                    case AttachmentType.VIDEO:
                        path2 = UserSettings.RootAttachmentPath + "\\Video\\";
                        break;

                }
                // The target name is the original name, then a timestamp in ddMMyyHHmmss, then the
                // original extension, such as "photo" plus 12 digits plus ".png". Two adds of the
                // same file within one second get the same name; the File.Exists check then skips
                // the copy and reuses the existing file.
                var r = Path.GetFileNameWithoutExtension(file.FullName) + DateTime.Now.ToString("ddMMyyHHmmss") + Path.GetExtension(file.FullName);
                newFilepath = path2 + r;
                if (!File.Exists(newFilepath))
                {
                    try
                    {
                        if (Mimetype == AttachmentType.IMAGE)
                        {
                            // 1258291.2 bytes is 1.2 × 1,048,576, the 1.2 MB limit in the message
                            // below. Images above it are passed to ImageResizer instead of being
                            // refused; other types above it are refused and nothing is added.
                            if (file.Length > 1258291.2)
                            {
                                ImageResizer.Resize(newFilepath, file.FullName);
                            }
                            else
                            {
                                System.IO.File.Copy(file.FullName, newFilepath); //copy it    
                            }
                        }
                        else
                        {
                            if (file.Length > 1258291.2)
                            {
                                MessageBox.Show("Maximum size of the attachment exceeded. Please try attaching a smaller file which is within 1.2mb.", "Message+");
                                // Returns before AddAttachment, so an oversized non-image file
                                // leaves SelectedAttachments and the size total unchanged.
                                return;
                            }
                            else
                            {
                                System.IO.File.Copy(file.FullName, newFilepath); //copy it    
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        // A failed copy is only logged; execution continues, and the attachment is
                        // still registered with the target path.
                        Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                    }
                }

                if (Mimetype == AttachmentType.IMAGE)
                {
                    try
                    {
                        BitmapImage bi3 = new BitmapImage();

                        bi3.BeginInit();
                        bi3.UriSource = new Uri(newFilepath);
                        // OnLoad makes WPF read the whole image during EndInit and then release
                        // the file, so the copied attachment is not left locked.
                        bi3.CacheOption = BitmapCacheOption.OnLoad;
                        bi3.EndInit();

                        if (bi3.PixelWidth > 160)
                        {
                            bi3.DecodePixelWidth = 250;
                        }

                        //Save thumbnail
                        var q = Path.GetFileNameWithoutExtension(file.FullName);
                        q = q + DateTime.Now.ToString("ddMMyyHHmmss") + ".jpg";
                        thumbPath = UserSettings.RootAttachmentPath + "\\Thumbnails\\" + q;

                        // FileMode.CreateNew throws if a thumbnail with this name already exists;
                        // the catch then falls back to the packaged placeholder image.
                        FileStream stream = new FileStream(thumbPath, FileMode.CreateNew);
                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bi3));
                        encoder.Save(stream);
                        stream.Close();
                    }
                    catch (Exception ex)
                    {
                        // On any thumbnail failure, the attachment still goes ahead with a
                        // placeholder resource path, and the error goes to ExceptionHandler at
                        // high priority instead of the log.
                        thumbPath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_picture.png";
                        ExceptionHandler.HandleException(ex, ex.Message, WinWELNEFENCommon.Enums.ExceptionPriority.High);
                    }
                }
                else
                {
                    // Non-image types get a packaged placeholder; types with no case here, such as
                    // LINK and MAP, keep an empty thumbnail path.
                    switch (Mimetype)
                    {
                        case AttachmentType.AUDIO:
                            thumbPath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_audio.png";
                            break;

                        case AttachmentType.VIDEO:
                            thumbPath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_video.png";
                            break;

                        case AttachmentType.VCARD:
                            thumbPath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_picture.png";
                            break;

                        case AttachmentType.IMAGE:
                            thumbPath = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_picture.png";
                            break;
                    }
                }
                try
                {
                    // r, the timestamped name, becomes the attachment's FileName.
                    AddAttachment(r, newFilepath, thumbPath, Mimetype);
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Wraps a file that is already in the attachment folders as an AttachmentViewModel, adds
        /// its size to TotalSizeOfAttachments and appends it to SelectedAttachments. It subscribes
        /// to the view model's changes, so a later Removed command takes the attachment out again
        /// and subtracts the same size.
        /// </summary>
        public void AddAttachment(string filename, string filePath, string thumbnailPath, AttachmentType mimeType)
        {
            try
            {
                Attachment attachment = new Attachment
                {
                    FileName = filename,
                    FilePath = filePath,
                    MIMEType = mimeType,
                    ThumbnailPath = thumbnailPath
                };
                AttachmentViewModel vm = new AttachmentViewModel(attachment);
                 FileInfo info;
                 try
                 {
                     // If the size cannot be read, the error is logged and the attachment is still
                     // added with no size recorded; a later removal subtracts whatever
                     // AttachmentFileSize holds.
                     info = new FileInfo(filePath);
                     TotalSizeOfAttachments += info.Length;
                     vm.AttachmentFileSize = info.Length;
                 }
                 catch (Exception ex)
                 {
                     Logger.Log(new LogEntry(ex.Message));
                 }
                SelectedAttachments.Add(vm); // switch to object collection and fire property changed event for image textblock
                vm.PropertyChanged += new PropertyChangedEventHandler(AttachmentViewModel_PropertyChanged);
                RaisePropertyChanged("IsAttachmentPresent");
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Reacts only to "Command" changes from attachment view models. A Removed command takes
        /// the attachment out of SelectedAttachments and subtracts its recorded size: with 300 KB
        /// and 200 KB attached the total is 500 KB, and removing the 200 KB file leaves 300 KB.
        /// </summary>
        public void AttachmentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "Command":
                        if (sender == null)
                        {
                            return;
                        }
                        var av = (AttachmentViewModel)sender;
                        if (av != null)
                        {
                            if (av.Command == AttachmentViewModelCommands.Removed)
                            {
                                // A repeated Removed signal changes nothing, because the size is
                                // subtracted only while the attachment is still in the list.
                                if (SelectedAttachments.Contains(av))
                                {
                                    SelectedAttachments.Remove(av);
                                    TotalSizeOfAttachments -= av.AttachmentFileSize;
                                    RaisePropertyChanged("IsAttachmentPresent");
                                }
                            }
                        }

                        break;
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// One-shot timer that ShowImageEditorWindow uses to drop the editor's Topmost after one
        /// second; it is created once and reused on later openings.
        /// </summary>
        private DispatcherTimer timer3;
        /// <summary>
        /// Opens the image editor non-modally for ImgEditorVM, which must be assigned before this
        /// call. Attaching stays disabled until the editor reports Attached or its window closes.
        /// The window is forced to the front, and timer3 drops its Topmost one second later.
        /// </summary>
        public void ShowImageEditorWindow()
        {
            ImgEditorVM.Attached += new EventHandler(ImgEditorVM_Attached);

            imgEditorWindow = new ImageEditorWindow();

            imgEditorWindow.Closed += new EventHandler(imgEditorWindow_Closed);

            imgEditorWindow.DataContext = ImgEditorVM;
            imgEditorWindow.Show();
            imgEditorWindow.Topmost = true;
            imgEditorWindow.BringIntoView();
            imgEditorWindow.Activate();
            IsAttachmentEnabled = false;
            IsAttachmentChecked = true;
            if (timer3 == null)
            {
                timer3 = new DispatcherTimer();
                timer3.Interval = new TimeSpan(0, 0, 0, 1);
                timer3.Tick += new EventHandler(timer_Tick3);
            }
            timer3.Start();
        }

        private void timer_Tick3(object sender, EventArgs e)
        {
            // Stopped first, so each Start produces exactly one tick.
            timer3.Stop();
            try
            {
                if (imgEditorWindow != null)
                {
                    imgEditorWindow.Topmost = false;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised after the editor finishes, whether or not an image was added.
        /// </summary>
        public event EventHandler AttachComplete;
        public ImageEditorWindow imgEditorWindow;
        /// <summary>
        /// Handles the editor's Attached event. A null or foreign sender just closes the editor; an
        /// ImageEditorViewModel sender has its FinalImagePath added as an image through Addfile.
        /// Every path clears ImgEditorVM, closes the window, raises AttachComplete and re-enables
        /// attaching.
        /// </summary>
        private void ImgEditorVM_Attached(object sender, EventArgs e)
        {
            if (sender == null)
            {
                ImgEditorVM = null;
                imgEditorWindow.Close();
                AttachComplete(this, null);
                IsAttachmentEnabled = true;
                return;
            }

            // This is an exact type check, so a subclass of ImageEditorViewModel is treated like a
            // foreign sender and nothing is attached.
            if (sender.GetType() != typeof(ImageEditorViewModel))
            {
                ImgEditorVM = null;
                imgEditorWindow.Close();
                AttachComplete(this, null);
                IsAttachmentEnabled = true;
                return;
            }

            ImageEditorViewModel imgEdtVM = (ImageEditorViewModel)sender;

            FileInfo fInfo = new FileInfo(imgEdtVM.FinalImagePath);

            // The edited image goes through the same copy, resize and thumbnail steps as a file
            // picked from disk.
            Addfile(fInfo, AttachmentType.IMAGE);

            ImgEditorVM = null;
            imgEditorWindow.Close();
            AttachComplete(this, null);
            IsAttachmentEnabled = true;
        }

        private void imgEditorWindow_Closed(object sender, EventArgs e)
        {
            // Covers a window the user closes without attaching, where ImgEditorVM_Attached never
            // runs.
            IsAttachmentEnabled = true;
        }

        #endregion Private Methods
    }
}
