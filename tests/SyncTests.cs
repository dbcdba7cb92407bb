/*
 * Drives the sync engine, SyncManager, against StandInServer. A test stores and sends messages
 * from its own database through the inherited Send. It then opens an OtherDatabase so that the
 * receiving device's sync writes into a separate file, and checks both the events raised and the
 * rows saved. DBManager holds one static path, so every QueryManager call inside an OtherDatabase
 * block reads that device's file. The idle tests run the blocking WaitForIdleNotification on a
 * task and release it from another session by sending, typing or aborting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VzMessagingClientLib;
using WinWELNEFENCommon;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using Xunit;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// The sync engine against the stand-in messaging server. The test's own database is the
    /// sender's; an OtherDatabase is another device's (DBManager has one path at a time).
    /// </summary>
    public class SyncTests : TempDatabase
    {
        /// <summary>
        /// These numbers are passed to StandInServer as its accounts. They serve both as sender MDN
        /// and as conversation ID, since on the receiving side a conversation is keyed by the other
        /// party's number.
        /// </summary>
        private const string A = "2125550101", B = "2125550102", C = "2125550103";

        /// <summary>
        /// Bounds the wait to 10 seconds so a missing notification fails the test instead of
        /// hanging it. The tests expect 1 after a send, 5 after typing and 4 after AbortIdle.
        /// </summary>
        private static int Wait(Task<int> idle)
        {
            Assert.True(idle.Wait(10000), "no idle notification");
            return idle.Result;
        }

        [Fact]
        public void FullSyncSavesConversationsMessagesAndAttachmentsBeforeItsEvents()
        {
            using (var server = new StandInServer(A, B, C))
            {
                // The picture sits beside the sender's database file and is written before the
                // switch to another device's database.
                string picture = Path.Combine(Path.GetDirectoryName(DBManager.GetDbPath()), "pic.png");
                File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
                // Keeps hello's UID, because hello is the oldest message and is later expected to
                // arrive last and to have no attachment.
                int hello = Send(server, A, B, "hello").UID;
                // Hello, these 14 and the picture make 16 messages from A. With C's message the
                // server holds 17, which is the ModSequence expected at the end.
                for (int i = 0; i < 14; i++)
                {
                    Send(server, A, B, "more");
                }
                Send(server, A, B, "a picture", new Attachment { FileName = "pic.png", FilePath = picture, MIMEType = AttachmentType.Image });
                Send(server, C, B, "from C");

                using (new OtherDatabase())
                {
                    // Points attachment downloads into the receiving device's folder, so the
                    // stored FilePath can be read back.
                    UserSettings.RootAttachmentPath = Path.Combine(Path.GetDirectoryName(DBManager.GetDbPath()), "Attachments");
                    var conversations = new List<Tuple<FetchConversationEventArgs, Message>>();
                    var messages = new List<Tuple<FetchMessageEventArgs, Message>>();
                    SyncManager sync = server.Manager(B);
                    // Both handlers look up the stored row when the event fires, so a null lookup
                    // would show an event raised before its data was saved.
                    sync.FetchConversationEvent += (s, e) => conversations.Add(Tuple.Create(e, QueryManager.GetMessageByUId(e.highestUid)));
                    sync.FetchMessageEvent += (s, e) => messages.Add(Tuple.Create(e, QueryManager.GetMessageByUId(e.uid)));

                    Assert.Equal(SyncManager.CMD_SUCCESS, sync.PerformSync());

                    // C's conversation comes first because its message was sent last. The unread
                    // counts are 1 for C and 16 for A.
                    Assert.Equal(new[] { C, A }, conversations.Select(c => c.Item1.conversationID));
                    Assert.Equal(new[] { 1, 16 }, conversations.Select(c => c.Item1.unreadCount));
                    Assert.Equal(new[] { "from C", "a picture" }, conversations.Select(c => c.Item2.Body));
                    // Only 16 of the 17 messages are fetched during PerformSync. The seventeenth
                    // is hello, which the background worker delivers afterwards.
                    Assert.Equal(16, messages.Count);

                    // The oldest message comes after the first page, from the background worker.
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => messages.Count == 17, 10000));
                    Assert.Equal("hello", messages[16].Item2.Body);
                    Assert.All(messages, m => Assert.Equal(m.Item1.conversationID, m.Item2.ConversationId));
                    var fromA = QueryManager.GetMessagesByconversationId(QueryManager.GetConversationLocalIDByConversationID(A)).OrderBy(m => m.UID).ToList();
                    Assert.Equal(16, fromA.Count);
                    Assert.Equal(new[] { "hello", "a picture" }, new[] { fromA[0].Body, fromA[15].Body });
                    Assert.All(fromA, m => Assert.Equal(A, m.SenderMDN));
                    Assert.All(fromA, m => Assert.False(m.IsRead || m.IsSentMessage));
                    Assert.Equal(16, QueryManager.GetConversationByConversationId(A).UnReadMessageCount);
                    // The highest UID from A is the picture message. Its one attachment must hold
                    // the same three bytes that were written to the original file.
                    var attachment = QueryManager.GetAttachmentByMessageUId(fromA.Max(m => m.UID)).Single();
                    Assert.Equal(AttachmentType.Image, attachment.MIMEType);
                    Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(attachment.FilePath));
                    Assert.Empty(QueryManager.GetAttachmentByMessageUId(hello));

                    SyncStatus status = QueryManager.GetSyncStatus();
                    Assert.True(status.IsFullSyncDone);
                    // The saved ModSequence of 17 matches one step for each message sent, and the
                    // incremental sync below starts from it.
                    Assert.Equal(17, status.ModSequence);

                    // The next sync is incremental: nothing changed since the saved modseq.
                    messages.Clear();
                    Assert.Equal(SyncManager.CMD_SUCCESS, sync.PerformSync());
                    Assert.Empty(messages);
                }
            }
        }

        [Fact]
        public void SentMessageWakesTheIdlingRecipientAndReachesItsDatabase()
        {
            using (var server = new StandInServer(A, B))
            {
                // B's idle session opens while the sender's database is still current. It needs no
                // stored data.
                SyncManager idle = server.Manager(B);
                Assert.Equal(SyncManager.CMD_SUCCESS, idle.BeginXIdle());
                Task<int> notification = Task.Run(() => idle.WaitForIdleNotification());

                Message sent = Send(server, A, B, "are you there");
                // The send wakes B's idle with the code 1.
                Assert.Equal(1, Wait(notification));
                // SendMessage filled in the stored row's UID and server message ID. The delivery
                // status row carries the same ID.
                Assert.True(sent.UID > 0 && !string.IsNullOrEmpty(sent.WELNEFENMessageId));
                Assert.Equal(sent.WELNEFENMessageId, QueryManager.GetDeliveryStatusByMessageId(sent.Id).Single().WELNEFENMessageId);

                using (new OtherDatabase())
                {
                    var raised = new List<string>();
                    SyncManager sync = server.Manager(B);
                    sync.XUpdateEvent += (s, e) => raised.Add("xupdate " + string.Join(",", e.uidList));
                    sync.FetchMessageEvent += (s, e) => raised.Add("message " + e.uid + " " + e.priority + " " + QueryManager.GetMessageByUId(e.uid).Body);

                    // ProcessXUPDATE raises the list of changed UIDs first, then fetches each
                    // message and raises its event with priority 1.
                    Assert.Equal(SyncManager.CMD_SUCCESS, sync.ProcessXUPDATE());

                    Assert.Equal(new[] { "xupdate 1", "message 1 1 are you there" }, raised);
                    // The UID is 1 because this is the first message this server has stored.
                    Message received = QueryManager.GetMessageByUId(1);
                    Assert.Equal(A, received.ConversationId);
                    Assert.Equal(A, received.SenderMDN);
                    Assert.NotEqual(0, received.LocalConversationId);
                    // The new-message pop-up's query (WELNEFENMainView.Updateconworker_DoWork).
                    Notification popup = QueryManager.GetNotification("1").Single();
                    Assert.Equal(A, popup.ConversationID);
                    Assert.Equal("are you there", popup.MessageText);
                }
            }
        }

        [Fact]
        public void MarkReadAndDeleteChangeTheServerAndTheDatabase()
        {
            using (var server = new StandInServer(A, B, C))
            {
                Send(server, A, B, "one");
                Send(server, A, B, "two");
                Send(server, C, B, "three");

                using (new OtherDatabase())
                {
                    SyncManager sync = server.Manager(B);
                    Assert.Equal(SyncManager.CMD_SUCCESS, sync.PerformSync());
                    // Both conversations are read once after the sync. Their HighestMessageID
                    // values are the targets of the calls below.
                    Conversation withA = QueryManager.GetConversationByConversationId(A), withC = QueryManager.GetConversationByConversationId(C);

                    Assert.Equal(SyncManager.CMD_SUCCESS, sync.MarkConversationRead(A, withA.HighestMessageID));
                    Assert.All(QueryManager.GetMessagesByconversationId(withA.Id), m => Assert.True(m.IsRead));
                    Assert.Equal(0, QueryManager.GetConversationByConversationId(A).UnReadMessageCount);

                    // Deleting a single message only flags it as IsDeleting in the database, while
                    // deleting a conversation empties its message count.
                    Assert.Equal(SyncManager.CMD_SUCCESS, sync.MarkMessageDeleted(withA.HighestMessageID));
                    Assert.True(QueryManager.GetMessageByUId(withA.HighestMessageID).IsDeleting);
                    Assert.Equal(SyncManager.CMD_SUCCESS, sync.MarkConversationDeleted(C, withC.HighestMessageID));
                    Assert.Equal(0, QueryManager.GetConversationByConversationId(C).MessageCount);

                    // Another device of B finds the server's flags.
                    using (new OtherDatabase())
                    {
                        // A fresh device of B sees the server's flags: C's conversation is gone
                        // and only A's read message remains.
                        Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(B).PerformSync());
                        Assert.Null(QueryManager.GetConversationByConversationId(C));
                        Assert.True(QueryManager.GetMessagesByconversationId(QueryManager.GetConversationLocalIDByConversationID(A)).Single().IsRead);
                    }

                    // The sender's other device sees B's read as delivery statuses.
                    using (new OtherDatabase())
                    {
                        // A's fresh device stores its two sent messages, and B's read reaches it
                        // as a Read delivery status.
                        Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A).PerformSync());
                        var sent = QueryManager.GetMessagesByconversationId(QueryManager.GetConversationLocalIDByConversationID(B));
                        Assert.Equal(new[] { "one", "two" }, sent.OrderBy(m => m.UID).Select(m => m.Body));
                        Assert.All(sent, m => Assert.True(m.IsSentMessage));
                        Assert.All(sent, m => Assert.Equal(MessageStatus.Read, QueryManager.GetDeliveryStatusByMessageUID(m.UID).Single().Status));
                    }
                }
            }
        }

        [Fact]
        public void WrongTokenGivesLoginFailedAndNoServerConnectionError()
        {
            using (var server = new StandInServer(A))
            {
                // The same account with a bad token makes login fail, and the failure is reported
                // as LOGIN_FAILED.
                SyncManager sync = server.Manager(A, "wrong");
                Assert.Equal(SyncManager.LOGIN_FAILED, sync.PerformSync());
                // IMAPAdapter stops syncing after a failed login.
                sync.StopSync(true);
                // After StopSync(true) and then StopSync(false), the other commands also return
                // LOGIN_FAILED, and no sync status is ever written.
                sync.StopSync(false);
                Assert.Equal(SyncManager.LOGIN_FAILED, sync.ProcessXUPDATE());
                Assert.Equal(SyncManager.LOGIN_FAILED, sync.SendMessage(1));
                Assert.Null(QueryManager.GetSyncStatus());
            }
            // FreePort yields a port with no listener. The connection itself fails, so the result
            // is CONNECTION_ERROR and not LOGIN_FAILED.
            Assert.Equal(SyncManager.CONNECTION_ERROR, new SyncManager("localhost", A, StandInServer.Token, StandInServer.FreePort(), false, false).PerformSync());
        }

        [Fact]
        public void TypingReachesTheOtherPartysIdlingSession()
        {
            using (var server = new StandInServer(A, B))
            {
                SyncManager idle = server.Manager(B);
                XTypeEventArgs typing = null;
                idle.XTypeEvent += (s, e) => typing = e;
                Assert.Equal(SyncManager.CMD_SUCCESS, idle.BeginXIdle());
                Task<int> notification = Task.Run(() => idle.WaitForIdleNotification());

                // The payload is the sender, the conversation and the notice, separated by bars.
                // The receiver splits it into the three event fields checked below.
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A).XType(A + "|" + B + "|TYPING=ON"));
                Assert.Equal(5, Wait(notification));
                Assert.Equal(new[] { A, B, "TYPING=ON" }, new[] { typing.senderMdn, typing.conversationID, typing.XTypeMessage });

                // The idle goes on after a typing notice, until AbortIdle ends it.
                notification = Task.Run(() => idle.WaitForIdleNotification());
                // AbortIdle is called from the test thread while the task is still waiting. It
                // ends the idle with the code 4.
                Assert.Equal(SyncManager.CMD_SUCCESS, idle.AbortIdle());
                Assert.Equal(4, Wait(notification));
            }
        }
    }
}
