using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using WinWELNEFENClient.Converters;
using WinWELNEFENClient.Helpers;
using WinWELNEFENClient.Utilities;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// One message of a conversation as its bubble, preview and list item show it. Its context
    /// menu actions set Command, which the owning ConversationViewModel acts on.
    /// </summary>
    public class MessageViewModel : BaseViewModel, IMessageDateTime
    {
        public MessageViewModel(Message message)
        {
            _message = message;
        }

        private Message _message;
        public Message Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
                RaisePropertyChanged(() => Date);
                RaisePropertyChanged(() => DisplayStatus);
            }
        }

        public DateTime Date
        {
            get { return Message == null ? DateTime.MinValue : Message.Date; }
        }

        private AttachmentViewModel _attachment;
        /// <summary>
        /// The message's attachment; read from the database while none is held, so an attachment
        /// saved after the message shows on the next read.
        /// </summary>
        public AttachmentViewModel Attachment
        {
            get
            {
                if (_attachment == null && Message != null)
                {
                    Attachment attachment = QueryManager.GetAttachmentByMessageId(Message.Id).FirstOrDefault();
                    if (attachment != null)
                        _attachment = new AttachmentViewModel(attachment);
                }
                return _attachment;
            }
            set
            {
                _attachment = value;
                RaisePropertyChanged(() => Attachment);
            }
        }

        internal ConversationViewModel _conversationViewModel;
        public ConversationViewModel ConversationViewModel
        {
            get { return _conversationViewModel; }
            set { _conversationViewModel = value; }
        }

        public MessageGroup Group { get; set; }

        /// <summary>
        /// The delivery label of a sent message (Delivered, Sending..., Sent, Failed).
        /// </summary>
        public string DisplayStatus
        {
            get { return Message == null ? string.Empty : (string)new MessageStatusToTextConverter().Convert(Message.Status, typeof(string), null, null); }
        }

        private bool _isSelected;
        /// <summary>
        /// Ticked in edit mode; the conversation's delete takes the ids of the ticked messages.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (ConversationViewModel != null && Message != null)
                {
                    ConversationViewModel.SelectedMessages.Remove(Message.Id);
                    if (value)
                        ConversationViewModel.SelectedMessages.Add(Message.Id);
                }
                RaisePropertyChanged(() => IsSelected);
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
            }
        }

        private bool _isLastMessage;
        public bool IsLastMessage
        {
            get { return _isLastMessage; }
            set
            {
                _isLastMessage = value;
                RaisePropertyChanged(() => IsLastMessage);
            }
        }

        private Visibility _isBodyVisible = Visibility.Visible;
        public Visibility IsBodyVisible
        {
            get { return _isBodyVisible; }
            set
            {
                _isBodyVisible = value;
                RaisePropertyChanged(() => IsBodyVisible);
            }
        }

        private MessageViewModelCommands _command;
        /// <summary>
        /// Raised on every set, so the same action can be asked twice.
        /// </summary>
        public MessageViewModelCommands Command
        {
            get { return _command; }
            set
            {
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }

        private FlowDocument _document;
        /// <summary>
        /// The body as the bubble shows it; built on first use.
        /// </summary>
        public FlowDocument Document
        {
            get
            {
                if (_document == null && Message != null)
                    _document = BuildDocument(null);
                return _document;
            }
            set { _document = value; }
        }

        /// <summary>
        /// A document of the bubble's own: a FlowDocument has one host at a time, and a message's
        /// bubble is made again each time its conversation reloads.
        /// </summary>
        public FlowDocument BubbleDocument
        {
            get { return Message == null ? null : BuildDocument(null); }
        }

        private FlowDocument _lastMessageDocument;
        /// <summary>
        /// The body as the conversation list shows it, with the list's search text marked.
        /// </summary>
        public FlowDocument LastMessageDocument
        {
            get
            {
                if (_lastMessageDocument == null && Message != null)
                    ConstructLastMessageFlowDocument();
                return _lastMessageDocument;
            }
            set { _lastMessageDocument = value; }
        }

        public void ConstructLastMessageFlowDocument()
        {
            _lastMessageDocument = BuildDocument(ConversationViewModel == null ? null : ConversationViewModel.SearchText);
            RaisePropertyChanged(() => LastMessageDocument);
        }

        private FlowDocument BuildDocument(string searchText)
        {
            string body = (string)new MessageBodyToDecodeConverter().Convert(Message, typeof(string), null, null);
            Paragraph p = new Paragraph();
            int start = string.IsNullOrEmpty(searchText) ? -1 : body.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
                p.Inlines.Add(new Run(body));
            else
            {
                p.Inlines.Add(new Run(body.Substring(0, start)));
                p.Inlines.Add(new Run(body.Substring(start, searchText.Length)) { Background = Brushes.Yellow });
                p.Inlines.Add(new Run(body.Substring(start + searchText.Length)));
            }
            MessageTextToFlowDocumentConverter converter = new MessageTextToFlowDocumentConverter();
            converter.FindEmoji(ref p, body, EmojiHelper.EmojiIconSize.Normal);
            converter.FindLink(ref p, body, 12);
            return new FlowDocument(p);
        }

        /// <summary>
        /// Takes the link preview saved for this message since it was shown.
        /// </summary>
        public void LoadLinks()
        {
            _attachment = null;
            RaisePropertyChanged(() => Attachment);
        }

        /// <summary>
        /// Whether the record is this message's row.
        /// </summary>
        public bool Compare(Message record)
        {
            return record != null && Message != null && record.Id == Message.Id;
        }

        public int CompareTo(IMessageDateTime other)
        {
            if (other == null)
                return 1;
            return Date.CompareTo(other.Date);
        }

        // The bubble's context menu.
        public DelegateCommand ReplyCommand { get { return new DelegateCommand(OnReply, () => true); } }
        public DelegateCommand ForwardCommand { get { return new DelegateCommand(OnForward, () => true); } }
        public DelegateCommand CopyMessageTextCommand { get { return new DelegateCommand(OnCopyMessageText, () => true); } }
        public DelegateCommand DeleteCommand { get { return new DelegateCommand(OnDelete, () => true); } }
        public DelegateCommand ShowMessageInfoCommand { get { return new DelegateCommand(OnShowMessageInfo, () => true); } }

        /// <summary>
        /// Shows this message's info in its conversation's window.
        /// </summary>
        public void OnShowMessageInfo()
        {
            if (ConversationViewModel == null)
                return;
            ConversationViewModel.SelectedMessage = this;
            ConversationViewModel.OnShowShowMessageInfo();
        }

        public void OnReply()
        {
            Command = MessageViewModelCommands.Reply;
        }

        public void OnForward()
        {
            Command = MessageViewModelCommands.Forward;
        }

        public void OnDelete()
        {
            Command = MessageViewModelCommands.Delete;
        }

        public void OnCopyMessageText()
        {
            try
            {
                Clipboard.SetText(TextEncodeAndDecoder.DecodeEmojiCodes((string)new MessageBodyToDecodeConverter().Convert(Message, typeof(string), null, null)));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
}
