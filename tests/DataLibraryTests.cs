/*
 * Checks the data layer round trip: each test writes rows through CommandManager, model Save,
 * Update, Insert and Delete methods or UserSettings, then reads them back through QueryManager or
 * raw SQLite on the path DBManager.GetDbPath returns. Two private helpers save a conversation and
 * a message and assert each save succeeded, so later checks can rely on the Ids those saves
 * assign. The tests cover conversations with their addresses, messages, attachments and media
 * items; settings stored by key; delete flags and cascading deletes; updates to attachments and
 * events; contact groups; in-place sorting; and the schema version check.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Utilities;
using Xunit;

namespace WinWELNEFEN.Tests
{
    public class DataLibraryTests : TempDatabase
    {
        /// <summary>
        /// Saves a conversation dated now and fails the test at once if the save reports false; the
        /// returned object carries the Id that later queries key on.
        /// </summary>
        private static Conversation SaveConversation(string conversationId)
        {
            var conversation = new Conversation { ConversationId = conversationId, Date = DateTime.Now };
            Assert.True(CommandManager.SaveConversation(conversation));
            return conversation;
        }

        /// <summary>
        /// Saves an unread message from the fixed sender 2125550101 into the conversation named by
        /// its ConversationId string; the uid is what an attachment's MessageUID can point at.
        /// </summary>
        private static Message SaveMessage(Conversation conversation, int uid, DateTime date, string body)
        {
            var message = new Message { UID = uid, ConversationId = conversation.ConversationId, Date = date, Body = body, SenderMDN = "2125550101", Status = MessageStatus.Unread };
            Assert.True(CommandManager.SaveMessage(message));
            return message;
        }

        [Fact]
        public void ConversationWithMessagesAndAttachmentIsReadBack()
        {
            var conversation = SaveConversation("2125550101;2125550102");
            var first = SaveMessage(conversation, 11, new DateTime(2024, 1, 5, 3, 4, 5), "first");
            var second = SaveMessage(conversation, 12, new DateTime(2024, 1, 5, 3, 5, 0), "second");
            var picture = new Attachment { MessageUID = 12, ServerAttachmentID = "2", FileName = "pic.jpg", FilePath = "/tmp/pic.jpg", MIMEType = AttachmentType.Image, SequenceNumber = 1 };
            Assert.True(CommandManager.SaveAttachment(picture));

            var stored = QueryManager.GetConversationByConversationId("2125550101;2125550102");
            Assert.Equal(conversation.Id, stored.Id);
            // MessageCount reads 2 after two SaveMessage calls, so saving a message also counts it
            // in its conversation.
            Assert.Equal(2, stored.MessageCount);
            Assert.Equal(new[] { "2125550101", "2125550102" }, QueryManager.GetAddressInConversation(conversation.Id).Select(a => a.Content).OrderBy(c => c));

            // Both the save order and the date order put "first" (03:04:05) before "second"
            // (03:05:00).
            var messages = QueryManager.GetMessagesByconversationId(conversation.Id);
            Assert.Equal(new[] { "first", "second" }, messages.Select(m => m.Body));
            Assert.Equal(new DateTime(2024, 1, 5, 3, 4, 5), messages[0].Date);
            // The sender's MDN string resolves to an Address row, and SenderId holds that row's
            // Id.
            Assert.Equal(QueryManager.GetAddressByContent("2125550101").Id, messages[0].SenderId);
            Assert.Equal("second", QueryManager.GetLastMessage(conversation.Id).Body);
            Assert.Equal(new[] { first.Id, second.Id }, QueryManager.GetMessageIdsByconversationId(conversation.Id));

            var attachment = QueryManager.GetAttachmentByMessageId(second.Id).Single();
            Assert.Equal("pic.jpg", attachment.FileName);
            Assert.Equal(attachment.Id, QueryManager.GetAttachmentByMessageUId(12).Single().Id);
            // Only the picture becomes a media item; its ConversationID is the conversation's
            // string id, not the local integer Id.
            var media = QueryManager.GetMediaItems(conversation.Id).Single();
            Assert.Equal(AttachmentType.Image, media.MediaType);
            Assert.Equal("2125550101;2125550102", media.ConversationID);
        }

        [Fact]
        public void SettingsAreStoredByKeyAndReadBack()
        {
            UserSettings.MDN = "2125550101";
            UserSettings.SaveMDNSettings();
            UserSettings.MDN = "2125550199";
            UserSettings.SaveMDNSettings();
            UserSettings.MDN = null;

            Assert.Equal("2125550199", UserSettings.MDN);
            // A key that was never saved reads as null.
            Assert.Null(QueryManager.GetSettingValueByKey("NICKNAME"));

            // A count set back to 0 is saved as 0.
            UserSettings.LastPinGeneratingCount = 3;
            UserSettings.SaveLastPinGeneratingCountSettings();
            UserSettings.LastPinGeneratingCount = 0;
            UserSettings.SaveLastPinGeneratingCountSettings();
            Assert.Equal("0", QueryManager.GetSettingValueByKey("LASTPINGENERATINGCOUNT"));
            using (var db = new SQLiteConnection(DBManager.GetDbPath()))
            {
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Settings WHERE Key = 'MDN'"));
            }
        }

        [Fact]
        public void UpdatedMessageStaysInItsConversation()
        {
            var conversation = SaveConversation("2125550101");
            var message = SaveMessage(conversation, 21, DateTime.Now, "hello");
            message.Status = MessageStatus.Read;
            Assert.True(message.Update());

            var stored = QueryManager.GetMessagesByconversationId(conversation.Id).Single();
            Assert.Equal(MessageStatus.Read, stored.Status);
            Assert.Equal("2125550101", stored.ConversationId);
        }

        [Fact]
        public void ConversationDeleteFlagAndDeleteReachItsMessages()
        {
            var conversation = SaveConversation("2125550101");
            var message = SaveMessage(conversation, 31, DateTime.Now, "bye");
            // The attachment is tied by MessageID and the event by the message's Id, so the
            // conversation delete below reaches both through the message.
            Assert.True(CommandManager.SaveAttachment(new Attachment { MessageID = message.Id, FileName = "a.vcf", MIMEType = AttachmentType.VCard }));
            Assert.True(new Event(message.Id) { Action = EventAction.MarkAsRead, ConversationId = conversation.ConversationId }.Save());

            // The flag hides the conversation's messages from GetMessagesByconversationId;
            // clearing it shows the message again.
            Assert.True(CommandManager.SetConversationDeleteFlag(conversation.Id, true));
            Assert.Empty(QueryManager.GetMessagesByconversationId(conversation.Id));
            Assert.True(CommandManager.SetConversationDeleteFlag(conversation.Id, false));
            Assert.Single(QueryManager.GetMessagesByconversationId(conversation.Id));

            // Deleting the conversation removes its attachments and its delete and mark-as-read
            // events, but the message row stays, marked IsDeleting.
            Assert.True(CommandManager.DeleteConversation(conversation));
            Assert.Empty(QueryManager.GetAttachmentByMessageId(message.Id));
            Assert.Empty(QueryManager.GetDeleteAndMarkAsReadEvents());
            Assert.True(QueryManager.GetMessageById(message.Id).IsDeleting);
        }

        [Fact]
        public void DeletingAConversationsMessagesDeletesEachOfThem()
        {
            var conversation = SaveConversation("2125550101");
            SaveMessage(conversation, 51, DateTime.Now, "one");
            SaveMessage(conversation, 52, DateTime.Now, "two");
            SaveMessage(conversation, 53, DateTime.Now, "three");
            // A second conversation with its own message checks that the delete is limited to the
            // given conversation Id.
            var other = SaveConversation("2125550102");
            SaveMessage(other, 54, DateTime.Now, "stays");

            Assert.True(CommandManager.DeleteMessageByConversation(conversation.Id));

            Assert.Empty(QueryManager.GetMessagesByconversationId(conversation.Id));
            Assert.Single(QueryManager.GetMessagesByconversationId(other.Id));
        }

        [Fact]
        public void CollectionSortedIntoItselfKeepsEveryItem()
        {
            var names = new ObservableCollection<string> { "cy", "al", "bo" };

            // OrderBy is deferred and reads names itself while the result is written back into
            // names; the test checks that all three items survive, in order.
            names.OrderBy(n => n).SortedObservableCollectionFromIOrderedEnumerable(names);

            Assert.Equal(new[] { "al", "bo", "cy" }, names);
        }

        [Fact]
        public void AttachmentWithoutIdIsUpdatedByFileName()
        {
            var conversation = SaveConversation("2125550101");
            var message = SaveMessage(conversation, 41, DateTime.Now, "pic");
            Assert.True(CommandManager.InsertAttachment(new Attachment { MessageID = message.Id, FileName = "pic.jpg", MIMEType = AttachmentType.Image }));

            // The update carries no Id or MessageID, only the file name, yet the inserted
            // attachment with that name receives the new ThumbnailPath.
            Assert.True(CommandManager.UpdateAttachment(new Attachment { FileName = "pic.jpg", MIMEType = AttachmentType.Image, ThumbnailPath = "thumb.png" }));

            Assert.Equal("thumb.png", QueryManager.GetAttachmentByMessageId(message.Id).Single().ThumbnailPath);
        }

        [Fact]
        public void EventErrorCodeIsStoredWithoutErrorType()
        {
            // The event is built for message Id 7, which was never saved; the first Save inserts
            // it and the second updates it with only the error code set.
            var pending = new Event(7) { Action = EventAction.Send };
            Assert.True(pending.Save());

            pending.ErrorCode = "460";
            Assert.True(pending.Save());

            Assert.Equal("460", QueryManager.GetEventById(pending.Id).ErrorCode);
        }

        [Fact]
        public void DeletedContactGroupLosesItsMembers()
        {
            var group = new ContactGroup { Name = "Family" };
            Assert.True(group.Save());
            // The Id is kept so membership can still be queried after the group is deleted.
            var groupId = group.Id;
            var member = new Address { Content = "2125550101" };
            Assert.True(member.Insert());
            Assert.True(CommandManager.InsertContactGroup_Address(groupId, member.Id));
            Assert.Single(QueryManager.GetAddressInContactGroup(groupId));

            // Deleting the group also removes its address links, so GetAddressInContactGroup on
            // the old Id comes back empty.
            Assert.True(group.Delete());

            Assert.Empty(QueryManager.GetAllContactGroups());
            Assert.Empty(QueryManager.GetAddressInContactGroup(groupId));
        }
    }

    public class SchemaVersionTests : TempDatabase
    {
        [Fact]
        public void EmptySchemaVersionCountsAsDifferentUntilUpdated()
        {
            // Clearing every table also empties the schema version, which counts as a different
            // schema until UpdateSchema writes the version again.
            DBManager.DeleteAllDataFromAllTables();

            Assert.True(DBManager.IsDBSchemaDifferent());
            DBManager.UpdateSchema();
            Assert.False(DBManager.IsDBSchemaDifferent());
        }
    }
}
