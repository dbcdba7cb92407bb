using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VzMessagingClientLib;
using WinWELNEFENClient.Utilities;
using WinWELNEFENCommon;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using Xunit;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// Compose and send against the stand-in messaging server, from what SenMessageHelper.Send
    /// stores. SenMessageHelper, the compose and conversation view-models and IMAPAdapter's send
    /// do not load under Mono (WPF values, Application, SharedDataService), so the tests start at
    /// CommandManager and SyncManager, and neither the Sent marking nor the view-models' refusal
    /// of a send with no recipient or text is reached. The test's own database is A's.
    /// </summary>
    public class ComposeTests : TempDatabase
    {
        private const string A = "2125550101", B = "2125550102", C = "2125550103";

        /// <summary>
        /// Stores a message to the conversation as SenMessageHelper.Send does; gives its send event.
        /// </summary>
        private static int Store(Message message, Attachment attachment, params string[] to)
        {
            var conversation = new Conversation { ConversationId = string.Join(";", to) };
            Assert.True(conversation.Save());
            message.SenderMDN = A;
            message.Date = DateTime.Now;
            message.ConversationId = conversation.ConversationId;
            message.LocalConversationId = conversation.Id;
            message.StorageLocation = MessageStorageLocation.SENTMESSAGE;
            message.Status = MessageStatus.ToBeDelivered;
            int eventId = CommandManager.InsertMessageWithAttachment(message, attachment, to.Select(x => new DeliveryStatus { MDN = x, Status = MessageStatus.ToBeDelivered }).ToList(), conversation.ConversationId);
            Assert.True(eventId > 0);
            // SendMessageToServer: the local id stands for the last message until a sync.
            conversation.HighestMessageID = message.Id;
            Assert.True(conversation.Update());
            return eventId;
        }

        [Fact]
        public void GroupMessageWithAPictureReachesBothRecipientsWithItsDeliveryStatuses()
        {
            using (var server = new StandInServer(A, B, C))
            {
                UserSettings.RootAttachmentPath = Path.Combine(Path.GetDirectoryName(DBManager.GetDbPath()), "Attachments");
                string picture = Path.Combine(Path.GetDirectoryName(DBManager.GetDbPath()), "pic.png");
                File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
                var message = new Message { Body = "hi both", Type = MessageType.GroupMMS };
                int eventId = Store(message, new Attachment { FileName = "pic.png", FilePath = picture, MIMEType = AttachmentType.Image }, B, C);

                // 0 is what SenMessageHelper's worker has to read as sent.
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A).SendMessage(eventId));
                Message sent = QueryManager.GetMessageById(message.Id);
                Assert.All(QueryManager.GetDeliveryStatusByMessageId(sent.Id), d => Assert.Equal(sent.WELNEFENMessageId, d.WELNEFENMessageId));

                // The sender's sync: both recipients' statuses, and the server's UID for the last message.
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A).PerformSync());
                Assert.Equal(new[] { B + " Delivered", C + " Delivered" }, QueryManager.GetDeliveryStatusByMessageId(sent.Id).Select(d => d.MDN + " " + d.Status).OrderBy(s => s));
                Assert.Equal(sent.UID, QueryManager.GetConversationByConversationId(B + ";" + C).HighestMessageID);
                Assert.Single(QueryManager.GetAttachmentByMessageUId(sent.UID));

                foreach (string[] other in new[] { new[] { B, A + ";" + C }, new[] { C, A + ";" + B } })
                {
                    using (new OtherDatabase())
                    {
                        UserSettings.RootAttachmentPath = Path.Combine(Path.GetDirectoryName(DBManager.GetDbPath()), "Attachments");
                        Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(other[0]).PerformSync());
                        Message received = QueryManager.GetMessagesByconversationId(QueryManager.GetConversationLocalIDByConversationID(other[1])).Single();
                        Assert.Equal(new[] { A, "hi both" }, new[] { received.SenderMDN, received.Body });
                        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(QueryManager.GetAttachmentByMessageUId(received.UID).Single().FilePath));
                    }
                }
            }
        }

        [Fact]
        public void EmojiTextArrivesAsTheSameTextAndStaysSoForTheSender()
        {
            using (var server = new StandInServer(A, B))
            {
                // ComposeViewModel.OnSend with emoji in the text.
                const string text = "café 0xF00x9F0x980x80";
                var message = new Message { Body = TextEncodeAndDecoder.EncodeMessageToBase64(text), ContentEncoding = MessageContentEncoding.Base64 };
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A).SendMessage(Store(message, null, B)));

                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A).PerformSync());
                Message own = QueryManager.GetMessageById(message.Id);
                Assert.Equal(MessageContentEncoding.Base64, own.ContentEncoding);
                Assert.Equal(text, TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(own.Body));
                using (new OtherDatabase())
                {
                    Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(B).PerformSync());
                    Message received = QueryManager.GetMessageByUId(1);
                    Assert.Equal(MessageContentEncoding.Base64, received.ContentEncoding);
                    Assert.Equal(text, TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(received.Body));
                }
            }
        }

        [Fact]
        public void AnOfflineSendIsQueuedAndTheNextStartSendsItOnceWithoutItsLinkPreview()
        {
            using (var server = new StandInServer(A, B))
            {
                // IMAPAdapter.SendMessage returned CONNECTION_ERROR: the event stays. Link_Worker_DoWork
                // has stored the link's preview (the page is not served, so no icon file).
                var message = new Message { Body = "later, see http://localhost:1/x" };
                int eventId = Store(message, null, B);
                Assert.True(CommandManager.SaveLinkPreviewInfoWithId("http://localhost:1/x", Path.Combine(Path.GetDirectoryName(DBManager.GetDbPath()), "x.ico"), message.Id));

                // WELNEFENMainViewModel.SendPendingMessages -> IMAPAdapter.SendMessage.
                Event queued = QueryManager.GetAllEvents().Single(e => e.Action == EventAction.Send || e.Action == EventAction.SendFailed);
                Assert.Equal(eventId, queued.Id);
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A).SendMessage(queued.Id));
                Assert.True(QueryManager.GetMessageById(message.Id).UID > 0);
                Assert.Empty(QueryManager.GetAllEvents());
            }
        }
    }
}
