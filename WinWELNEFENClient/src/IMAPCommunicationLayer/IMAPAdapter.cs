/*
 * Wraps SyncManager calls for full sync, notification handling, sending, read and delete marks and
 * typing signals, turning their integer result codes into retries, log entries and modal dialogs.
 * Each public operation first checks connectivity and the browse-offline flag, then works through
 * a SyncManager guarded by its own count-1 SemaphoreSlim. Send, typing and notification work keep
 * long-lived static managers, while full sync and the mark/delete calls build a fresh one through
 * GetSyncManager. An instance runs StartXIDLE as a blocking loop waiting for server notifications,
 * and a timer every 80 s aborts that wait and renews sessions. ProcessPendingEvents replays queued
 * database events through serialized workers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VzMessagingClientLib;
using WinWELNEFENCommon;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Enums;
using System.ComponentModel;
using System.Threading;
using WinWELNEFENDataLibrary.DataLayer;
using System.Windows;
using WinWELNEFENClient.Utilities;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENCommon.Enums;
using System.Windows.Threading;
using System.Windows.Interactivity;

namespace WinWELNEFENClient.IMAPCommunicationLayer
{
    /// <summary>
    /// Static members serve every caller through shared managers and locks; instance members hold
    /// the idle connection, its flag and lock, and the renewal timer. Two instances would therefore
    /// run independent idle loops while still sharing the static send, typing and notification
    /// managers.
    /// </summary>
    public class IMAPAdapter
    {

        /// <summary>
        /// Result codes returned by SyncManager calls and passed back by the public methods here.
        /// Zero is success, the negatives are connection and login failures, and 2 and 3 are
        /// database and unknown failures that callers retry or count against an event's RetryCount.
        /// </summary>
        private const int CMD_SUCCESS = 0;
        private const int CONNECTION_ERROR = -1;
        private const int LOGIN_FAILED = -2;
        private const int DB_ERROR = 2;
        private const int UNKNOWN_ERROR = 3;

        /// <summary>
        /// Any code from 201 to 460 inclusive counts as a final service answer: every retry loop
        /// here stops on it and DisplayAndHandleErrorMessage logs it. Only some codes in the range
        /// have a dialog; 455, for example, lies inside the range but has no case in the switch, so
        /// it is only logged.
        /// </summary>
        private const int WELNEFEN_ERR_LOW = 201;
        private const int WELNEFEN_ERR_HIGH = 460;
        private const int ERR_SUB_NOT_FOUND = 450;
        private const int ERR_SMS_BLOCKING = 451;
        private const int ERR_SUB_SUSPENDED = 452;
        private const int ERR_MMS_BLOCKING = 453;
        private const int ERR_FAILED_ANTISPAM_CHECK = 454;

        private const int ERR_SELECT_USAGE_CONTROL_BLOCKS = 201;
        private const int ERR_USAGE_CONTROL_BLOCKS = 455;
        private const int ERR_USAGE_CONTROL_LIMIT_REACHED = 456;
        private const int ERR_USAGE_CONTROL_SYSTEM_ERROR = 457;
        private const int ERR_INSUFFICIENT_FUNDS = 458;
        private const int ERR_NOLONGER_A_WELNEFEN_USER = 459;
        /// <summary>
        /// 202 and 460 sit at the edges of the range above, so both stop retries and both get their
        /// own dialog.
        /// </summary>
        private const int ERR_SOME_INTL_NUM_NOT_SUPPORTED = 202;
        private const int ERR_ALL_INTL_NUM_NOT_SUPPORTED = 460;

        //Internal constants
        private const int IDLE_STATUS_UNKNOWN = 0;
        private const int IDLE_STATUS_XUPDATE = 1;
        private const int IDLE_STATUS_EXCEPTION = 2;
        private const int IDLE_STATUS_LOGIN_FAILED = 3;
        private const int IDLE_STATUS_ABORT = 4;
        private const int IDLE_STATUS_XTYPE = 5;

        private bool isInIdleLoop = false;
        /// <summary>
        /// True while a BeginXIdle has succeeded and its wait has not yet returned. Every write to
        /// it, in StartXIDLE and SetXInIDLE, happens while _AbortXIdleSemaphoreLock is held, and
        /// AbortXIdle reads it under that lock before deciding to call AbortIdle.
        /// </summary>
        private bool isInXIdleLoop = false;
        private SyncManager _syncManager = null;
        /// <summary>
        /// Connection used only for the idle wait; it carries just the typing handler, and
        /// ReleasXIDLESyncManager drops it so the next StartXIDLE pass builds a new one.
        /// </summary>
        private SyncManager _syncManagerXIDLE = null;
        private SemaphoreSlim _AbortIdleSemaphoreLock = new SemaphoreSlim(1);
        /// <summary>
        /// Initial count 1, so it acts as a mutex between the idle thread, SetXInIDLE and the
        /// AbortXIdle worker. SemaphoreSlim is not reentrant, so code already holding it must not
        /// call SetXInIDLE or it blocks itself.
        /// </summary>
        private SemaphoreSlim _AbortXIdleSemaphoreLock = new SemaphoreSlim(1);


        internal static bool IsIdling = false;
        /// <summary>
        /// Windows Forms timer, so Tick is delivered through the message loop of the thread that
        /// started it; timer_Tick therefore moves all blocking work onto background workers.
        /// </summary>
        System.Windows.Forms.Timer _timer = null;

        /// <summary>
        /// Guards the IsNotificationPresent write in OnProcessXUPDATE.
        /// </summary>
        private static object lockobj = new object();
        /// <summary>
        /// Each static semaphore has count 1 and guards one shared resource: _PerformSyncLock a
        /// full sync, _SyncLock the notification manager, _sendLock the send manager, _XTypeLock
        /// the typing manager, _EventQueueLock a whole ProcessPendingEvents run, and
        /// _EventQueueThreadsLock one pending-event worker at a time.
        /// </summary>
        private static SemaphoreSlim _PerformSyncLock = new SemaphoreSlim(1);
        private static SemaphoreSlim _SyncLock = new SemaphoreSlim(1);
        private static SemaphoreSlim _sendLock = new SemaphoreSlim(1);
        private static SemaphoreSlim _XTypeLock = new SemaphoreSlim(1);
        private static SemaphoreSlim _EventQueueLock = new SemaphoreSlim(1);
        private static SemaphoreSlim _EventQueueThreadsLock = new SemaphoreSlim(1);

        /// <summary>
        /// Long-lived managers reused across calls; a null value means the next call builds one.
        /// Only _syncXUpdateMgr comes from GetSyncManager with the forwarding handlers attached,
        /// while the send and typing managers are built bare.
        /// </summary>
        private static SyncManager xTypeSyncMgr = null;
        private static SyncManager _sendSyncMgr = null;
        /// <summary>
        /// Built during type initialization, so UserSettings must already hold the server values
        /// when the class is first touched. If construction throws, GetSyncManager yields null and
        /// ProcessXUPDATE rebuilds the manager on its next call.
        /// </summary>
        private static SyncManager _syncXUpdateMgr = GetSyncManager();

        /// <summary>
        /// Static UI events raised from SyncManager callbacks on whatever thread runs the
        /// SyncManager call; this adapter does not marshal them to the dispatcher, and the message
        /// and conversation forwarders pass a null sender.
        /// </summary>
        public static event EventHandler<FetchMessageEventArgs> MessageUpdate;
        public static event EventHandler<FetchConversationEventArgs> ConversationUpdate;
        public static event EventHandler<XUpdateEventArgs> OnXUpdate;
        public static event EventHandler<XTypeEventArgs> OnXType;
        public static event EventHandler<AutoReplyChangedEventArgs> OnAutoReplyChanged;

        public static bool IsConnectedToServer = true;
        /// <summary>
        /// Set to true under lockobj by OnProcessXUPDATE after a notification-driven sync succeeds.
        /// </summary>
        public static bool IsNotificationPresent = false;
        public static bool IsFullSyncCompleted = false;

        /// <summary>
        /// Displays on screen all error message related to Sync and Send operations and handles them appropriately
        /// </summary>
        /// <param name="result">Return code from Send/Sync operation</param>
        /// <returns>Void</returns>
        private static void DisplayAndHandleErrorMessage(int result)
        {
            string msg = "";

            // Only codes inside the service range are logged. LOGIN_FAILED is -2, outside it, so
            // it reaches its dialog below without a log entry.
            if (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH)
            {
                Logger.Log(new LogEntry("WELNEFEN Error: " + result));
            }
           
            //No need to handle success and DB error 
            switch (result)
            {
                // The disconnection cases block on a Yes/No dialog: Yes hands off to
                // DisconnectDeviceAndRestartWELNEFEN and then returns, while No ends the process
                // at once through Environment.Exit, so the caller never resumes.
                case ERR_SUB_NOT_FOUND:
                    if (MessageBox.Show("This device has been disconnected from the Integrated Messaging service. Click 'Yes' to restart the application or 'No' to exit the application.", "Disconnected", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        CommonUtility.DisconnectDeviceAndRestartWELNEFEN();
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                    break;
                case ERR_SMS_BLOCKING:
                    msg = "This mobile number does not have permission to send messages. Please contact the Account Owner for this mobile number to change permissions";
                    MessageBox.Show(msg, "Message+", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ERR_SUB_SUSPENDED:
                    msg = "Messaging for this mobile number has temporarily been suspended. Please sign in to My Dalradex to turn on messaging";
                    MessageBox.Show(msg, "Message+", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ERR_MMS_BLOCKING:
                    msg = "Sorry, Integrated Messaging service is unable to send this message because this mobile number does not support multimedia messaging. Please contact the Account Owner for this mobile number to enable multimedia messaging.";
                    MessageBox.Show(msg, "Message+", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ERR_FAILED_ANTISPAM_CHECK:
                    msg = "Sorry, we can’t send your message right now. Please try again later.";
                    MessageBox.Show(msg, "Message+", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ERR_INSUFFICIENT_FUNDS:
                    msg = "Your account balance is too low to send this message";
                    MessageBox.Show(msg, "Message+", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // Same disconnect dialog and outcome as the not-found case.
                case ERR_NOLONGER_A_WELNEFEN_USER:
                    if (MessageBox.Show("This device has been disconnected from the Integrated Messaging service. Click 'Yes' to restart the application or 'No' to exit the application.", "Disconnected", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        CommonUtility.DisconnectDeviceAndRestartWELNEFEN();
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                    break;
                // Uses a warning icon, unlike the all-numbers case below, because per its text
                // only some recipients were refused.
                case ERR_SOME_INTL_NUM_NOT_SUPPORTED:
                    msg = "Some of the destination numbers are international numbers. Sorry, this device cannot send messages to international numbers. Please send international messages using your phone.";
                    MessageBox.Show(msg, "Message+", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case ERR_ALL_INTL_NUM_NOT_SUPPORTED:
                    msg = "Sorry, this device cannot send messages to international numbers. Please send international messages using your phone.";
                    MessageBox.Show(msg, "Message+", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // LOGIN_FAILED gets the same disconnect dialog as the two service cases above.
                case LOGIN_FAILED:
                    if (MessageBox.Show("This device has been disconnected from the Integrated Messaging service. Click 'Yes' to restart the application or 'No' to exit the application.", "Disconnected", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        CommonUtility.DisconnectDeviceAndRestartWELNEFEN();
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Performs a full sync
        /// </summary>
        /// <param name="void"></param>
        /// <returns>true is successfull, false otherwise</returns>
        public static bool PerformSync()
        {
            // Loops until a pass succeeds or hits a final code, so it can block its thread for a
            // long time while the device is offline.
            int result = CMD_SUCCESS;
            bool retVal = false;
            int retryCount = 0;
            SyncManager sync = null;
            
            try
            {
                // Held for the whole retry loop, so a second caller waits until this sync ends;
                // the finally releases it on every exit.
                _PerformSyncLock.Wait();
                Logger.Log(new LogEntry("Starting PerformSync...."));
                while (true)
                {
                    try
                    {
                        bool isConnected = CommonUtility.IsConnectedToInternet();
                        
                        // Offline or browse-offline passes are treated as CONNECTION_ERROR and
                        // retried after the sleep rather than returned.
                        if (isConnected && !SharedDataService.IsBrowseOffline)
                        {
                            // A fresh manager with the forwarding handlers is built each pass, so
                            // conversation and message updates found by the sync reach the static
                            // UI events.
                            sync = GetSyncManager();
                            result = sync.PerformSync();
                        }
                        else
                        {
                            result = CONNECTION_ERROR;
                        }

                        // Exits: success returns true; LOGIN_FAILED and service codes end the loop
                        // with false after their dialog; connection, DB, unknown and any other
                        // codes, like exceptions, fall through to the 30 s sleep and another pass.
                        if (result == CMD_SUCCESS)
                        {
                            Logger.Log(new LogEntry("PerformSync completed - Success!"));
                            retVal = true;
                            break;
                        }
                        else if (result == CONNECTION_ERROR)
                        {
                            Logger.Log(new LogEntry("PerformSync connection failure"));
                        }
                        else if (result == DB_ERROR)
                        {
                            Logger.Log(new LogEntry("PerformSync DB failure"));
                        }
                        else if (result == UNKNOWN_ERROR)
                        {
                            Logger.Log(new LogEntry("PerformSync UNKNOWN failure"));
                        }
                        else if (result == LOGIN_FAILED)
                        {
                            // The manager is stopped before the dialog, which may restart the
                            // connection or exit the process.
                            sync.StopSync(true);
                            DisplayAndHandleErrorMessage(result);
                            break;
                        }
                        else if (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH)
                        {
                            // Service errors are final, so their dialog is shown once and the
                            // loop ends.
                            DisplayAndHandleErrorMessage(result);
                            break;
                        }
                        else
                        {
                            Logger.Log(new LogEntry("Sync ErrorCode=" + result));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions inside a pass are logged and retried like error codes; the
                        // outer catch is reached only by exceptions raised outside this inner try.
                        Logger.Log(new LogEntry("Error while Performing Sync. Exception: " + ex.Message + ex.StackTrace));
                    }
                    catch
                    {
                        Logger.Log(new LogEntry("Error while Performing Sync => Unmanaged exception"));
                    }

                    Logger.Log(new LogEntry("Retrying PerformSync....Retrycount=" + retryCount.ToString()));
                    // 30 s between passes with the thread blocked, so PerformSync must not run on
                    // the UI thread.
                    System.Threading.Thread.Sleep(30 * 1000);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("PerformSync => Exception: " + ex.Message + ex.StackTrace));
            }
            catch
            {
                Logger.Log(new LogEntry("PerformSync => Unmanaged exception"));
            }
            finally
            {
                _PerformSyncLock.Release();

                // Detaches the handlers from the manager of the last pass so it no longer forwards
                // into the static events.
                if (sync != null)
                {
                    sync.FetchConversationEvent -= syc_FetchConversationEvent;
                    sync.FetchMessageEvent -= syc_FetchMessageEvent;
                    sync.XUpdateEvent -= synMana_XUpdateEvent;
                    sync = null;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Processes XUpdate notification
        /// </summary>
        /// <param name="">NA</param>
        /// <returns>void</returns>
        private static void OnProcessXUPDATE()
        {
            bool retSuccess = false;

            try
            {
                // Called on the idle thread after an XUPDATE status, so that thread is busy with
                // this sync and waits for no further notification until it returns.
                retSuccess = ProcessXUPDATE();
                if (retSuccess == true)
                {
                    lock (lockobj)
                    {
                        IsNotificationPresent = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in OnProcessXUPDATE: " + ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Processes XUpdate notification
        /// </summary>
        /// <param name="">NA</param>
        /// <returns>bool</returns>
        public static bool ProcessXUPDATE()
        {
            int result = CMD_SUCCESS;
            bool lockTaken = false;

            try
            {
                bool isConnected = CommonUtility.IsConnectedToInternet();

                // Offline returns false before the lock is taken, so lockTaken stays false and
                // finally releases nothing.
                if (!isConnected || SharedDataService.IsBrowseOffline)
                {

                    return false;
                }
                Logger.Log(new LogEntry("Starting process XUPDATE...."));
                
                //Semaphore handles notifications one at a time
                _SyncLock.Wait();
                // Set right after Wait so finally releases only a semaphore this call acquired.
                // RenewXUpdateSession takes the same lock before using _syncXUpdateMgr, which
                // keeps a renewal from overlapping a notification sync.
                lockTaken = true;

                if (_syncXUpdateMgr == null)
                {
                    _syncXUpdateMgr = GetSyncManager();
                }

                // Up to three attempts, because the post-decrement test sees 3, 2 and 1 as true.
                // Success or a service code ends the loop early; any other result discards the
                // manager and tries again with a new one.
                int retryCount = 3;
                while (retryCount-- > 0)
                {

                    result = _syncXUpdateMgr.ProcessXUPDATE();
                    if (result == CMD_SUCCESS || (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH))
                        break;
                    
                    // The failing manager's handlers are detached first so the discarded instance
                    // stops feeding the static UI events alongside its replacement.
                    _syncXUpdateMgr.FetchConversationEvent -= syc_FetchConversationEvent;
                    _syncXUpdateMgr.FetchMessageEvent -= syc_FetchMessageEvent;
                    _syncXUpdateMgr.XUpdateEvent -= synMana_XUpdateEvent;
                    _syncXUpdateMgr.AutoReplyChangedEvent -= synMana_AutoReplyChangedEvent;
                    _syncXUpdateMgr = null;
                    _syncXUpdateMgr = GetSyncManager();
                }

                // After the loop, result holds the last attempt; e.g. -1, -1, -1 exhausts the
                // retries and logs failure without any dialog.
                if (result == CMD_SUCCESS)
                {
                    Logger.Log(new LogEntry("ProcessXUPDATE completed - PerformSync Completed for notification"));
                }
                else
                {
                    Logger.Log(new LogEntry("ProcessXUPDATE failed - PerformSync failed for notificatio"));
                    if (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                    else if (result == LOGIN_FAILED)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while Performing Process XUPDATE. Exception: " + ex.Message + ex.StackTrace));
            }
            catch
            {
                Logger.Log(new LogEntry("ProcessXUPDATE => Unmanaged exception"));
                result = UNKNOWN_ERROR;
            }
            finally
            {
                if (_SyncLock != null && lockTaken)
                    _SyncLock.Release();
            }
            // Only CMD_SUCCESS maps to true; service errors, login failure and exhausted retries
            // all return false.
            return result == CMD_SUCCESS;
        }

        /// <summary>
        /// Perform send message
        /// </summary>
        /// <param name="Event id (Pk in LocalDB Events table)">NA</param>
        /// <returns>integer indicating success/failure of the operation along with fail reason</returns>
        public static int SendMessage(int eventId)
        {
            int result = CMD_SUCCESS;
            bool lockTaken = false;
            try
            {
                bool isConnected = CommonUtility.IsConnectedToInternet();
                // Offline returns CONNECTION_ERROR without taking _sendLock; the pending-event
                // worker leaves its event queued on that code.
                if (!isConnected || SharedDataService.IsBrowseOffline)
                {
                    Logger.Log(new LogEntry("SendMessage connection failure or in offline "));
                    return CONNECTION_ERROR;
                }
                _sendLock.Wait();
                lockTaken = true;
                // The send manager persists across calls and is built without forwarding handlers,
                // so send results reach the caller through the return code rather than through the
                // UI events.
                if (_sendSyncMgr == null)
                {
                    _sendSyncMgr = new SyncManager(UserSettings.ServerURL, UserSettings.MDN,
                               UserSettings.LoginToken, Convert.ToInt32(UserSettings.ServerPort), UserSettings.EnableSSL, false);
                }
                // Three attempts as in ProcessXUPDATE; e.g. results -1, -1, 0 succeed on the third
                // manager, which is then kept for later sends and for RenewSendSession.
                int retryCount = 3;
                while (retryCount-- > 0)
                {

                    result = _sendSyncMgr.SendMessage(eventId);
                    if (result == CMD_SUCCESS || (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH))
                        break;
                    
                    _sendSyncMgr =null;
                    _sendSyncMgr = new SyncManager(UserSettings.ServerURL, UserSettings.MDN,
                               UserSettings.LoginToken, Convert.ToInt32(UserSettings.ServerPort), UserSettings.EnableSSL, false);
                }
                
                // Only service codes and LOGIN_FAILED show a dialog; the other failures are logged
                // and returned so the caller can decide to retry.
                if (result == CMD_SUCCESS)
                {
                    Logger.Log(new LogEntry("SendMessage success !"));
                }
                else if (result == CONNECTION_ERROR)
                {
                    Logger.Log(new LogEntry("SendMessage connection failure"));
                }
                else if (result == DB_ERROR)
                {
                    Logger.Log(new LogEntry("SendMessage DB error"));
                }
                else if (result == UNKNOWN_ERROR)
                {
                    Logger.Log(new LogEntry("SendMessage Unknown error"));
                }
                else if (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH)
                {
                    DisplayAndHandleErrorMessage(result);
                }
                else if (result == LOGIN_FAILED)
                {
                    DisplayAndHandleErrorMessage(result);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while SendMessage message. Exception: " + ex.Message + ex.StackTrace));
                // Exceptions become UNKNOWN_ERROR, which SendMessage_worker_DoWork counts against
                // the event's RetryCount.
                result = UNKNOWN_ERROR;
            }
            catch
            {
                Logger.Log(new LogEntry("SendMessage => Unmanaged exception"));
                result = UNKNOWN_ERROR;
            }
            finally
            {
                if (lockTaken)
                    _sendLock.Release();
            }
            return result;
        }

        /// <summary>
        /// Marks a message as deleted
        /// </summary>
        /// <param Message UID ="messageUID">NA</param>
        /// <returns>integer indicating success/failure of the operation along with fail reason </returns>
        public static int DeleteMessage(int messageUID)
        {
            // Returns the SyncManager code unchanged, except that offline becomes CONNECTION_ERROR
            // and exceptions become UNKNOWN_ERROR.
            int result = CMD_SUCCESS;
            SyncManager sync = null;
            try
            {
                bool isConnected = CommonUtility.IsConnectedToInternet();
                if (!isConnected || SharedDataService.IsBrowseOffline)
                {
                    return CONNECTION_ERROR;
                }
                // A fresh manager with the forwarding handlers is built per call and detached
                // again in finally.
                sync = GetSyncManager();
                result = sync.MarkMessageDeleted(messageUID);
                if (result == CMD_SUCCESS)
                {
                    Logger.Log(new LogEntry("DeleteMessage Completed for " + messageUID.ToString()));
                }
                else
                {
                    Logger.Log(new LogEntry("DeleteMessage failed for " + messageUID.ToString()));
                    if (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                    else if (result == LOGIN_FAILED)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while Deleting message. Exception: " + ex.Message + ex.StackTrace));
                result = UNKNOWN_ERROR;
            }
            catch
            {
                Logger.Log(new LogEntry("DeleteMessage => Unmanaged exception"));
                result = UNKNOWN_ERROR;
            }
            finally
            {
                if (sync != null)
                {
                    sync.FetchConversationEvent -= syc_FetchConversationEvent;
                    sync.FetchMessageEvent -= syc_FetchMessageEvent;
                    sync.XUpdateEvent -= synMana_XUpdateEvent;
                    sync = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Marks a conversation as deleted
        /// </summary>
        /// <param Conversation Id ="conversationID">NA</param>
        /// <returns>integer indicating success/failure of the operation</returns>
        public static int DeleteConversation(string conversationID,int HighestMessageId)
        {
            int result = CMD_SUCCESS;
            SyncManager sync = null;
            try
            {
                bool isConnected = CommonUtility.IsConnectedToInternet();
                if (!isConnected || SharedDataService.IsBrowseOffline)
                {
                    return CONNECTION_ERROR;
                }

                sync = GetSyncManager();
                // HighestMessageId is passed straight through; the pending-event worker fills it
                // from the event's MessageId.
                result = sync.MarkConversationDeleted(conversationID,HighestMessageId);

                if (result == CMD_SUCCESS)
                {
                    Logger.Log(new LogEntry("DeleteConversation Completed for " + conversationID.ToString()));
                }
                else
                {
                    Logger.Log(new LogEntry("DeleteConversation failed for " + conversationID.ToString()));
                    if (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                    else if (result == LOGIN_FAILED)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while Deleting Conversation. Exception: " + ex.Message + ex.StackTrace));
                result = UNKNOWN_ERROR;
            }
            catch
            {
                Logger.Log(new LogEntry("DeleteConversation => Unmanaged exception"));
            }
            finally
            {
                if (sync != null)
                {
                    sync.FetchConversationEvent -= syc_FetchConversationEvent;
                    sync.FetchMessageEvent -= syc_FetchMessageEvent;
                    sync.XUpdateEvent -= synMana_XUpdateEvent;
                    sync = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Mark message as read
        /// </summary>
        /// <param Message UID ="messageUID">NA</param>
        /// <returns>integer indicating success/failure of the operation</returns>
        public static int MarkMessageRead(string conversationID,int HighestMessageId)
        {
            int result = CMD_SUCCESS;
            SyncManager sync = null;

            try
            {
                bool isConnected = CommonUtility.IsConnectedToInternet();
                if (!isConnected || SharedDataService.IsBrowseOffline)
                {
                    return CONNECTION_ERROR;
                }

                sync = GetSyncManager();
                // The server call covers the conversation named by conversationID up to
                // HighestMessageId, not a single message UID.
                result = sync.MarkConversationRead(conversationID,HighestMessageId);

                if (result == CMD_SUCCESS)
                {
                    Logger.Log(new LogEntry("MarkConversationRead Completed for " + conversationID.ToString()));
                }
                else
                {
                    Logger.Log(new LogEntry("MarkConversationRead failed for " + conversationID.ToString()));
                    if (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                    else if (result == LOGIN_FAILED)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while Marking Conversation Read. Exception: " + ex.Message + ex.StackTrace));
                result = UNKNOWN_ERROR;
            }
            catch
            {
                Logger.Log(new LogEntry("MarkMessageAsRead => Unmanaged exception"));
                result = UNKNOWN_ERROR;

            }
            finally
            {
                if (sync != null)
                {
                    sync.FetchConversationEvent -= syc_FetchConversationEvent;
                    sync.FetchMessageEvent -= syc_FetchMessageEvent;
                    sync.XUpdateEvent -= synMana_XUpdateEvent;
                    sync = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Sends XType message 
        /// </summary>
        /// <param Sender MDN ="sender">NA</param>
        /// <param ConversationId="conversationID">NA</param>
        /// <param IsTyping ="bool">NA</param>
        /// <returns>bool</returns>
        public static bool XType(string senderMDN, string conversationID, bool bTyping)
        {
            int result = CMD_SUCCESS;
            bool lockTaken = false;
            try
            {
                bool isConnected = CommonUtility.IsConnectedToInternet();
                if (!isConnected || SharedDataService.IsBrowseOffline)
                {
                    return false;
                }

                // Serializes typing signals on the one shared typing manager so two payloads are
                // never sent on it at once.
                _XTypeLock.Wait();
                lockTaken = true;

                // ";" is the placeholder for an empty participant list, the same value
                // _syncManager_XTypeEvent produces, so the sender's number stands in for it.
                if (conversationID == ";")
                    conversationID = senderMDN;

                // Pipe-separated payload; e.g. sender X, conversation Y;Z and bTyping true give
                // "X|Y;Z|TYPING=ON".
                string conmsg = senderMDN + "|" + conversationID + "|" + ((bTyping) ? "TYPING=ON" : "TYPING=OFF");

                if (xTypeSyncMgr == null)
                {
                    xTypeSyncMgr = new SyncManager(UserSettings.ServerURL, UserSettings.MDN,
                           UserSettings.LoginToken, Convert.ToInt32(UserSettings.ServerPort), UserSettings.EnableSSL, false);
                }
                
                // The typing manager is created lazily on first use and kept afterwards for every
                // later call.
                result = xTypeSyncMgr.XType(conmsg);
                if (result != CMD_SUCCESS)
                {
                    Logger.Log(new LogEntry("XType failed !"));
                    if (result >= WELNEFEN_ERR_LOW && result <= WELNEFEN_ERR_HIGH)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                    else if (result == LOGIN_FAILED)
                    {
                        DisplayAndHandleErrorMessage(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while sending XType message" + ex.Message + ex.StackTrace));
            }
            catch
            {
                Logger.Log(new LogEntry("XType => Unmanaged exception"));

            }
            finally
            {
                if (lockTaken)
                    _XTypeLock.Release();
            }

            // Offline and any non-zero code return false.
            return result == CMD_SUCCESS;
        }
        
        /// <summary>
        /// Renews the connection of the XUpdate session
        /// </summary>
        /// <returns>void</returns>
        private void RenewXUpdateSession(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Taking _SyncLock keeps this GetCapabilities call from overlapping ProcessXUPDATE
                // on the same manager; a null manager is skipped, so nothing is created here.
                _SyncLock.Wait();
             
                if (_syncXUpdateMgr != null)
                {
                    _syncXUpdateMgr.GetCapabilities();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in RenewXUpdateSession: " + ex.Message + ex.StackTrace));
            }
            catch
            {
            }
            finally
            {
                if (_SyncLock != null)
                    _SyncLock.Release();
            }
        }
        
        /// <summary>
        /// Renews the connection used for the Send message operation
        /// </summary>
        /// <returns>void</returns>
        private void RenewSendSession(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Same pattern as RenewXUpdateSession, but on the send manager under _sendLock so
                // a renewal never overlaps a send.
                _sendLock.Wait();

                if (_sendSyncMgr != null)
                {
                    _sendSyncMgr.GetCapabilities();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in RenewSendSession: " + ex.Message + ex.StackTrace));
            }
            catch
            {
            }
            finally
            {
                if (_sendLock != null)
                    _sendLock.Release();
            }

        }

        /// <summary>
        /// Creates a new connection with the event handlers attached
        /// </summary>
        /// <param none ="void">NA</param>
        /// <returns>Sync Manager</returns>
        private static SyncManager GetSyncManager()
        {
            // Returns null when construction throws, after the exception is reported; callers then
            // fail inside their own try blocks.
            SyncManager syc = null;
            try
            {
                syc = new SyncManager(UserSettings.ServerURL, UserSettings.MDN, UserSettings.LoginToken, Convert.ToInt32(UserSettings.ServerPort), UserSettings.EnableSSL, false);

                // All four forwarding handlers are attached here; code that discards a manager
                // detaches them so an old instance stops raising into the static events.
                syc.FetchConversationEvent += syc_FetchConversationEvent;
                syc.FetchMessageEvent += syc_FetchMessageEvent;
                syc.XUpdateEvent += synMana_XUpdateEvent;
                syc.AutoReplyChangedEvent += synMana_AutoReplyChangedEvent;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error Creating Sync Manager", ExceptionPriority.High);
            }
            catch
            {
            }

            return syc;
        }

        /// <summary>
        /// Checks if there was any change in auto reply
        /// </summary>
        /// <param >NAC</param>
        /// <returns>void</returns>
        static private void synMana_AutoReplyChangedEvent(object sender, AutoReplyChangedEventArgs e)
        {
            try
            {
                // Compares the change time as a string with the stored one, so only a new
                // timestamp triggers a reload and an equal value does nothing.
                if (!(e.autoReplyChangedTime.ToString().Equals(UserSettings.AutoreplyLastModifiedTime)))
                {
                    // The reload is queued on the application dispatcher at background priority;
                    // BeginInvoke returns at once, so the stored time below is saved before the
                    // reload runs.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
               new Action(() =>
               {

                   try
                   {
                       // Update the auto rply info
                       SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.GetAutoReplyInfo();
                   }
                   catch (Exception generic)
                   {
                       Logger.Log(new LogEntry("Error in OnProcessXUPDATE in Updating the auto reply messages: " + generic.Message + generic.StackTrace));
                   }
               }));
                    // The stored time is updated even if the queued reload later throws, since
                    // that failure is only logged inside the lambda.
                    UserSettings.AutoreplyLastModifiedTime = e.autoReplyChangedTime.ToString();
                    UserSettings.SaveAutoreplyLastModifiedTime();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in synMana_AutoReplyChangedEvent: " + ex.Message + " Stacktrace:" + ex.StackTrace));
            }
        }
        
        
        /// <summary>
        /// Passes xUPdate notification to UI
        /// </summary>
        /// <param XUpdate event arguments="e">XUpdate Message</param>
        static private void synMana_XUpdateEvent(object sender, XUpdateEventArgs e)
        {
            // Forwards with the original sender, unlike the message and conversation forwarders,
            // which pass null.
            if (OnXUpdate != null)
            {
                OnXUpdate(sender, e);
            }
        }

        /// <summary>
        /// Passes conversation update notification to UI
        /// </summary>
        /// <param Fetch Message event arguments="e">esage</param>
        static private void syc_FetchMessageEvent(object sender, FetchMessageEventArgs e)
        {
            if (MessageUpdate != null)
            {
                MessageUpdate(null, e);
            }
        }

        /// <summary>
        /// Passes conversation update notification to UI
        /// </summary>
        /// <param Fetch Conversation event arguments="e">Conversation Message</param>
        static private void syc_FetchConversationEvent(object sender, FetchConversationEventArgs e)
        {
            if (ConversationUpdate != null)
            {
                Logger.Log(new LogEntry("IMAPADAPTER=>Conversation fetch event. ConvID=" + e.conversationID));
                ConversationUpdate(null, e);
            }
        }

        #region  ######## Idle related ##############################################################
        /// <summary>
        /// Lazily builds one bare manager and keeps it in _syncManager; no handlers are attached to
        /// it.
        /// </summary>
        private SyncManager SyncManager
        {
            get
            {
                if (_syncManager == null)
                {
                    _syncManager = new SyncManager(UserSettings.ServerURL, UserSettings.MDN, UserSettings.LoginToken, Convert.ToInt32(UserSettings.ServerPort), UserSettings.EnableSSL, false);
                }
                return _syncManager;
            }
        }

        /// <summary>
        /// Passes Xtype notification to UI
        /// </summary>
        /// <param XType event arguments="e">XType Message</param>
        static private void _syncManager_XTypeEvent(object sender, XTypeEventArgs e)
        {
            try
            {
                if (OnXType != null)
                {
                    // Normalizes the participants into the form XType sends: sender and recipients
                    // are merged, de-duplicated, sorted and the local number removed. E.g. sender
                    // B, conversation C;A and local number A give B;C, and if only the local
                    // number remains the ID becomes ";".
                    string conversationIDTemp = e.senderMdn + ";" + e.conversationID;
                    // To remove duplicate MDNs and order by
                    string[] arrMDNS = conversationIDTemp.Split(new char[] { ';' });
                    // OrderBy uses the default string comparer, so numbers are ordered as text,
                    // not by numeric value.
                    arrMDNS = arrMDNS.Distinct().OrderBy(x => x).ToArray();
                    conversationIDTemp = "";
                    for (int i = 0; i < arrMDNS.Length; i++)
                    {
                        if (arrMDNS[i] != UserSettings.MDN)
                        {
                            conversationIDTemp += ((conversationIDTemp != "") ? ";" : "") + arrMDNS[i];
                        }
                    }
                    conversationIDTemp = (conversationIDTemp == "") ? ";" : conversationIDTemp;
                    // The event args are changed in place before forwarding, so handlers see the
                    // normalized ID instead of the raw one.
                    e.conversationID = conversationIDTemp;
                    OnXType(null, e);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in _syncManager_XTypeEvent " + ex.Message + ex.StackTrace));
            }
            catch
            {
            }
        }

        /*The Idle keeps the connection to the server awake. 
        should be called at regular intervals else the IDLE gets exited on the server side.
        */
        /// <summary>
        /// Start timer for Idle
        /// </summary>
        /// <param none ="void">NA</param>
        /// <returns>void</returns>
        public void StartTimer()
        {
            _timer = new System.Windows.Forms.Timer();
            _timer.Tick += new EventHandler(timer_Tick);
            // Tick fires every 80 s, and only while the thread that called StartTimer runs a
            // message loop.
            _timer.Interval = 80 * 1000;//Server disconnects IDLE command after 30 mins. Keep it lower that 30 mins like 80 secs
            _timer.Start();
            Logger.Log(new LogEntry("Notification Timer Started for " + _timer.Interval.ToString()));
        }

        /// <summary>
        /// Stop idle timer
        /// </summary>
        /// <param none="void">NA</param>
        /// <returns>void</returns>
        public void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                // Removing a newly built delegate works because delegate equality compares target
                // and method, so it matches the one added in StartTimer.
                _timer.Tick -= new EventHandler(timer_Tick);
                _timer = null;
            }
        }

        /// <summary>
        /// Fires on idle timer expiry, aborts the XIDLE and renews the sessions
        /// </summary>
        /// <param timer event arguments="e">NA</param>
        /// <returns>void</returns>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {

                // Three independent workers start together with no ordering, so the abort may land
                // before or after the session renewals. Each blocks on its own lock off the UI
                // thread.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(AbortXIdle);
                bw.RunWorkerAsync();
                
                BackgroundWorker bw2 = new BackgroundWorker();
                bw2.DoWork += new DoWorkEventHandler(RenewXUpdateSession);
                bw2.RunWorkerAsync();
                
                BackgroundWorker bw1 = new BackgroundWorker();
                bw1.DoWork += new DoWorkEventHandler(RenewSendSession);
                bw1.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while calling AbortIdle. Exception: " + ex.Message + ex.StackTrace));
            }
        }

        public void ProcessNotification()
        {
        }


        private void AbortIdle(object sender, DoWorkEventArgs e)
        {
        }

        private void AbortIdle_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }


        /// <summary>
        /// Start X IDLE. First selects the Inbox folder and then loop for IDLE
        /// </summary>
        /// <param none="none">NA</param>
        /// <returns>void</returns>
        public void StartXIDLE()
        {
            Logger.Log(new LogEntry("XIDLE started"));

            // val holds the last idle status and starts at -1; the start-failure log below prints
            // it.
            int val = -1;

            // Browse-offline at entry drops the idle manager and returns. Otherwise the loop below
            // never exits, so this method needs a thread of its own.
            if (SharedDataService.IsBrowseOffline == true)
            {
                ReleasXIDLESyncManager();
                return;
            }
            
            // Each pass either starts an idle session or waits on one; exceptions are logged, the
            // manager dropped, and the loop carries on.
            while (true)
            {
                try
                {
                    if (_syncManagerXIDLE == null)
                    {
                        _syncManagerXIDLE = new SyncManager(UserSettings.ServerURL, UserSettings.MDN, UserSettings.LoginToken, Convert.ToInt32(UserSettings.ServerPort), UserSettings.EnableSSL, false);
                        // Only the typing handler is attached; XUPDATE is handled from the status
                        // that WaitForIdleNotification returns.
                        _syncManagerXIDLE.XTypeEvent += new EventHandler<XTypeEventArgs>(_syncManager_XTypeEvent);
                    }


                    if (isInXIdleLoop == false)
                    {
                        try
                        {
                            // Held across BeginXIdle and the 20 s failure pause, so AbortXIdle and
                            // SetXInIDLE wait until the start attempt settles.
                            _AbortXIdleSemaphoreLock.Wait();

                            int retryCount = 0;
                            int ret = 0;
                            retryCount = 3;
                            // Pre-decrement: the test sees 2 and 1, so BeginXIdle is tried at most
                            // twice. Only CONNECTION_ERROR triggers a retry with a rebuilt
                            // manager; any other result ends the attempts.
                            while ((retryCount = retryCount - 1) > 0) 
                            {

                                ret = _syncManagerXIDLE.BeginXIdle();
                                if (ret != CONNECTION_ERROR)
                                    break;

                                ReleasXIDLESyncManager();
                                _syncManagerXIDLE = new SyncManager(UserSettings.ServerURL, UserSettings.MDN, UserSettings.LoginToken, Convert.ToInt32(UserSettings.ServerPort), UserSettings.EnableSSL, false);
                                _syncManagerXIDLE.XTypeEvent += new EventHandler<XTypeEventArgs>(_syncManager_XTypeEvent);
                            }
                            if (ret != CMD_SUCCESS)
                            {
                               // After a failed start the thread pauses 20 s, so a server outage
                               // or a refused login does not make this loop spin.
                               Thread.Sleep(20000);
                            }

                            // Only zero from BeginXIdle marks the idle as running; anything else
                            // leaves the flag false and the finally drops the manager.
                            isInXIdleLoop = (ret==0);
                        }
                        finally
                        {
                            if (isInXIdleLoop == true)
                            {
                                Logger.Log(new LogEntry("XIdle started"));
                            }
                            else
                            {
                                Logger.Log(new LogEntry("Start XIdle failed " + val.ToString()));
                                ReleasXIDLESyncManager();
                            }

                            Logger.Log(new LogEntry("Waiting for notifications on IDLE"));

                            if (_AbortXIdleSemaphoreLock != null)
                                _AbortXIdleSemaphoreLock.Release();
                        }
                    }


                    // Blocks until WaitForIdleNotification returns a status; meanwhile the timer's
                    // AbortXIdle may call AbortIdle on this same manager from another thread.
                    if (isInXIdleLoop == true)
                    {
                        /*Start  loop for Idle*/
                        val = _syncManagerXIDLE.WaitForIdleNotification();
                        /* Waiting for notification. 
                        On receiving any notification it returns. on return notification should be processed*/

                        try
                        {
                            // The flag is cleared under the lock as soon as the wait returns, so a
                            // concurrent AbortXIdle sees the idle as over and skips AbortIdle on
                            // an ended session.
                            _AbortXIdleSemaphoreLock.Wait();
                            isInXIdleLoop = false;
                        }
                        finally
                        {
                            if (_AbortXIdleSemaphoreLock != null)
                                _AbortXIdleSemaphoreLock.Release();
                        }

                        // The status decides the next pass: XTYPE leaves the flag true, so the
                        // next pass skips BeginXIdle and waits again; XUPDATE and ABORT keep the
                        // manager but restart the idle; unknown, exception, login failure and any
                        // other value drop the manager so a new one is built.
                        switch (val)
                        {
                            /* If we have received notification then we stop indle and process the 
                             * notification depending on the type of notifiication UPDATE XTYPE
                             */

                            case IDLE_STATUS_XUPDATE:
                                this.SetXInIDLE(false);
                                Logger.Log(new LogEntry("XUpdate -> Perform Sync"));

                                // Runs the notification sync on this thread; the idle restarts
                                // only after it returns.
                                OnProcessXUPDATE();

                                break;

                            case IDLE_STATUS_XTYPE:
                                this.SetXInIDLE(true);
                                break;

                            case IDLE_STATUS_UNKNOWN:
                                this.SetXInIDLE(false);
                                ReleasXIDLESyncManager();
                                break;

                            case IDLE_STATUS_EXCEPTION:
                                this.SetXInIDLE(false);
                                ReleasXIDLESyncManager();
                                Logger.Log(new LogEntry("XIdle Status Exception"));
                                break;

                            case IDLE_STATUS_LOGIN_FAILED:
                                this.SetXInIDLE(false);
                                ReleasXIDLESyncManager();

                                Logger.Log(new LogEntry("IDLE: Login failed"));

                                break;

                            case IDLE_STATUS_ABORT:
                                this.SetXInIDLE(false);
                                break;

                            default:
                                this.SetXInIDLE(false);
                                ReleasXIDLESyncManager();
                                break;
                        }/*End loop for Idle*/
                    }/*End loop for XIdle*/
                }
                catch (Exception ex)
                {
                    // Dropping the manager after an exception makes the next pass build a new
                    // connection.
                    ReleasXIDLESyncManager();
                   
                    Logger.Log(new LogEntry(ex + "Error during XIDLE" + ex.StackTrace));
                    this.SetXInIDLE(false);
                }
                catch
                {
                ReleasXIDLESyncManager();
                Logger.Log(new LogEntry("XIDLE => Unmanaged exception"));
                }
            }
        }
        private void SetXInIDLE(bool val)
        {
            // Writes the flag under _AbortXIdleSemaphoreLock; since the semaphore is not
            // reentrant, this must not be called while that lock is held.
            try
            {
                _AbortXIdleSemaphoreLock.Wait();
                isInXIdleLoop = val;
            }
            finally
            {
                if (_AbortXIdleSemaphoreLock != null)
                    _AbortXIdleSemaphoreLock.Release();
            }
        }

        private void ReleasXIDLESyncManager()
        {
            // Detaches the typing handler before dropping the reference, so the abandoned manager
            // no longer reaches OnXType; the new delegate matches because the handler is static.
            // This takes no lock.
            if (_syncManagerXIDLE != null)
            {
                _syncManagerXIDLE.XTypeEvent -= new EventHandler<XTypeEventArgs>(_syncManager_XTypeEvent);
                _syncManagerXIDLE = null;
            }
        }
        private void AbortXIdle(object sender, DoWorkEventArgs e)
        {
            int val = 0;
            bool lockHeld = false;
            try
            {
                // At most two passes, because the test sees 2 and 1. A pass that finds an active
                // idle calls AbortIdle and stops while still holding the lock; otherwise it
                // releases the lock, sleeps 3 s and checks again, so a non-idling state costs
                // about 6 s.
                int retryCount = 3;

                while ((retryCount = retryCount - 1) > 0)
                {
                    _AbortXIdleSemaphoreLock.Wait();
                    lockHeld = true;
                    if (isInXIdleLoop == true && _syncManagerXIDLE != null)
                    {
                        // abort the YIDLE
                        val = _syncManagerXIDLE.AbortIdle();
                        if (val == 0)
                        {
                            Logger.Log(new LogEntry("Abort XIdle Succeeded"));
                            break;
                        }
                        else
                        {
                            Logger.Log(new LogEntry("Abort XIdle failed"));
                            break;
                        }
                    }

                    if (_AbortXIdleSemaphoreLock != null)
                        _AbortXIdleSemaphoreLock.Release();
                    // lockHeld tracks ownership so finally releases only when a pass broke out
                    // still holding the semaphore.
                    lockHeld = false;

                    Thread.Sleep(3000);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while calling AbortXIdle. Exception: " + ex.Message + ex.StackTrace));
            }
            catch
            {
                Logger.Log(new LogEntry("AbortXIdle => Unmanaged exception"));
            }
            finally
            {
                if (_AbortXIdleSemaphoreLock != null && lockHeld)
                    _AbortXIdleSemaphoreLock.Release();
            }
        }
        #endregion ########### Idle related #####################################
        #region ######################  Pending operations ########################
        
        public static void ProcessPendingEvents()
        {

            try
            {
                bool retVal = false;
                int retryCount = 3;
                // Up to three passes, each starting with a sleep: 3 s, then 30 s, then 60 s,
                // because the ternary turns 3000 into 30000 and any other value into 60000.
                int timeToSleepId = 3000;
                // Held for the whole run, so overlapping calls queue behind it.
                _EventQueueLock.Wait();
                while (retryCount > 0)
                {
                    retryCount--;

                    Thread.Sleep(timeToSleepId);

                    retVal = CommonUtility.IsConnectedToInternet();
                    if (retVal == true)
                    {

                        // The event list is re-read each pass, so events that earlier workers left
                        // in the database come back; an empty list ends the run early.
                        List<Event> evnts = QueryManager.GetDeleteAndMarkAsReadEvents();

                        if (evnts.Count <= 0)
                            break;

                        foreach (var evnt in evnts)
                        {

                            // Each action gets its own BackgroundWorker with {ConversationId,
                            // MessageId, Id}. _EventQueueThreadsLock is taken here and released in
                            // the worker's finally, so workers run one at a time and this loop
                            // blocks until the previous worker finishes.
                            if (evnt.Action == EventAction.MARK_AS_READ)
                            {
                                BackgroundWorker bw = new BackgroundWorker();
                                bw.DoWork += new DoWorkEventHandler(MarkMessageRead_worker_DoWork);
                                object[] parameters = new object[3] { evnt.ConversationId, evnt.MessageId, evnt.Id };
                                _EventQueueThreadsLock.Wait();
                                bw.RunWorkerAsync(parameters);

                            }
                            else if (evnt.Action == EventAction.DELETE_MESSAGE)
                            {
                                BackgroundWorker bw = new BackgroundWorker();
                                bw.DoWork += new DoWorkEventHandler(DeleteMessage_worker_DoWork);
                                object[] parameters = new object[3] { evnt.ConversationId, evnt.MessageId, evnt.Id };
                                _EventQueueThreadsLock.Wait();
                                bw.RunWorkerAsync(parameters);
                            }
                            else if (evnt.Action == EventAction.DELETE_CONVRSTN)
                            {
                                BackgroundWorker bw = new BackgroundWorker();
                                bw.DoWork += new DoWorkEventHandler(DeleteCon_worker_DoWork);
                                object[] parameters = new object[3] { evnt.ConversationId, evnt.MessageId, evnt.Id };
                                _EventQueueThreadsLock.Wait();
                                bw.RunWorkerAsync(parameters);
                            }
                            else if (evnt.Action == EventAction.SEND_MESSAGE)
                            {
                                BackgroundWorker bw = new BackgroundWorker();
                                bw.DoWork += new DoWorkEventHandler(SendMessage_worker_DoWork);
                                object[] parameters = new object[3] { evnt.ConversationId, evnt.MessageId, evnt.Id };
                                _EventQueueThreadsLock.Wait();
                                bw.RunWorkerAsync(parameters);
                            }
                        }
                    }

                    timeToSleepId = (timeToSleepId == 3000) ? (30000) : (60000);
                }

                //clean up the messages DeletedPending

                DeleteMessagesDeletedFiveDaysbefore();

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            finally
            {
                // Released even when an exception cut the run short; the last worker started may
                // still be running after this returns.
                _EventQueueLock.Release();
            }
        }

        static private void DeleteMessagesDeletedFiveDaysbefore()
        {
           
            try
            {
                // Failures here are logged and swallowed, so the cleanup cannot keep
                // ProcessPendingEvents from releasing its lock.
                CommandManager.DeleteMessagesDeletedFiveDaysbefore();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

         #region  #################### Delivery Status ##################
        public static event EventHandler<WinWELNEFENClient.ViewModels.MessageEventAgrs> MessageStausUpdated;

        /// <summary>
        /// Send the message from the background thread.
        /// </summary>
        /// <param name="sender">worker</param>
        /// <param name="e">background argument</param>
        static private void SendMessage_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Argument layout is {conversationId, messageId, eventId}; this worker ignores the
                // conversation and returns early if either ID is zero, still releasing the worker
                // lock in finally.
                object[] parameters = (object[])e.Argument;
                if (parameters == null)
                    return;
                if (parameters.Count() <= 0)
                    return;
                int msgID = (int)parameters[1];
                if (msgID == 0)
                    return;
                int evntID = (int)parameters[2];
                if (evntID == 0)
                    return;
                // Goes through the public SendMessage, so it shares _sendLock and the persistent
                // send manager with interactive sends.
                int sendMessageStatus = IMAPAdapter.SendMessage(evntID);


                Message mess = QueryManager.GetMessageById(msgID);
                try
                {
                    mess.Reload();
                    // Success moves the message to OUTGOING_WAITING_FOR_RESPONSE and a service
                    // code marks it FAILED; both update delivery rows and remove the event.
                    // Connection, DB and login codes leave event and message as they are, so a
                    // later pass sends again.
                    if (sendMessageStatus == CMD_SUCCESS)
                    {
                        mess.Status = WinWELNEFENDataLibrary.Enums.MessageStatus.OUTGOING_WAITING_FOR_RESPONSE;
                        mess.Update();
                        UpdateDeliveryststus(mess);
                        CommandManager.DeleteEventFromEventId(evntID);
                    }
                    else if (sendMessageStatus >= WELNEFEN_ERR_LOW && sendMessageStatus <= WELNEFEN_ERR_HIGH)
                    {
                        mess.Status = WinWELNEFENDataLibrary.Enums.MessageStatus.FAILED;
                        mess.Update();
                        UpdateDeliveryststus(mess);
                        CommandManager.DeleteEventFromEventId(evntID);
                    }
                    else if (sendMessageStatus == UNKNOWN_ERROR)
                    {
                        Event ev = QueryManager.GetEventById(evntID);
                        if (ev == null)
                            return;
                        // RetryCount 0 or 1 is incremented and saved; at 2 or more the message
                        // fails and the event is removed. An event stored at 0 therefore fails on
                        // its third unknown error.
                        if (ev.RetryCount >= 2)
                        {
                            mess.Status = WinWELNEFENDataLibrary.Enums.MessageStatus.FAILED;
                            mess.Update();
                            UpdateDeliveryststus(mess);
                            CommandManager.DeleteEventFromEventId(evntID);
                        }
                        else
                        {
                            ev.RetryCount += 1;
                            ev.Save();
                        }
                    }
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
            finally
            {
                // Released on every path, including the early returns above, matching the Wait
                // done in ProcessPendingEvents before this worker started.
                _EventQueueThreadsLock.Release();
            }
        }

        static private void UpdateDeliveryststus(Message mess)
        {
            // Delivery rows come from the first lookup that finds any: by WELNEFENMessageId if
            // non-empty, then by Id if non-zero, then by UID if non-zero. E.g. an empty
            // WELNEFENMessageId, Id 0 and UID 7 skip the first two and query by UID 7.
            List<DeliveryStatus> deliveryStatusList = null;
            if (!(String.IsNullOrEmpty(mess.WELNEFENMessageId)))
            {
                deliveryStatusList = QueryManager.GetDeliveryStatusByWELNEFENMessageID(mess.WELNEFENMessageId).ToList();
            }

            if (deliveryStatusList == null)
            {
                if (mess.Id != 0)
                {
                    deliveryStatusList = QueryManager.GetDeliveryStatusByMessageId(mess.Id).ToList();
                }
            }
            else if (deliveryStatusList.Count == 0 && mess.Id != 0)
            {
                deliveryStatusList = QueryManager.GetDeliveryStatusByMessageId(mess.Id).ToList();
            }

            if (deliveryStatusList != null)
            {
                if (deliveryStatusList.Count == 0 && mess.UID != 0)
                {
                    deliveryStatusList = QueryManager.GetDeliveryStatusByMessageUID(mess.UID).ToList();
                }
            }
            else if (mess.UID != 0)
            {
                deliveryStatusList = QueryManager.GetDeliveryStatusByMessageUID(mess.UID).ToList();
            }



            if (deliveryStatusList != null)
            {
                // Each row found takes the message's current status and is saved.
                foreach (DeliveryStatus ds in deliveryStatusList)
                {
                    ds.Status = mess.Status;
                    ds.Update();
                }
            }
            //raise the message status update so the chat screens can refresh

            if (MessageStausUpdated != null)
            {
                // Raised whether or not any delivery rows were found, with null as sender.
                MessageStausUpdated(null, new WinWELNEFENClient.ViewModels.MessageEventAgrs(mess));
            }
        }
        #endregion ################# Delivery Status ############################
        
        static private void MarkMessageRead_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                object[] parameters = (object[])e.Argument;
                if (parameters == null)
                    return;
                if (parameters.Count() <= 0)
                    return;
                // This worker needs a non-empty conversation ID as well as non-zero IDs; MessageId
                // becomes the HighestMessageId of the read mark.
                string conID = (string)parameters[0];
                if (String.IsNullOrEmpty(conID))
                    return;
                int msgID = (int)parameters[1];
                if (msgID == 0)
                    return;
                int evntID = (int)parameters[2];
                if (evntID == 0)
                    return;

                int sendMessageStatus = MarkMessageRead(conID, msgID);
                // Only success deletes the event; UNKNOWN_ERROR counts toward the same two-retry
                // limit, and a service or connection code leaves the event queued for the next
                // pass.
                if (sendMessageStatus == CMD_SUCCESS)
                {
                    CommandManager.DeleteEventFromEventId(evntID);
                }
                else if (sendMessageStatus == UNKNOWN_ERROR)
                {
                    Event ev = QueryManager.GetEventById(evntID);
                    if (ev == null)
                        return;
                    if (ev.RetryCount >= 2)
                    {
                        CommandManager.DeleteEventFromEventId(evntID);
                    }
                    else
                    {
                        ev.RetryCount += 1;
                        ev.Save();
                    }
                }
                
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            finally
            {
                _EventQueueThreadsLock.Release();
            }
        }
        static private void DeleteCon_worker_DoWork(object sender, DoWorkEventArgs e)
        {
         
            try
            {
                object[] parameters = (object[])e.Argument;
                if (parameters == null)
                    return;
                if (parameters.Count() <= 0)
                    return;
                string conID = (string)parameters[0];
                if (String.IsNullOrEmpty(conID))
                    return;
                int msgID = (int)parameters[1];
                if (msgID == 0)
                    return;
                int evntID = (int)parameters[2];
                if (evntID == 0)
                    return;

                // Same event handling as the read worker: success deletes the event, UNKNOWN_ERROR
                // increments or expires RetryCount, and other codes leave it for the next pass.
                int sendMessageStatus = DeleteConversation(conID, msgID);
                if (sendMessageStatus == CMD_SUCCESS)
                {
                    CommandManager.DeleteEventFromEventId(evntID);
                }
                else if (sendMessageStatus == UNKNOWN_ERROR)
                {

                    Event ev = QueryManager.GetEventById(evntID);
                    if (ev == null)
                        return;
                    if (ev.RetryCount >= 2)
                    {
                        CommandManager.DeleteEventFromEventId(evntID);
                    }
                    else
                    {
                        ev.RetryCount += 1;
                        ev.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            finally
            {
                _EventQueueThreadsLock.Release();
            }
        }
        static private void DeleteMessage_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                object[] parameters = (object[])e.Argument;
                if (parameters == null)
                    return;
                if (parameters.Count() <= 0)
                    return;
                // parameters[1] is passed to DeleteMessage as the message UID; the conversation ID
                // is not used by this worker.
                int msgID = (int)parameters[1];
                if (msgID == 0)
                    return;
                int evntID = (int)parameters[2];
                if (evntID == 0)
                    return;
            
                int sendMessageStatus = DeleteMessage(msgID);
                // Success deletes the event, and UNKNOWN_ERROR follows the same two-retry rule as
                // the other workers.
                if (sendMessageStatus == CMD_SUCCESS)
                {
                    CommandManager.DeleteEventFromEventId(evntID);
                }
                else if (sendMessageStatus == UNKNOWN_ERROR)
                {
                    Event ev = QueryManager.GetEventById(evntID);
                    if (ev.RetryCount >= 2)
                    {
                        CommandManager.DeleteEventFromEventId(evntID);
                    }
                    else
                    {
                        ev.RetryCount += 1;
                        ev.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            finally
            {
                _EventQueueThreadsLock.Release();
            }
        }
        #endregion Pending operations

    }
}
