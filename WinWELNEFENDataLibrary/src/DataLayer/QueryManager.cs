/*
 * Reads the messaging database for the data layer through static, read-only lookups: settings,
 * addresses, contacts, conversations, messages, attachments, media, notifications, events,
 * delivery status and sync state. Most methods hand a LINQ predicate to GetOne or GetAllWhere, or
 * SQL with "?" placeholders to Query; GetMessageCount and GetSyncSnapshot use their own
 * EntityManager block. Each call opens its own EntityManager inside a using block, and the class
 * holds only two SQL constants, so calls share no state and need no set order. Some lookups build
 * on others: conversation lookups fill MessageCount through GetMessageCount, and GetNotification
 * fills Contacts through GetContactDetailsInConversation.
 */
namespace WinWELNEFENDataLibrary.DataLayer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using WinWELNEFENCommon.Utilities;

    using WinWELNEFENDataLibrary.Enums;
    using WinWELNEFENDataLibrary.Models;

    /// <summary>
    /// Manager class for sql queries. A failed query is logged and gives null, 0 or an empty list.
    /// </summary>
    public sealed class QueryManager
    {
        /// <summary>
        /// Columns of a ContactDetails row: the address with the name and picture of its contact.
        /// </summary>
        private const string ContactDetailsSelect =
            "SELECT a.[AddressId] AS AddressID, a.[ContactID] AS ContactID, a.[Content] AS Content, " +
            "TRIM(IFNULL(c.[FirstName],'') || ' ' || IFNULL(c.[LastName],'')) AS Name, c.[PicturePath] AS PicturePath " +
            "FROM [Address] a INNER JOIN [Conversation_Address] ca ON ca.[AddressId] = a.[AddressId] " +
            "LEFT JOIN [Contact] c ON c.[ContactId] = a.[ContactID] ";

        /// <summary>
        /// Columns of a MediaItem row: a picture, video, audio, link, location or vCard attachment of
        /// a message that is not being deleted, with its conversation and sender.
        /// </summary>
        private const string MediaItemSelect =
            "SELECT a.[AttachmentId] AS ID, m.[LocalConversationID] AS LocalConversationID, a.[MIMEType] AS MediaType, " +
            "a.[ThumbnailPath] AS ThumbnailPath, a.[FileName] AS FileName, a.[FilePath] AS FilePath, m.[DateTime] AS Date, " +
            "s.[Content] AS SenderMDN, cv.[ConversationId] AS ConversationID, m.[MessageId] AS MessageId, " +
            "TRIM(IFNULL(c.[FirstName],'') || ' ' || IFNULL(c.[LastName],'')) AS ContactName, c.[PicturePath] AS ContactPicture, " +
            "a.[MIMEDescription] AS MIMEDescription, a.[MIMEID] AS MIMEId " +
            "FROM [Attachment] a INNER JOIN [Message] m ON m.[MessageId] = a.[MessageID] " +
            "INNER JOIN [Conversation] cv ON cv.[Id] = m.[LocalConversationID] " +
            "LEFT JOIN [Address] s ON s.[AddressId] = m.[Sender] LEFT JOIN [Contact] c ON c.[ContactId] = s.[ContactID] " +
            "WHERE m.[IsDeleting] = 0 AND a.[MIMEType] IN (?,?,?,?,?,?) ";

        #region Settings

        /// <summary>
        /// Gets the value stored under key
        /// </summary>
        /// <param name="key">Setting Key</param>
        /// <returns>The value, or null when the key is absent</returns>
        public static string GetSettingValueByKey(string key)
        {
            // GetOne gives null both when no row matches and when the query fails, so a null here
            // does not show which of the two happened.
            var setting = GetOne<Models.Settings>(x => x.Key == key);
            return setting == null ? null : setting.Value;
        }

        #endregion

        #region Address

        public static Address GetAddressByContent(string content)
        {
            return GetOne<Address>(x => x.Content == content);
        }

        public static Address GetAddressById(int addressId)
        {
            return GetOne<Address>(x => x.Id == addressId);
        }

        public static List<Address> GetAddressByContactId(int contactId)
        {
            // An empty list means either the contact has no addresses or the read failed and was
            // logged by GetAllWhere.
            return GetAllWhere<Address>(x => x.ContactID == contactId);
        }

        /// <summary>
        /// Addresses of the members of a conversation
        /// </summary>
        /// <param name="conversationId">Local conversation Id</param>
        public static List<Address> GetAddressInConversation(int conversationId)
        {
            // The parameter is the local Conversation.Id, which
            // Conversation_Address.ConversationId refers to (GetNotification joins them the same
            // way), not the server ConversationId string.
            return Query<Address>("SELECT a.* FROM [Address] a INNER JOIN [Conversation_Address] ca ON ca.[AddressId] = a.[AddressId] WHERE ca.[ConversationId] = ?", conversationId);
        }

        public static IEnumerable<Address> GetAddressInContactGroup(int contactGroupId)
        {
            // The result is the List from Query, exposed as IEnumerable; a failure gives an empty
            // sequence, never null.
            return Query<Address>("SELECT a.* FROM [Address] a INNER JOIN [ContactGroup_Address] ga ON ga.[AddressId] = a.[AddressId] WHERE ga.[ContactGroupId] = ?", contactGroupId);
        }

        public static List<Address> GetAllAddress()
        {
            return Query<Address>("SELECT * FROM [Address]");
        }

        #endregion

        #region Contact

        public static Contact GetContactById(int contactId)
        {
            return GetOne<Contact>(x => x.Id == contactId);
        }

        public static List<ContactGroup> GetAllContactGroups()
        {
            return Query<ContactGroup>("SELECT * FROM [ContactGroup]");
        }

        /// <summary>
        /// The members of every conversation; an address in several conversations comes once for each.
        /// </summary>
        public static List<ContactDetails> GetContactsInAllConversations()
        {
            // The inner join to Conversation_Address leaves out addresses that belong to no
            // conversation. The left join keeps addresses with no contact; IFNULL and TRIM then
            // make Name empty rather than null, and a contact with only LastName "Lee" gets "Lee",
            // not " Lee".
            return Query<ContactDetails>(ContactDetailsSelect);
        }

        public static List<ContactDetails> GetContactDetailsInConversation(int conversationId)
        {
            // Appending the WHERE clause works because ContactDetailsSelect ends with a space
            // after its last join.
            return Query<ContactDetails>(ContactDetailsSelect + "WHERE ca.[ConversationId] = ?", conversationId);
        }

        #endregion

        #region Conversation

        /// <summary>
        /// All conversations, each with its MessageCount
        /// </summary>
        public static List<Conversation> GetAllConversations()
        {
            // The list is never null, because Query returns an empty list on failure, so the
            // ForEach below needs no null check.
            var conversations = Query<Conversation>("SELECT * FROM [Conversation]");
            // Each conversation costs one more COUNT query, so 20 conversations take 21 queries in
            // all; a count that fails is logged and becomes 0 while the other conversations still
            // load.
            conversations.ForEach(c => c.MessageCount = GetMessageCount(c.Id));

            return conversations;
        }

        public static Conversation GetConversationByConversationId(string conversationId)
        {
            // Matches the server ConversationId string; the count below is keyed by the local Id
            // of the row found.
            var conversation = GetOne<Conversation>(x => x.ConversationId == conversationId);

            if (conversation != null)
            {
                conversation.MessageCount = GetMessageCount(conversation.Id);
            }

            return conversation;
        }

        /// <returns>The local Id, 0 when there is no such conversation</returns>
        public static int GetConversationLocalIDByConversationID(string conversationId)
        {
            var conversation = GetOne<Conversation>(x => x.ConversationId == conversationId);
            // Callers must treat 0 as "not found"; a lookup that fails also gives 0.
            return conversation == null ? 0 : conversation.Id;
        }

        public static int GetLocalConversationIdByMessageId(int messageId)
        {
            var message = GetMessageById(messageId);
            // 0 here can mean no message with this Id, or a failed read.
            return message == null ? 0 : message.LocalConversationId;
        }

        /// <summary>
        /// Count of the conversation's messages that are not being deleted
        /// </summary>
        internal static int GetMessageCount(int conversationId)
        {
            try
            {
                using (var entity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                {
                    // Filtering on IsDeleting = 0 makes the count agree with
                    // GetMessagesByconversationId, which leaves out the same rows.
                    return entity.ExecuteScalar<int>("SELECT COUNT(*) FROM [Message] WHERE [LocalConversationID] = ? AND [IsDeleting] = 0", conversationId);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            // Reached only after a logged failure, so a failing read looks the same as an empty
            // conversation.
            return 0;
        }

        #endregion

        #region Message

        public static Message GetMessageById(int messageId)
        {
            return GetOne<Message>(x => x.Id == messageId);
        }

        /// <summary>
        /// Gets the message with a server UID; a UID of 0 or less belongs to no message.
        /// </summary>
        public static Message GetMessageByUId(int uid)
        {
            // A UID of 0 or less returns null at once, without opening a database connection.
            return uid > 0 ? GetOne<Message>(x => x.UID == uid) : null;
        }

        public static int GetMessageIdFromUID(int uid)
        {
            var message = GetMessageByUId(uid);
            return message == null ? 0 : message.Id;
        }

        /// <summary>
        /// The newest message of a conversation that is not being deleted
        /// </summary>
        public static Message GetLastMessage(int conversationId)
        {
            // DateTime can tie, so MessageId breaks the tie and the same row is picked each time;
            // on failure or an empty conversation, FirstOrDefault on the empty list gives null.
            return Query<Message>("SELECT * FROM [Message] WHERE [LocalConversationID] = ? AND [IsDeleting] = 0 ORDER BY [DateTime] DESC, [MessageId] DESC LIMIT 1", conversationId).FirstOrDefault();
        }

        /// <summary>
        /// The messages of a conversation that are not being deleted, oldest first
        /// </summary>
        public static List<Message> GetMessagesByconversationId(int conversationId)
        {
            // Uses the same DateTime-then-MessageId order as GetLastMessage and
            // GetLast3MessagesByConversationId, so all three agree on which message is newest.
            return Query<Message>("SELECT * FROM [Message] WHERE [LocalConversationID] = ? AND [IsDeleting] = 0 ORDER BY [DateTime], [MessageId]", conversationId);
        }

        /// <summary>
        /// The three newest messages of a conversation, oldest first
        /// </summary>
        public static List<Message> GetLast3MessagesByConversationId(int conversationId)
        {
            // The query takes the newest three, newest first; with fewer than three messages it
            // returns as many as there are.
            var messages = Query<Message>("SELECT * FROM [Message] WHERE [LocalConversationID] = ? AND [IsDeleting] = 0 ORDER BY [DateTime] DESC, [MessageId] DESC LIMIT 3", conversationId);
            // Reverse works in place and puts the rows oldest first. Example: messages at 10:00,
            // 10:05, 10:07 and 10:09 come back as 10:09, 10:07, 10:05 and leave as 10:05, 10:07,
            // 10:09.
            messages.Reverse();
            return messages;
        }

        /// <summary>
        /// Ids of the messages of a conversation that are not being deleted, oldest first
        /// </summary>
        public static List<int> GetMessageIdsByconversationId(int conversationId)
        {
            // Loads the full message rows, then keeps only their Ids, in the same oldest-first
            // order.
            return GetMessagesByconversationId(conversationId).Select(x => x.Id).ToList();
        }

        /// <summary>
        /// Ids of every message a delete of the whole conversation would remove
        /// </summary>
        public static List<int> GetMessageIdsByconversationIdForDelete(int conversationId)
        {
            // Gives the same set as GetMessageIdsByconversationId, so messages already marked
            // IsDeleting are not in it.
            return GetMessageIdsByconversationId(conversationId);
        }

        /// <summary>
        /// The messages with the given Ids, oldest first
        /// </summary>
        public static List<Message> GetMassageByIds(List<int> messageIds)
        {
            // Null or empty input returns an empty list without a database round trip.
            if (messageIds == null || messageIds.Count == 0)
            {
                return new List<Message>();
            }

            // One placeholder per Id, so [4, 9, 12] becomes "?,?,?".
            var placeholders = string.Join(",", messageIds.Select(x => "?"));
            // The Ids are cast to object and put in an array so that each one binds to its own
            // "?"; passing the List itself to the params array would make it a single argument.
            return Query<Message>("SELECT * FROM [Message] WHERE [MessageId] IN (" + placeholders + ") ORDER BY [DateTime], [MessageId]", messageIds.Cast<object>().ToArray());
        }

        #endregion

        #region Attachment

        public static Attachment GetAttachmentById(int attachmentId)
        {
            return GetOne<Attachment>(x => x.Id == attachmentId);
        }

        public static List<Attachment> GetAttachmentByMessageId(int messageId)
        {
            // SequenceNumber sets the display order; AttachmentId breaks ties so the order stays
            // stable.
            return Query<Attachment>("SELECT * FROM [Attachment] WHERE [MessageID] = ? ORDER BY [SequenceNumber], [AttachmentId]", messageId);
        }

        /// <summary>
        /// Attachments stored with this message UID, or belonging to the message that has it now
        /// </summary>
        public static List<Attachment> GetAttachmentByMessageUId(int uid)
        {
            // A UID of 0 or less returns an empty list without querying.
            if (uid <= 0)
            {
                return new List<Attachment>();
            }

            // The UID is passed twice, once for each "?". The OR finds attachments saved under
            // this MessageUID and also those linked only by MessageID to the message that has the
            // UID; a row matching both still comes once.
            return Query<Attachment>("SELECT * FROM [Attachment] WHERE [MessageUID] = ? OR [MessageID] IN (SELECT [MessageId] FROM [Message] WHERE [UID] = ?) ORDER BY [SequenceNumber], [AttachmentId]", uid, uid);
        }

        public static List<Attachment> GetAttachmentByWELNEFENMessageId(string WELNEFENMessageId)
        {
            // WELNEFENMessageId is a column of Message, so the attachments are reached through the
            // join on MessageID.
            return Query<Attachment>("SELECT a.* FROM [Attachment] a INNER JOIN [Message] m ON m.[MessageId] = a.[MessageID] WHERE m.[WELNEFENMessageId] = ?", WELNEFENMessageId);
        }

        /// <summary>
        /// Attachments of every message of the conversation with this ConversationId
        /// </summary>
        public static IEnumerable<Attachment> GetAttachmentForConversationId(string conversationId)
        {
            // Goes from the server ConversationId to the local Conversation.Id, then to its
            // messages and their attachments; unlike the media queries, it does not filter on
            // IsDeleting.
            return Query<Attachment>("SELECT a.* FROM [Attachment] a INNER JOIN [Message] m ON m.[MessageId] = a.[MessageID] INNER JOIN [Conversation] c ON c.[Id] = m.[LocalConversationID] WHERE c.[ConversationId] = ?", conversationId);
        }

        public static Attachment GetAttachmentByServerAttachmentID(string serverAttachmentId, int messageUid)
        {
            // A null, empty or whitespace id returns null without a query; otherwise a row must
            // match both the server id and the message UID.
            if (string.IsNullOrWhiteSpace(serverAttachmentId))
            {
                return null;
            }

            return GetOne<Attachment>(x => x.ServerAttachmentID == serverAttachmentId && x.MessageUID == messageUid);
        }

        #endregion

        #region Media and Notification

        /// <summary>
        /// Media of every conversation, newest first
        /// </summary>
        public static List<MediaItem> GetAllMediaItems()
        {
            // MediaItemSelect ends inside its WHERE clause with six "?" for MIMEType, which
            // MediaTypes fills in order, so only ORDER BY is appended here.
            return Query<MediaItem>(MediaItemSelect + "ORDER BY m.[DateTime] DESC", MediaTypes());
        }

        public static List<MediaItem> GetMediaItems(int conversationId)
        {
            // The conversation Id is added after the six types because its "?" comes after the IN
            // list; parameters bind by position.
            var parameters = MediaTypes().ToList();
            parameters.Add(conversationId);
            return Query<MediaItem>(MediaItemSelect + "AND m.[LocalConversationID] = ? ORDER BY m.[DateTime] DESC", parameters.ToArray());
        }

        private static object[] MediaTypes()
        {
            // The six values must match the six "?" of the IN list in MediaItemSelect; adding a
            // type here also needs a placeholder there.
            return new object[] { AttachmentType.Image, AttachmentType.Video, AttachmentType.Audio, AttachmentType.Link, AttachmentType.Maps, AttachmentType.VCard };
        }

        /// <summary>
        /// The notification for the message with this UID, with the members of its conversation
        /// </summary>
        public static List<Notification> GetNotification(string uid)
        {
            // RecepientsCount counts the conversation's Conversation_Address rows. ThumbnailPath
            // is the first non-empty thumbnail of the message, and LIMIT 1 has no ORDER BY, so
            // when there are several, which one is returned is not fixed.
            var notifications = Query<Notification>(
                "SELECT m.[MessageId] AS MessageId, m.[DateTime] AS MessageDate, m.[Body] AS MessageText, m.[Type] AS Type, " +
                "c.[ConversationId] AS ConversationID, c.[Id] AS LocalConversationID, c.[UnreadMessageCount] AS UnreadMessageCount, " +
                "(SELECT COUNT(*) FROM [Conversation_Address] ca WHERE ca.[ConversationId] = c.[Id]) AS RecepientsCount, " +
                "(SELECT a.[ThumbnailPath] FROM [Attachment] a WHERE a.[MessageID] = m.[MessageId] AND a.[ThumbnailPath] <> '' LIMIT 1) AS ThumbnailPath, " +
                "m.[ContentEncoding] AS ContentEncoding " +
                "FROM [Message] m INNER JOIN [Conversation] c ON c.[Id] = m.[LocalConversationID] WHERE m.[UID] = ?", uid);

            // One more query per notification row fills its Contacts, keyed by the local
            // conversation Id.
            notifications.ForEach(n => n.Contacts = GetContactDetailsInConversation(n.LocalConversationID));
            return notifications;
        }

        #endregion

        #region Event

        public static Event GetEventById(int eventId)
        {
            return GetOne<Event>(x => x.Id == eventId);
        }

        public static List<Event> GetAllEvents()
        {
            return Query<Event>("SELECT * FROM [Event] ORDER BY [EventId]");
        }

        /// <summary>
        /// Pending mark-as-read, delete-message and delete-conversation events, oldest first
        /// </summary>
        public static List<Event> GetDeleteAndMarkAsReadEvents()
        {
            // The three EventAction values bind in order to the three "?" of the IN list; other
            // actions are left out.
            return Query<Event>("SELECT * FROM [Event] WHERE [Action] IN (?,?,?) ORDER BY [EventId]", EventAction.MarkAsRead, EventAction.Delete, EventAction.DeleteConversation);
        }

        #endregion

        #region Delivery Status

        public static Collection<DeliveryStatus> GetDeliveryStatusByMessageId(int messageId)
        {
            // Collection<T> wraps the list from GetAllWhere instead of copying it; on failure the
            // wrapped list is empty.
            return new Collection<DeliveryStatus>(GetAllWhere<DeliveryStatus>(x => x.MessageID == messageId));
        }

        public static Collection<DeliveryStatus> GetDeliveryStatusByMessageUID(int messageUid)
        {
            return new Collection<DeliveryStatus>(GetAllWhere<DeliveryStatus>(x => x.MessageUID == messageUid));
        }

        public static Collection<DeliveryStatus> GetDeliveryStatusByWELNEFENMessageID(string WELNEFENMessageId)
        {
            return new Collection<DeliveryStatus>(GetAllWhere<DeliveryStatus>(x => x.WELNEFENMessageId == WELNEFENMessageId));
        }

        public static DeliveryStatus GetDeliveryStatusForMDN(string WELNEFENMessageId, string mdn)
        {
            // Looks up the status of one recipient MDN for one message; null when there is none or
            // the read fails.
            return GetOne<DeliveryStatus>(x => x.WELNEFENMessageId == WELNEFENMessageId && x.MDN == mdn);
        }

        public static DeliveryStatus GetDeliveryStatusForMDNbyMessageid(int messageId, string mdn)
        {
            return GetOne<DeliveryStatus>(x => x.MessageID == messageId && x.MDN == mdn);
        }

        public static DeliveryStatus GetDeliveryStatusForMDNByMessageUID(int messageUid, string mdn)
        {
            return GetOne<DeliveryStatus>(x => x.MessageUID == messageUid && x.MDN == mdn);
        }

        #endregion

        #region Sync Status

        public static SyncStatus GetSyncStatus()
        {
            // Only the first SyncStatus row is read; null when the table is empty or the read
            // fails.
            return Query<SyncStatus>("SELECT * FROM [SyncStatus] LIMIT 1").FirstOrDefault();
        }

        /// <summary>
        /// Reads the highest and lowest UID saved for a conversation, both 0 when none is saved
        /// </summary>
        /// <returns>false when the snapshot could not be read</returns>
        public static bool GetSyncSnapshot(string conversationId, out int maxUid, out int minUid)
        {
            // Both outputs are set before the try, so a false return still leaves them at 0.
            maxUid = 0;
            minUid = 0;

            try
            {
                using (var entity = new EntityManager<SyncSnapshot>(EntityManager<SyncSnapshot>.ConnectionBehavior.KeepOpen))
                {
                    // A missing snapshot leaves both at 0 and still returns true, so callers can
                    // tell "nothing saved" from a failed read.
                    var snapshot = entity.GetOne(x => x.ConversationID == conversationId);

                    if (snapshot != null)
                    {
                        maxUid = snapshot.MaxUID;
                        minUid = snapshot.MinUID;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return false;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Each helper opens and disposes its own EntityManager, and turns an exception into a log
        /// entry plus an empty result.
        /// </summary>
        private static T GetOne<T>(System.Linq.Expressions.Expression<Func<T, bool>> whereExpression) where T : new()
        {
            try
            {
                using (var entity = new EntityManager<T>(EntityManager<T>.ConnectionBehavior.KeepOpen))
                {
                    return entity.GetOne(whereExpression);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            // For the model classes default(T) is null, which is what a failed GetOne gives its
            // callers.
            return default(T);
        }

        private static List<T> GetAllWhere<T>(System.Linq.Expressions.Expression<Func<T, bool>> whereExpression) where T : new()
        {
            try
            {
                using (var entity = new EntityManager<T>(EntityManager<T>.ConnectionBehavior.KeepOpen))
                {
                    return entity.GetAllWhere(whereExpression);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            // Returns a new empty list, not null, so callers can iterate the result without
            // checking.
            return new List<T>();
        }

        private static List<T> Query<T>(string query, params object[] parameters) where T : new()
        {
            try
            {
                using (var entity = new EntityManager<T>(EntityManager<T>.ConnectionBehavior.KeepOpen))
                {
                    return entity.ExecuteCommand<T>(query, parameters);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            // GetAllConversations and GetNotification call ForEach on this result, which is safe
            // because failure gives an empty list here.
            return new List<T>();
        }

        #endregion
    }
}
