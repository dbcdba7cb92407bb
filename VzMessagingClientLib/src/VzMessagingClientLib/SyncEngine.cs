namespace VzMessagingClientLib
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using MimeKit;
    using WinWELNEFENCommon;
    using WinWELNEFENCommon.Utilities;
    using WinWELNEFENDataLibrary.DataLayer;
    using WinWELNEFENDataLibrary.Enums;
    using WinWELNEFENDataLibrary.Models;

    /// <summary>
    /// The operations of SyncManager over a WELNEFENStore session (wire syntax: see WELNEFENStore).
    /// Everything synced is saved through CommandManager before its event is raised.
    /// </summary>
    public partial class SyncManager
    {
        /// <summary>
        /// Only keeps the settings: the session is opened by the first operation, so this never
        /// throws or blocks.
        /// </summary>
        public SyncManager(string server, string mdn, string loginToken, int port, bool sslEnabled, bool sendOnlyLogin)
        {
            m_server = server;
            m_mdn = mdn;
            m_pwd = loginToken;
            m_port = port;
            m_bSSLEnabled = sslEnabled;
            m_bSEND_ONLY_LOGIN = sendOnlyLogin;
            m_pWELNEFEN = new WELNEFENStore();
        }

        /// <summary>
        /// A full sync the first time (newest messages of each conversation, older ones by the
        /// background worker), then only what changed since the saved modseq.
        /// </summary>
        public int PerformSync()
        {
            return Call("PerformSync", () =>
            {
                SyncStatus status = QueryManager.GetSyncStatus();
                m_bFullSyncDone = status != null && status.IsFullSyncDone;
                if (m_bFullSyncDone)
                {
                    return PerformPartialSync(false);
                }
                status = new SyncStatus { FullSyncBeginTime = DateTime.Now, ModSequence = m_pWELNEFEN.m_highestModSeq };
                bool bOlderMessages = false;
                foreach (FetchConversationEventArgs conversation in SaveConversations(0))
                {
                    List<FetchMessageEventArgs> messages = FetchMessages(conversation.conversationID, 0);
                    bOlderMessages |= messages.Count == MAX_MSGS_PER_QUERY;
                    OnFetchConversationEvent(conversation);
                    messages.ForEach(OnFetchMessageEvent);
                }
                status.FullSyncEndTime = DateTime.Now;
                status.IsFullSyncDone = true;
                Check(CommandManager.SaveSyncStatus(status));
                if (bOlderMessages)
                {
                    LaunchMessageFetchThread();
                }
                return CMD_SUCCESS;
            });
        }

        /// <summary>
        /// Saves every message and conversation changed since the saved modseq, then raises
        /// XUpdateEvent with the new UIDs (push only), the conversation and the message events.
        /// </summary>
        protected int PerformPartialSync(bool bFromPush)
        {
            lock (partialSyncLockObject)
            {
                return Call("PerformPartialSync", () =>
                {
                    Check(m_pWELNEFEN.Select());
                    SyncStatus status = QueryManager.GetSyncStatus();
                    long since = (status == null) ? 0 : status.ModSequence;
                    var responses = Run("UID FETCH 1:* (FLAGS BODY[]) (CHANGEDSINCE " + since + ")");
                    var newUids = new List<int>();
                    List<FetchMessageEventArgs> messages = SaveMessages(responses, bFromPush, newUids);
                    List<FetchConversationEventArgs> conversations = SaveConversations(since);
                    CommandManager.UpdateModSequence(responses.Max(r => WELNEFENStore.Number(r.Line, "MODSEQ", since)));
                    if (m_pWELNEFEN.m_autoReplyTime > 0)
                    {
                        OnAutoReplyChangedEvent(new AutoReplyChangedEventArgs { autoReplyChangedTime = m_pWELNEFEN.m_autoReplyTime });
                    }
                    if (bFromPush && newUids.Count > 0)
                    {
                        OnXUpdateEvent(new XUpdateEventArgs { uidList = newUids });
                    }
                    conversations.ForEach(OnFetchConversationEvent);
                    messages.ForEach(OnFetchMessageEvent);
                    return CMD_SUCCESS;
                });
            }
        }

        /// <summary>
        /// Sends the message of a local send Event, records its server UID and message id and
        /// deletes the event. A message already sent, or an event that is gone, is not sent again.
        /// A Base64 body (emoji or other non-ASCII text) goes out as its UTF-8 text; the message's
        /// link previews stay local.
        /// </summary>
        public int SendMessage(int eventId)
        {
            lock (sendLockObject)
            {
                return Call("SendMessage", () =>
                {
                    Event sendEvent = QueryManager.GetEventById(eventId);
                    Message message = (sendEvent == null) ? null : QueryManager.GetMessageById(sendEvent.MessageId);
                    if (message == null || !string.IsNullOrEmpty(message.WELNEFENMessageId))
                    {
                        return CMD_SUCCESS;
                    }
                    var mime = new MimeMessage { Date = message.Date };
                    mime.From.Add(new MailboxAddress("", m_mdn));
                    mime.To.AddRange(sendEvent.ConversationId.Split(';').Where(x => x != "").Select(x => new MailboxAddress("", x)));
                    string text = message.Body ?? "";
                    var body = new BodyBuilder { TextBody = (message.ContentEncoding == MessageContentEncoding.Base64) ? Encoding.UTF8.GetString(Convert.FromBase64String(text)) : text };
                    QueryManager.GetAttachmentByMessageId(message.Id).Where(a => a.MIMEType != AttachmentType.Link).ToList().ForEach(a => body.Attachments.Add(a.FilePath));
                    mime.Body = body.ToMessageBody();
                    FormatOptions options = FormatOptions.Default.Clone();
                    options.NewLineFormat = NewLineFormat.Dos;
                    var data = new MemoryStream();
                    mime.WriteTo(options, data);
                    string tagged = Run("APPEND Outbox {" + data.Length + "}", data.ToArray()).Last().Line;
                    message.UID = int.Parse(Regex.Match(tagged, @"APPENDUID \d+ (\d+)").Groups[1].Value);
                    Check(CommandManager.UpdateWELNEFENMessageId(message.Id, mime.MessageId));
                    Check(CommandManager.UpdateMessage(message));
                    Check(CommandManager.DeleteEventFromEventId(eventId));
                    return CMD_SUCCESS;
                });
            }
        }

        public int MarkMessageDeleted(int uid)
        {
            return Call("MarkMessageDeleted", () => Store("UID STORE " + uid + @" +FLAGS (\Deleted)"));
        }

        /// <summary>
        /// Deletes every message of the conversation up to highestMessageId (a UID).
        /// </summary>
        public int MarkConversationDeleted(string conversationId, int highestMessageId)
        {
            return Call("MarkConversationDeleted", () => Store("XCONV STORE \"" + conversationId + "\" " + highestMessageId + @" +FLAGS (\Deleted)"));
        }

        /// <summary>
        /// Marks every message of the conversation up to highestMessageId (a UID) read.
        /// </summary>
        public int MarkConversationRead(string conversationId, int highestMessageId)
        {
            return Call("MarkConversationRead", () => Store("XCONV STORE \"" + conversationId + "\" " + highestMessageId + @" +FLAGS (\Seen)"));
        }

        /// <summary>
        /// Sends a typing notice, "senderMdn|conversationId|TYPING=ON" or "...|TYPING=OFF".
        /// </summary>
        public int XType(string payload)
        {
            return Call("XType", () => { Run("XTYPE \"" + payload + "\""); return CMD_SUCCESS; });
        }

        /// <summary>
        /// Keeps the session alive, opening it again if it was lost.
        /// </summary>
        public int GetCapabilities()
        {
            return Call("GetCapabilities", () => { Run("CAPABILITY"); return CMD_SUCCESS; });
        }

        /// <summary>
        /// 0 once the server idles, CONNECTION_ERROR, LOGIN_FAILED or the server's code otherwise.
        /// </summary>
        public int BeginXIdle()
        {
            return Call("BeginXIdle", () => m_pWELNEFEN.BeginIdle());
        }

        /// <summary>
        /// Blocks until the idle brings something: 1 the mailbox changed (the idle is ended), 5 a
        /// typing notice (raised as XTypeEvent; the idle goes on), 4 ended by AbortIdle, 2 the
        /// connection failed.
        /// </summary>
        public int WaitForIdleNotification()
        {
            try
            {
                string line = m_pWELNEFEN.WaitIdle();
                if (line == null)
                {
                    return 4;
                }
                if (line.StartsWith("* XTYPE"))
                {
                    MatchCollection values = Regex.Matches(line, "\"([^\"]*)\"");
                    OnXTypeEvent(new XTypeEventArgs { senderMdn = values[0].Groups[1].Value, conversationID = values[1].Groups[1].Value, XTypeMessage = values[2].Groups[1].Value });
                    return 5;
                }
                m_pWELNEFEN.WriteLine("DONE");
                while (m_pWELNEFEN.WaitIdle() != null)
                {
                }
                return 1;
            }
            catch (Exception e)
            {
                LogError(e.Message);
                m_pWELNEFEN.Logout();
                return 2;
            }
        }

        /// <summary>
        /// Ends the idle from another thread; the waiting thread then returns 4.
        /// </summary>
        public int AbortIdle()
        {
            try
            {
                m_pWELNEFEN.WriteLine("DONE");
                return CMD_SUCCESS;
            }
            catch (Exception e)
            {
                LogError(e.Message);
                return CONNECTION_ERROR;
            }
        }

        /// <summary>
        /// Connects and logs in when the session is not open; a failure leaves its code in
        /// m_pWELNEFEN.m_lngResult.
        /// </summary>
        protected bool IsConnected()
        {
            if (!m_pWELNEFEN.m_bLoggedIn)
            {
                m_pWELNEFEN.Open(m_server, m_port, m_bSSLEnabled, m_mdn, m_pwd, !m_bSEND_ONLY_LOGIN);
            }
            return m_pWELNEFEN.m_bLoggedIn;
        }

        /// <summary>
        /// The older-message worker: on a connection of its own, fetches each conversation a page
        /// at a time below the lowest UID stored, until a short page or a stop request.
        /// </summary>
        protected void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (IsMessageWorkerRunning())
            {
                return;
            }
            SetIsMessageWorkerRunning(true);
            var worker = new SyncManager(m_server, m_mdn, m_pwd, m_port, m_bSSLEnabled, m_bSEND_ONLY_LOGIN);
            try
            {
                foreach (Conversation conversation in QueryManager.GetAllConversations())
                {
                    var messages = new List<FetchMessageEventArgs>();
                    do
                    {
                        int lowestUid = QueryManager.GetMessagesByconversationId(conversation.Id).Select(m => m.UID).Where(uid => uid > 0).DefaultIfEmpty(0).Min();
                        if (worker.Call("FetchOlderMessages", () => { messages = worker.FetchMessages(conversation.ConversationId, lowestUid); return CMD_SUCCESS; }) != CMD_SUCCESS)
                        {
                            return;
                        }
                        messages.ForEach(m => Worker_FetchMessageEvent(worker, m));
                    } while (messages.Count == MAX_MSGS_PER_QUERY && !IsStopSync());
                }
            }
            finally
            {
                worker.Dispose();
                SetIsMessageWorkerRunning(false);
            }
        }

        protected void LogError(string message)
        {
            Logger.Log(new LogEntry("SyncManager error: " + message));
        }

        protected void LogWELNEFENCallStart(string name)
        {
            Logger.Log(new LogEntry("Begin: " + name));
        }

        protected void LogWELNEFENCallEnd(string name)
        {
            Logger.Log(new LogEntry("End: " + name));
        }

        /// <summary>
        /// Frees the store, as the native delete did.
        /// </summary>
        protected static void delete(WELNEFENStore store)
        {
            store.Dispose();
        }

        /// <summary>
        /// Runs an operation on the open session. A server or database failure gives its code; any
        /// other failure closes the session (the next call opens it again).
        /// </summary>
        private int Call(string name, Func<int> operation)
        {
            LogWELNEFENCallStart(name);
            try
            {
                return IsConnected() ? operation() : m_pWELNEFEN.m_lngResult;
            }
            catch (ResultException e)
            {
                LogError(name + ": " + e.Message);
                return e.Code;
            }
            catch (Exception e)
            {
                LogError(name + ": " + e.Message);
                m_pWELNEFEN.Logout();
                return (e is IOException) ? CONNECTION_ERROR : UNKNOWN_ERROR;
            }
            finally
            {
                LogWELNEFENCallEnd(name);
            }
        }

        /// <summary>
        /// The untagged responses, then the tagged one; a failed command throws its code.
        /// </summary>
        private List<(string Line, byte[] Body)> Run(string command, byte[] literal = null)
        {
            var responses = new List<(string Line, byte[] Body)>();
            string tagged = m_pWELNEFEN.Execute(command, responses, literal);
            Check(WELNEFENStore.Result(tagged));
            responses.Add((tagged, null));
            return responses;
        }

        private int Store(string command)
        {
            var responses = Run(command);
            SaveMessages(responses, false, null);
            SaveConversations(responses);
            return CMD_SUCCESS;
        }

        /// <summary>
        /// Saves a page of the conversation's messages below the UID, oldest first, so that local
        /// ids follow the order of messages sent within the same second.
        /// </summary>
        private List<FetchMessageEventArgs> FetchMessages(string conversationId, int belowUid)
        {
            var responses = Run("XCONV FETCH \"" + conversationId + "\" " + belowUid + " " + MAX_MSGS_PER_QUERY);
            responses.Reverse();
            return SaveMessages(responses, false, null);
        }

        /// <summary>
        /// Lists and saves, a page at a time, the conversations changed after the modseq.
        /// </summary>
        private List<FetchConversationEventArgs> SaveConversations(long since)
        {
            var conversations = new List<FetchConversationEventArgs>();
            for (int offset = 0; ; offset += MAX_CONV_PER_QUERY)
            {
                List<FetchConversationEventArgs> page = SaveConversations(Run("XCONV LIST " + offset + " " + MAX_CONV_PER_QUERY + " " + since));
                conversations.AddRange(page);
                if (page.Count < MAX_CONV_PER_QUERY)
                {
                    return conversations;
                }
            }
        }

        private List<FetchConversationEventArgs> SaveConversations(List<(string Line, byte[] Body)> responses)
        {
            var conversations = new List<FetchConversationEventArgs>();
            foreach (var response in responses)
            {
                Match m = Regex.Match(response.Line, @"^\* XCONV ""([^""]*)"" (\d+) (\d+) (\d+)");
                if (m.Success)
                {
                    var conversation = new Conversation
                    {
                        ConversationId = m.Groups[1].Value,
                        HighestMessageID = int.Parse(m.Groups[2].Value),
                        UnReadMessageCount = int.Parse(m.Groups[3].Value),
                        Date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(m.Groups[4].Value)).LocalDateTime
                    };
                    Check(CommandManager.SaveConversation(conversation));
                    conversations.Add(new FetchConversationEventArgs { conversationID = conversation.ConversationId, highestUid = conversation.HighestMessageID, unreadCount = conversation.UnReadMessageCount });
                }
            }
            return conversations;
        }

        private List<FetchMessageEventArgs> SaveMessages(List<(string Line, byte[] Body)> responses, bool bFromPush, List<int> newUids)
        {
            var messages = new List<FetchMessageEventArgs>();
            foreach (var response in responses.Where(r => r.Line.StartsWith("* ") && r.Line.Contains(" FETCH (")))
            {
                int uid = (int)WELNEFENStore.Number(response.Line, "UID", 0);
                Message message = QueryManager.GetMessageByUId(uid);
                if (message == null && newUids != null)
                {
                    newUids.Add(uid);
                }
                MimeMessage mime = (response.Body == null) ? null : MimeMessage.Load(new MemoryStream(response.Body));
                if (mime != null)
                {
                    message = NewMessage(uid, mime, response.Body.Length);
                }
                else if (message == null)
                {
                    continue;
                }
                string flags = Regex.Match(response.Line, @"FLAGS \(([^)]*)\)").Groups[1].Value;
                message.IsRead = flags.Contains(@"\Seen");
                message.IsDeleting = flags.Contains(@"\Deleted");
                message.DeletedDate = message.IsDeleting ? DateTime.Now : message.DeletedDate;
                Check(CommandManager.SaveMessage(message));
                if (mime != null)
                {
                    SaveAttachments(uid, mime.Attachments.OfType<MimePart>().ToList());
                }
                foreach (Match d in Regex.Matches(Regex.Match(response.Line, @"XDELIVERY \(([^)]*)\)").Groups[1].Value, @"""(\S+) (\w+)"""))
                {
                    var status = (MessageStatus)Enum.Parse(typeof(MessageStatus), d.Groups[2].Value);
                    Check(CommandManager.SaveDeliveryStatus(new DeliveryStatus { MessageID = QueryManager.GetMessageIdFromUID(uid), MessageUID = uid, WELNEFENMessageId = message.WELNEFENMessageId, MDN = d.Groups[1].Value, Status = status }));
                }
                messages.Add(new FetchMessageEventArgs { uid = uid, conversationID = message.ConversationId, priority = bFromPush ? 1 : 0, bSeen = message.IsRead, bDeleted = message.IsDeleting });
            }
            return messages;
        }

        /// <summary>
        /// The Message of a fetched MIME body, in a conversation that exists; the caller sets the
        /// flags and saves it. Text with a non-ASCII character is kept as Base64 of its UTF-8
        /// bytes, as the client stores what it sends.
        /// </summary>
        private Message NewMessage(int uid, MimeMessage mime, int size)
        {
            string text = (mime.TextBody ?? "").TrimEnd('\r', '\n');
            bool bBase64 = text.Any(c => c > 127);
            string sender = mime.From.Mailboxes.First().Address;
            List<string> recipients = mime.To.Mailboxes.Select(x => x.Address).ToList();
            List<MimePart> parts = mime.Attachments.OfType<MimePart>().ToList();
            bool bMine = sender == m_mdn;
            var message = new Message
            {
                WELNEFENMessageId = mime.MessageId,
                UID = uid,
                ConversationId = string.Join(";", recipients.Concat(new[] { sender }).Where(x => x != m_mdn).Distinct().OrderBy(x => x)),
                SenderMDN = sender,
                Body = bBase64 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) : text,
                ContentEncoding = bBase64 ? MessageContentEncoding.Base64 : MessageContentEncoding.Other,
                Date = mime.Date.LocalDateTime,
                Size = size,
                Type = (recipients.Count > 1 || parts.Count > 0) ? MessageType.MMS : MessageType.SMS,
                MMSType = (parts.Count > 0) ? TypeOf(parts[0]) : AttachmentType.Text,
                StorageLocation = bMine ? MessageStorageLocation.SentItem : MessageStorageLocation.Inbox,
                Status = bMine ? MessageStatus.Delivered : MessageStatus.Unread
            };
            if (QueryManager.GetConversationLocalIDByConversationID(message.ConversationId) == 0)
            {
                Check(CommandManager.SaveConversation(new Conversation { ConversationId = message.ConversationId, Date = message.Date, HighestMessageID = uid }));
            }
            return message;
        }

        /// <summary>
        /// Saves the attachments of a stored message, once, as files in the attachment folder.
        /// </summary>
        private static void SaveAttachments(int uid, List<MimePart> parts)
        {
            if (QueryManager.GetAttachmentByMessageUId(uid).Count == 0)
            {
                for (int i = 0; i < parts.Count; i++)
                {
                    string fileName = uid + "_" + (i + 1) + "_" + parts[i].FileName;
                    string filePath = Path.Combine(UserSettings.RootAttachmentPath, fileName);
                    Directory.CreateDirectory(UserSettings.RootAttachmentPath);
                    using (FileStream file = File.Create(filePath))
                    {
                        parts[i].Content.DecodeTo(file);
                    }
                    Check(CommandManager.SaveAttachment(new Attachment { MessageUID = uid, ServerAttachmentID = (i + 1).ToString(), SequenceNumber = i + 1, MIMEType = TypeOf(parts[i]), FileName = fileName, FilePath = filePath }));
                }
            }
        }

        /// <summary>
        /// The attachment type named by the MIME subtype (vcard, pdf) or type (image, video, audio, text).
        /// </summary>
        private static AttachmentType TypeOf(MimePart part)
        {
            AttachmentType type;
            return (Enum.TryParse(part.ContentType.MediaSubtype.Replace("x-", ""), true, out type) || Enum.TryParse(part.ContentType.MediaType, true, out type)) ? type : AttachmentType.Other;
        }

        private static void Check(int result)
        {
            if (result != CMD_SUCCESS)
            {
                throw new ResultException(result);
            }
        }

        private static void Check(bool bSaved)
        {
            Check(bSaved ? CMD_SUCCESS : DB_ERROR);
        }

        private sealed class ResultException : Exception
        {
            public readonly int Code;

            public ResultException(int code) : base("Result " + code)
            {
                Code = code;
            }
        }
    }
}
