using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VzMessagingClientLib;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using Xunit;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// The conversation jobs on B's database filled by a sync from the stand-in server. The
    /// conversation and message view-models hold WPF values Mono cannot load, and IMAPAdapter's
    /// mark-read and delete read SharedDataService, whose ConversationWindow field Mono cannot
    /// load either (SyncTests covers the SyncManager calls under them), so the tests take the
    /// steps ReloadConversations takes and MessageViewModelPager. The test's own database is A's.
    /// </summary>
    public class ConversationTests : TempDatabase
    {
        private const string A = "2125550101", B = "2125550102", C = "2125550103";

        /// <summary>
        /// A new database for B, synced.
        /// </summary>
        private static OtherDatabase SyncB(StandInServer server, int messages)
        {
            var db = new OtherDatabase();
            Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(B).PerformSync());
            Assert.True(SpinWait.SpinUntil(() => QueryManager.GetAllConversations().Sum(c => QueryManager.GetMessagesByconversationId(c.Id).Count) == messages, 10000));
            return db;
        }

        [Fact]
        public void ListShowsEachConversationWithItsLastMessageNewestFirst()
        {
            using (var server = new StandInServer(A, B, C))
            {
                Send(server, A, B, "one");
                Send(server, C, B, "two");
                // Message dates are in whole seconds.
                Thread.Sleep(1100);
                Send(server, A, B, "three");
                using (SyncB(server, 3))
                {
                    // ReloadConversations: the last message is HighestMessageID as a UID, else as
                    // a local id; ConversationSorter puts the newest last message first.
                    var rows = QueryManager.GetAllConversations().Where(c => c.MessageCount > 0)
                        .Select(c => Tuple.Create(c.ConversationId, QueryManager.GetMessageByUId(c.HighestMessageID) ?? QueryManager.GetMessageById(c.HighestMessageID)))
                        .OrderByDescending(r => r.Item2.Date).ToList();
                    Assert.Equal(new[] { A + " three", C + " two" }, rows.Select(r => r.Item1 + " " + r.Item2.Body));
                }
            }
        }

        [Fact]
        public void OpeningAConversationPagesItsMessages()
        {
            using (var server = new StandInServer(A, B))
            {
                for (int i = 0; i < 62; i++)
                {
                    Send(server, A, B, i.ToString());
                }
                using (SyncB(server, 62))
                {
                    Conversation withA = QueryManager.GetConversationByConversationId(A);
                    var pager = new MessageViewModelPager(withA.Id);
                    Assert.True(SpinWait.SpinUntil(() => pager.Status == MessageViewModelPagerStatus.Initialized, 10000));
                    Assert.Equal(62, pager.Count);
                    // The last page is the newest 60 of the conversation's ids, the chunk before it the rest.
                    Assert.Equal(pager.MessageIds.Skip(2).OrderBy(id => id), pager.FetchLastPage().Select(m => m.Id).OrderBy(id => id));
                    Assert.True(pager.IsLastPage);
                    Assert.Equal(pager.MessageIds.Take(2).OrderBy(id => id), pager.FetchPrevChunk().Select(m => m.Id).OrderBy(id => id));
                }
            }
        }

        [Fact]
        public void AnOfflineDeleteIsQueuedAndTheNextPendingPassSendsIt()
        {
            using (var server = new StandInServer(A, B))
            {
                Send(server, A, B, "one");
                using (SyncB(server, 1))
                {
                    int uid = QueryManager.GetConversationByConversationId(A).HighestMessageID;
                    // ConversationViewModel's delete, when IMAPAdapter.DeleteMessage fails offline.
                    new Event { MessageId = uid, Action = EventAction.Delete, RetryCount = 0 }.Insert();

                    // ProcessPendingEvents: the queued events, each sent by its action.
                    Event queued = QueryManager.GetDeleteAndMarkAsReadEvents().Single();
                    Assert.Equal(EventAction.DELETE_MESSAGE, queued.Action);
                    Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(B).MarkMessageDeleted(queued.MessageId));
                    Assert.True(CommandManager.DeleteEventFromEventId(queued.Id));
                    Assert.Empty(QueryManager.GetDeleteAndMarkAsReadEvents());
                    Assert.True(QueryManager.GetMessageByUId(uid).IsDeleting);
                }
                using (new OtherDatabase())
                {
                    Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(B).PerformSync());
                    Assert.Empty(QueryManager.GetAllConversations().Where(c => c.MessageCount > 0));
                }
            }
        }
    }
}
