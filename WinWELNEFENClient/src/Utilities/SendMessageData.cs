using System.Collections.Generic;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.Utilities
{
    /// <summary>
    /// One send, as the compose and conversation views build it: the encoded text, the
    /// attachments and recipients, and the preview conversations and messages that
    /// SenMessageHelper stores and sends, with the delivery records it makes for them.
    /// </summary>
    public class SendMessageData
    {
        public SendMessageData()
        {
            Attachments = new List<AttachmentViewModel>();
            Recipients = new List<AddressViewModel>();
            ComposedConversations = new List<ConversationViewModel>();
            ComposedMessages = new List<MessageViewModel>();
            ComposedDeliveryStatus = new List<DeliveryStatus>();
        }

        public string MessageText { get; set; }

        public MessageContentEncoding ContentEncoding { get; set; }

        public bool IsSendMsgSoundOn { get; set; }

        public List<AttachmentViewModel> Attachments { get; private set; }

        public List<AddressViewModel> Recipients { get; private set; }

        public List<ConversationViewModel> ComposedConversations { get; private set; }

        public List<MessageViewModel> ComposedMessages { get; private set; }

        public List<DeliveryStatus> ComposedDeliveryStatus { get; private set; }
    }
}
