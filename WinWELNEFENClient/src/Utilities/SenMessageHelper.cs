/*
 * Sends the messages composed in MessageData. Send first stores new recipient addresses and new
 * conversations, then links each message to its stored conversation. Next it inserts each message
 * with one delivery record per recipient and starts a background worker that hands the message to
 * the IMAP adapter and writes back the result. SendMessageToServer then records each
 * conversation's highest message id and starts one worker per message body to store link previews.
 * MessageData must be set before Send, and the workers read its ComposedDeliveryStatus list after
 * Send returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENClient.ViewModels;
using DataLayer = WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;


namespace WinWELNEFENClient.Utilities
{
    public class SenMessageHelper
    {
        /// <summary>
        /// Holds ComposedConversations, ComposedMessages and ComposedDeliveryStatus. Send fills
        /// ComposedDeliveryStatus, and SendMessageToServer_DoWork searches it later on worker
        /// threads.
        /// </summary>
        public SendMessageData MessageData;


        /// <summary>
        /// Static, so one subscription hears every instance. It is raised with the message right
        /// after a message that has an attachment is inserted.
        /// </summary>
        public static event EventHandler<MessageEventAgrs> Attachmentsaved;

        /// <summary>
        /// Runs in three guarded stages. A failure while saving addresses or conversations is
        /// reported as Critical and returns before any message is inserted.
        /// </summary>
        public void Send()
        {
            try
            {
                #region Save addresses
                try
                {
                    foreach (var conversation in MessageData.ComposedConversations)
                    {
                        foreach (var recepient in conversation.Recipients)
                        {
                            // An address Id of 0 marks an address that is not stored yet; stored
                            // addresses are left alone.
                            if (recepient.Address.Id == 0)
                            {
                                recepient.Address.Insert();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, Convert.ToString("Address save failed due to " + ex.Message), ExceptionPriority.Critical);
                    return;
                }
                #endregion
                #region Save conversations
                try
                {
                    foreach (var conversation in MessageData.ComposedConversations)
                    {
                        // Only unsaved conversations are saved. If one save fails, it is logged
                        // and the loop goes on with the next conversation instead of stopping the
                        // send.
                        if (conversation.Conversation.Id == 0)
                        {
                            try
                            {
                                conversation.Conversation.Save();
                            }
                            catch (Exception exc)
                            {
                                Logger.Log(new LogEntry("Conversation save failed for " + conversation.Conversation.ConversationId + " due to : Exception: " + exc.Message + exc.StackTrace));
                            }
                        }
                    }
                    // Runs after the save loop, so each message gets the Id its conversation holds
                    // after saving. Messages are matched to conversations by the ConversationId
                    // value, not by object.
                    foreach (var conversation in MessageData.ComposedConversations)
                    {
                        foreach (var message in MessageData.ComposedMessages)
                        {
                            if (message.Message.ConversationId == conversation.Conversation.ConversationId)
                            {
                                message.Message.LocalConversationId = conversation.Conversation.Id;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "Send message failed due to an internal error.", ExceptionPriority.Critical);
                    return;
                }
                #endregion
                try
                {
                    foreach (var message in MessageData.ComposedMessages)
                    {
                        // A message whose own conversation view model still has Id 0 is skipped
                        // and never inserted.
                        if (message.ConversationViewModel.Conversation.Id != 0)
                        {
                            foreach (var composedConversations in MessageData.ComposedConversations)
                            {
                                // LocalConversationId, set in the stage above, is the key that
                                // joins a message to its composed conversation here.
                                if (message.Message.LocalConversationId == composedConversations.Conversation.Id)
                                {
                                    // Builds one ToBeDelivered record per recipient, keyed by the
                                    // address content. With three recipients, three records go
                                    // both into this per-message list for the insert and into the
                                    // shared ComposedDeliveryStatus list that the send worker
                                    // searches later.
                                    List<DeliveryStatus> messageDeliveryStatuses = new List<DeliveryStatus>();
                                    foreach (var rep in composedConversations.Recipients)
                                    {
                                        DeliveryStatus tempStatus = new DeliveryStatus();
                                        tempStatus.MDN = rep.Address.Content;
                                        tempStatus.Status = MessageStatus.ToBeDelivered;
                                        MessageData.ComposedDeliveryStatus.Add(tempStatus);
                                        messageDeliveryStatuses.Add(tempStatus);

                                    }
                                    // -1 stays unless the insert returns a value. Only a positive
                                    // result is treated as the command id to send.
                                    int CommandStatus = -1;
                                    if (message.Attachment == null)
                                    {
                                        CommandStatus = DataLayer.CommandManager.InsertMessageWithAttachment(message.Message, null, messageDeliveryStatuses,composedConversations.Conversation.ConversationId);
                                    }
                                    else
                                    {
                                        CommandStatus = DataLayer.CommandManager.InsertMessageWithAttachment(message.Message, message.Attachment.Attachment, messageDeliveryStatuses,composedConversations.Conversation.ConversationId);
                                        Attachmentsaved(this, new MessageEventAgrs(message.Message));
                                    }
                                    if (CommandStatus > 0)
                                    {
                                        // Each inserted message gets its own worker, which waits
                                        // 300 ms before contacting the server. Meanwhile this
                                        // thread sets the message to ToBeDelivered and saves it.
                                        var bg = new BackgroundWorker();
                                        bg.DoWork += SendMessageToServer_DoWork;
                                        // The order {command id, Message} is the order in which
                                        // SendMessageToServer_DoWork unpacks the argument.
                                        object[] prms = { CommandStatus, message.Message };
                                        bg.RunWorkerAsync(prms);

                                        message.Message.Status = MessageStatus.ToBeDelivered;
                                        message.Message.Update();
                                    }
                                }
                            }
                        }
                    }
                    // Called after the whole loop, whether or not any message was inserted.
                    // Messages with Id 0 are skipped inside it.
                    SendMessageToServer();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "Send message failed due to an internal error.", ExceptionPriority.Critical);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, ex.Message, ExceptionPriority.Critical);
            }
        }

        /// <summary>
        /// Makes two passes over the composed messages. The first records message ids on their
        /// conversations, and the second starts the link-preview workers. Errors are logged and the
        /// method returns normally.
        /// </summary>
        private void SendMessageToServer()
        {
            try
            {
                foreach (var message in MessageData.ComposedMessages)
                {
                    foreach (var composedConversations in MessageData.ComposedConversations)
                    {
                        try
                        {
                            // Only stored messages (Id not 0) count. When several messages share a
                            // conversation, the one that comes last in ComposedMessages sets
                            // HighestMessageID.
                            if (message.Message.LocalConversationId == composedConversations.Conversation.Id && message.Message.Id != 0)
                            {
                                composedConversations.Conversation.HighestMessageID = message.Message.Id;
                                var result = composedConversations.Conversation.Update();
                                // A false result from Update is logged, and the loops go on.
                                if (!result)
                                {
                                    Logger.Log(new LogEntry("Conversation Update failed after setting lastmessage in SendMessageToServer. ConversationId :" + composedConversations.Conversation.Id));
                                }
                            }
                        }
                        catch
                        {
                            Logger.Log(new LogEntry("Conversation Update failed after setting lastmessage in SendMessageToServer. ConversationId :" + composedConversations.Conversation.Id));
                        }
                    }
                }
                foreach (var message in MessageData.ComposedMessages)
                {
                    if (message.Message.Id != 0)
                    {
                        try
                        {
                            // Messages with an empty body get no link worker, so their view
                            // model's LoadLinks is not called from here.
                            if (!string.IsNullOrEmpty(message.Message.Body))
                            {
                                // Passes the MessageViewModel itself as the argument.
                                // Link_Worker_DoWork hands it back as Result for the completed
                                // handler.
                                var link_worker = new BackgroundWorker();
                                link_worker.DoWork += Link_Worker_DoWork;
                                link_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Link_Worker_RunWorkerCompleted);
                                link_worker.RunWorkerAsync(message);
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.HandleException(ex, "Failed to send message due to an internal error.", ExceptionPriority.Critical);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in SendMessageToServer. Exception: " + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Runs after Link_Worker_DoWork on the thread that started the worker. If DoWork threw,
        /// reading e.Result throws and the catch below logs it.
        /// </summary>
        private void Link_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Result is null when DoWork returned early because of a missing argument.
                if (e.Result == null) return;
                MessageViewModel messageViewModel = (MessageViewModel)e.Result;
                if (messageViewModel != null)
                {
                    messageViewModel.LoadLinks();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in Link_Worker_RunWorkerCompleted. Exception: " + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Stores each link of the decoded body as a Link attachment of the message (page title,
        /// description and icon), then hands the same MessageViewModel back as Result, so the
        /// completed handler can call LoadLinks on it.
        /// </summary>
        private void Link_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument == null) return;
            var thisMessage = (MessageViewModel)e.Argument;
            if (thisMessage == null) return;
            var bodyContent = thisMessage.Message.Body;
            // Links are searched in the decoded text. Base64 and quoted-printable bodies are
            // decoded first, and any other encoding is searched as stored.
            if (thisMessage.Message.ContentEncoding == MessageContentEncoding.Base64)
            {
                bodyContent = TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(thisMessage.Message.Body);
            }
            else if (thisMessage.Message.ContentEncoding == MessageContentEncoding.QuotedPrintable)
            {
                bodyContent = TextEncodeAndDecoder.DecodeFromQuotedPrintableToMessage(thisMessage.Message.Body);
            }
            // Pre-incremented, so icon files are numbered from 1 per message. For message 42 with
            // two links, the icons are 42_LINKICON_1.ico and 42_LINKICON_2.ico in the Link folder
            // under the attachment root.
            int count = 0;
            foreach (string link in DataLayer.CommandManager.GetLinks(bodyContent))
            {
                DataLayer.CommandManager.SaveLinkPreviewInfoWithId(link, UserSettings.RootAttachmentPath + "\\Link\\" + thisMessage.Message.Id + "_LINKICON_" + ++count + ".ico", thisMessage.Message.Id);
            }
            e.Result = thisMessage;
        }

        /// <summary>
        /// The argument is { command id (int), Message }. A SendMessage result of 0 (sent) marks
        /// this message and its delivery records Sent. A result from 201 to 460, both ends
        /// included (rejected by the service), marks the records DeliveryFailed. Any other value
        /// leaves the records unchanged.
        /// </summary>
        private void SendMessageToServer_DoWork(object sender, DoWorkEventArgs e)
        {
            // Waits 300 ms before sending. Meanwhile Send, on the calling thread, sets the message
            // to ToBeDelivered and saves it.
            System.Threading.Thread.Sleep(300);
            try
            {
                if (e.Argument != null)
                {
                    // Becomes e.Result. Slot 0 holds the SendMessage result code, or false if
                    // unpacking or sending threw; slot 1 is not set here.
                    object[] arguments = new object[2];
                    try
                    {
                        var inargs = (object[])e.Argument;

                        // A command id of 0 returns at once without setting e.Result.
                        if (((int)inargs[0]) == 0) return;
                        
                        arguments[0] = IMAPCommunicationLayer.IMAPAdapter.SendMessage((int)inargs[0]);

                        var mess = (Message)inargs[1];

                        try
                        {
                            if ((int)arguments[0] == 0)
                            {
                                try
                                {
                                    // Picks the shared delivery records whose MessageID equals
                                    // this message's Id.
                                    var deliaryStatuses = MessageData.ComposedDeliveryStatus.Cast<DeliveryStatus>().Where(del => del.MessageID == mess.Id);
                                    foreach (var del in deliaryStatuses)
                                    {
                                        // Updates both the in-memory record and the stored record.
                                        del.Status = MessageStatus.Sent;
                                        DataLayer.CommandManager.UpdateDeliveryStatus(del.Id, MessageStatus.Sent);

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry("Error in SendMessageToServer_DoWork During update deliverystatus. Exception: " + ex.Message + " Stacktrace: " + ex.StackTrace));
                                }
                                System.Threading.Thread.Sleep(100);
                                // Invoke blocks this worker until the UI thread has reloaded the
                                // message and set Sent, so mess.Update below runs after that
                                // change.
                                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                                                                                                                                            {
                                                                                                                                                try
                                                                                                                                                {
                                                                                                                                                    mess.Reload();
                                                                                                                                                    mess.Status = MessageStatus.Sent;
                                                                                                                                                }
                                                                                                                                                catch (Exception ex)
                                                                                                                                                {
                                                                                                                                                    Logger.Log(new LogEntry("Error in status update in send message helper. Exception: " + ex.Message + " Stacktrace: " + ex.StackTrace));
                                                                                                                                                }
                                                                                                                                            }));
                                mess.Update();
                            }
                            else if ((int)arguments[0] >= 201 && (int)arguments[0] <= 460)
                            {
                                try
                                {
                                    // Unlike the sent branch, only the stored records are set to
                                    // DeliveryFailed; the in-memory records keep their status.
                                    var deliaryStatuses = MessageData.ComposedDeliveryStatus.Cast<DeliveryStatus>().Where(del => del.MessageID == mess.Id);
                                    foreach (var del in deliaryStatuses)
                                    {
                                        DataLayer.CommandManager.UpdateDeliveryStatus(del.Id, MessageStatus.DeliveryFailed);
                                    }
                                    System.Threading.Thread.Sleep(500);
                                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                                                                                                                                                        {
                                                                                                                                                            try
                                                                                                                                                            {
                                                                                                                                                                mess.Reload();
                                                                                                                                                                mess.Status = MessageStatus.DeliveryFailed;
                                                                                                                                                            }
                                                                                                                                                            catch (Exception ex)
                                                                                                                                                            {
                                                                                                                                                                Logger.Log(new LogEntry("Error in status update in send message helper. Exception: " + ex.Message + " Stacktrace: " + ex.StackTrace));
                                                                                                                                                            }
                                                                                                                                                        }));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry("Error in SendMessageToServer_DoWork During update deliverystatus. Exception: " + ex.Message + " Stacktrace: " + ex.StackTrace));
                                }
                                // Runs even when the status updates above failed and were logged.
                                mess.Update();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Error in SendMessageToServer_DoWork. Exception: " + ex.Message + " Stacktrace: " + ex.StackTrace));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Replaces any result code with false when the cast or the send throws.
                        arguments[0] = false;
                        Logger.Log(new LogEntry("Error in SendMessageToServer_DoWork. Exception: " + ex.Message + " Stacktrace: " + ex.StackTrace));
                    }
                    e.Result = arguments;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
            }
        }
    }
}
