/*
 * Holds the state for one messaging sync session: connection settings, sync counters, static stop
 * and worker flags guarded by a shared lock, the numeric result code tables, and events that pass
 * fetched conversations, messages, update, type and auto-reply notifications on to subscribers.
 * The stop and worker flags are static, so every SyncManager instance reads and writes the same
 * values, and the helpers here take the static lockObject around each access. ProcessXUPDATE
 * checks the connection, then runs a partial sync and turns failures into numeric codes rather
 * than exceptions. The static constructor assigns the result codes and query limits and creates
 * the three lock objects before any instance exists. Dispose or the finalizer logs out of the
 * native store and deletes it.
 */
namespace VzMessagingClientLib
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using WinWELNEFENCommon;
    using WinWELNEFENCommon.Utilities;

    /// <summary>
    /// Main class to hold SyncManager C operations and c# callbacks
    /// </summary>
    public partial class SyncManager : IDisposable
    {
        /// <summary>
        /// Common interface variables
        /// </summary>
        protected WELNEFENStore m_pWELNEFEN;
        /// <summary>
        /// Connection settings for this session; each instance keeps its own server, mdn, password,
        /// port and SSL choice.
        /// </summary>
        protected string m_server;
        protected string m_mdn;
        protected string m_pwd;
        protected Int32 m_port;
        protected bool m_bSSLEnabled;
        /// <summary>
        /// Sync progress values are instance fields, so each SyncManager tracks its own full-sync
        /// state and modification sequence numbers.
        /// </summary>
        protected bool m_bFullSyncDone;
        protected Int32 m_highestModSeq;
        protected Int32 m_highestSecondaryModSeq;

        /// <summary>
        /// An instance field, yet IsFetchUIDsInProgress and SetFetchUIDsInProgress guard it with
        /// the static lockObject, so its accesses serialize with those of all other instances.
        /// </summary>
        protected bool m_bFetchUIDsInProgress;
        protected Int32 m_nTotalNumberOfUIDs;
        /// <summary>
        /// Per-session tallies of fetch failures, delete flags, ignored self messages, saved
        /// messages and database save failures.
        /// </summary>
        protected Int32 m_numberFetchFailure;
        protected Int32 m_numberDeleteFlag;
        protected Int32 m_numberSelfMessageIgnore;
        protected Int32 m_numberSavedMessages;
        protected Int32 m_numberFailedToSaveInDB;
        protected bool m_bSEND_ONLY_LOGIN;
        protected int nSyncRet;

        //last message sent time in seconds
        protected double m_lastMessageSentTime;
        /// <summary>
        /// Static, so one value is shared by all instances; it starts as false in the static
        /// constructor and is read and set under lockObject by IsMessageWorkerRunning and
        /// SetIsMessageWorkerRunning.
        /// </summary>
        protected static bool m_bIsMessageWorkerRunning;
        protected AutoResetEvent resetEvent; // Semaphore for banwidth control
        protected static Int32 MAX_CONV_PER_QUERY;
        protected static Int32 MAX_MSGS_PER_QUERY; //// CODE based on test as query scan time is avg 2 seconds for 15 msgs
        /// <summary>
        /// Static stop request: calling StopSync on any instance changes what IsStopSync returns on
        /// every instance.
        /// </summary>
        protected static bool m_bStopSync;
        /// <summary>
        /// All three lock objects are static and created in the static constructor, so they exist
        /// before any instance method can lock on them.
        /// </summary>
        static protected Object lockObject;
        static protected Object partialSyncLockObject;
        static protected Object sendLockObject;
        protected SyncManager sendSyncManager;

        //Source Database: Result codes
        public static int CMD_SUCCESS, CONNECTION_ERROR, LOGIN_FAILED, DB_ERROR, UNKNOWN_ERROR, ERR_SUB_NOT_FOUND, ERR_SMS_BLOCKING,
            ERR_SUB_SUSPENDED, ERR_MMS_BLOCKING, ERR_FAILED_ANTISPAM_CHECK, ERR_SELECT_USAGE_CONTROL_BLOCKS, ERR_USAGE_CONTROL_BLOCKS,
            ERR_USAGE_CONTROL_LIMIT_REACHED, ERR_USAGE_CONTROL_SYSTEM_ERROR, ERR_INSUFFICIENT_FUNDS, ERR_NOLONGER_A_WELNEFEN_USER,
            ERR_SOME_INTL_NUM_NOT_SUPPORTED, ERR_ALL_INTL_NUM_NOT_SUPPORTED;

        /// <summary>
        /// Status codes assigned in the static constructor: 200 and 204, 400 to 416 plus 499, and
        /// 500 to 503 plus 599.
        /// </summary>
        protected static int MsaSuccess;
        protected static int MsaNoContent;
        protected static int MsaNotUnderstood;
        protected static int MsaNotSupported;
        protected static int MsaWrongState;
        protected static int MsaServerBusy;
        protected static int MsaAuthFail;
        protected static int MsaCmdTooBig;
        protected static int MsaMsgTooBig;
        protected static int MsaInvArgument;
        protected static int MsaMboxNotExist;
        protected static int MsaXMsgIdNotExist;
        protected static int MsaRecipNotExist;
        protected static int MsaRecipTooBig;
        protected static int MsaMsgHdrBad;
        protected static int MsaMsgBodyBad;
        protected static int MsaMboxAlrExist;
        protected static int MsaMsgDeleted;
        protected static int MsaDuplicateMsg;
        protected static int MsaOtherPermFail;
        protected static int MsaIntTimeout;
        protected static int MsaMboxCreateFail;
        protected static int MsaRsrcShortage;
        protected static int MsaOtherTempFail;

        /// <summary>
        /// Writes the shared static stop flag, so the request reaches every SyncManager instance;
        /// passing false clears it again.
        /// </summary>
        public void StopSync(bool bStopSync)
        {
            try
            {
                // The Exit in finally releases the lock even when the assignment or the logging
                // throws.
                System.Threading.Monitor.Enter(lockObject);
                SyncManager.m_bStopSync = bStopSync;
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
        }

        //first step in handling push request
        // Read xupadte logs & perform psuedo Incremental sync
        // return if successful
        //         non operational error code
        //         0 for successful
        // 	 	  -1 for debug msg
        public unsafe Int32 ProcessXUPDATE()
        {
            // Starts at 0, the value of CMD_SUCCESS, and is replaced by the partial sync result or
            // by UNKNOWN_ERROR.
            Int32 result = 0;
            try
            {
                Logger.Log(new LogEntry("Begin: Process XUPDATE"));
                //Check if we are connected and logged in if not then connect first
                bool connected = this.IsConnected();
                if (!connected)
                {
                    Int32 lngResult = m_pWELNEFEN.m_lngResult;
                    // When not connected, the store's last result is returned as is, and a zero
                    // result becomes -1, the value of CONNECTION_ERROR; for example m_lngResult
                    // 404 returns 404, while m_lngResult 0 returns -1.
                    Int32 errorCode = (lngResult != 0) ? lngResult : -1;
                    return errorCode; // need to send appropriate non operational error code
                }
                // The partial sync runs only after the connection check passes, and its return
                // value becomes this method's result unchanged.
                result = PerformPartialSync(true);
                Logger.Log(new LogEntry("Begin: End XUPDATE"));
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so callers only ever see the returned
                // code, UNKNOWN_ERROR.
                result = UNKNOWN_ERROR;
                string msg = e.Message;
                System.Diagnostics.Debug.WriteLine(msg);
                Logger.Log(new LogEntry(msg));
            }
            return result;
        }

        //Get value for bFetchUIDsInProgress thread safely
        protected bool IsFetchUIDsInProgress()
        {
            // Stays false if reading the flag throws, so a failed read reports that no UID fetch
            // is in progress.
            bool bFetchUIDsInProgress = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject);
                bFetchUIDsInProgress = m_bFetchUIDsInProgress;
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
            return bFetchUIDsInProgress;
        }

        //Set value for bFetchUIDsInProgress thread safely
        protected void SetFetchUIDsInProgress(bool bFetchUIDsInProgress)
        {
            try
            {
                System.Threading.Monitor.Enter(lockObject);
                this.m_bFetchUIDsInProgress = bFetchUIDsInProgress;
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
        }

        //Launch separate thread for message fetch handling
        protected void LaunchMessageFetchThread()
        {
            try
            {
                // The BackgroundWorker runs Bgw_DoWork on a thread-pool thread; the worker is held
                // only in this local variable.
                BackgroundWorker backgroundWorker1 = new BackgroundWorker();
                backgroundWorker1.WorkerSupportsCancellation = true;
                backgroundWorker1.DoWork += new DoWorkEventHandler(Bgw_DoWork);
                backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bgw_RunWorkerCompleted);
                // Returns at once without waiting for the work, so the caller continues while the
                // fetch runs.
                backgroundWorker1.RunWorkerAsync();
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
        }

        /// <summary>
        /// Called when the worker finishes; it does nothing with the result or error carried in e.
        /// </summary>
        protected void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Re-raises the worker's event with this SyncManager as sender in place of the worker's
        /// own sender.
        /// </summary>
        protected void Worker_FetchMessageEvent(object sender, FetchMessageEventArgs e)
        {
            // Copying the delegate to a local before the null check means an unsubscribe on
            // another thread between the check and the call cannot leave a null to invoke.
            EventHandler<WinWELNEFENCommon.FetchMessageEventArgs> handler = FetchMessageEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Same re-raise as above for conversation fetches, again with this SyncManager as sender.
        /// </summary>
        protected void Worker_ConversationMessageEvent(object sender, FetchConversationEventArgs e)
        {
            EventHandler<WinWELNEFENCommon.FetchConversationEventArgs> handler = FetchConversationEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        //Get value for m_bIsMessageWorkerRunning thread safely
        protected bool IsMessageWorkerRunning()
        {
            // Stays false if reading the flag throws.
            bool bIsMessageWorkerRunning = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject);
                bIsMessageWorkerRunning = SyncManager.m_bIsMessageWorkerRunning;
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
            return bIsMessageWorkerRunning;
        }

        //Set value for m_bIsMessageWorkerRunning thread safely
        protected void SetIsMessageWorkerRunning(bool bIsMessageWorkerRunning)
        {
            try
            {
                System.Threading.Monitor.Enter(lockObject);
                SyncManager.m_bIsMessageWorkerRunning = bIsMessageWorkerRunning;
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
        }

        //Get value for m_bStopSync thread safely
        protected bool IsStopSync()
        {
            // Stays false if reading the flag throws, so a failed read lets sync continue.
            bool bIsStopSync = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject);
                bIsStopSync = SyncManager.m_bStopSync;
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
            return bIsStopSync;
        }

        public event EventHandler<FetchConversationEventArgs> FetchConversationEvent;

        /// <summary>
        /// The raise_ methods forward the caller's sender, while the On methods below always pass
        /// this as sender.
        /// </summary>
        protected void raise_FetchConversationEvent(object sender, FetchConversationEventArgs e) { EventHandler<WinWELNEFENCommon.FetchConversationEventArgs> handler; handler = FetchConversationEvent; if (handler != null) { handler(sender, e); } }

        public event EventHandler<FetchMessageEventArgs> FetchMessageEvent;

        protected void raise_FetchMessageEvent(object sender, FetchMessageEventArgs e) { EventHandler<WinWELNEFENCommon.FetchMessageEventArgs> handler; handler = FetchMessageEvent; if (handler != null) { handler(sender, e); } }

        public event EventHandler<WinWELNEFENCommon.XUpdateEventArgs> XUpdateEvent;

        protected void raise_XUpdateEvent(object sender, XUpdateEventArgs e) { EventHandler<WinWELNEFENCommon.XUpdateEventArgs> handler; handler = XUpdateEvent; if (handler != null) { handler(sender, e); } }

        public event EventHandler<WinWELNEFENCommon.XTypeEventArgs> XTypeEvent;

        protected void raise_XTypeEvent(object sender, XTypeEventArgs e) { EventHandler<WinWELNEFENCommon.XTypeEventArgs> handler; handler = XTypeEvent; if (handler != null) { handler(sender, e); } }

        public event EventHandler<WinWELNEFENCommon.AutoReplyChangedEventArgs> AutoReplyChangedEvent;

        protected void raise_AutoReplyChangedEvent(object sender, AutoReplyChangedEventArgs e) { EventHandler<WinWELNEFENCommon.AutoReplyChangedEventArgs> handler; handler = AutoReplyChangedEvent; if (handler != null) { handler(sender, e); } }

        /// <summary>
        /// Public so code outside the class can raise the event; the handler list is copied first
        /// for the same reason as in the worker handlers.
        /// </summary>
        public void OnFetchConversationEvent(FetchConversationEventArgs e)
        {
            EventHandler<WinWELNEFENCommon.FetchConversationEventArgs> handler = this.FetchConversationEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void OnFetchMessageEvent(FetchMessageEventArgs e)
        {
            EventHandler<WinWELNEFENCommon.FetchMessageEventArgs> handler = FetchMessageEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void OnXUpdateEvent(XUpdateEventArgs e)
        {
            EventHandler<WinWELNEFENCommon.XUpdateEventArgs> handler = XUpdateEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void OnXTypeEvent(XTypeEventArgs e)
        {
            EventHandler<WinWELNEFENCommon.XTypeEventArgs> handler = XTypeEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void OnAutoReplyChangedEvent(AutoReplyChangedEventArgs e)
        {
            EventHandler<WinWELNEFENCommon.AutoReplyChangedEventArgs> handler = AutoReplyChangedEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region Public Methods
        #region IDisposable Members
        /// <summary>
        /// Dispose of any unmanaged resources, i.e. log out of the native WELNEFEN store and delete it
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([In][MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // disposing is true when called from Dispose() and false from the finalizer; both
            // branches run the same steps and differ only in the labels they log.
            if (disposing)
            {
                // get rid of managed resources
                WELNEFENStore pTempWELNEFEN = m_pWELNEFEN;
                if (pTempWELNEFEN != null)
                {
                    // Logout runs before the store is deleted, and the start and end log calls
                    // bracket the logout only.
                    WELNEFENStore pWELNEFEN = pTempWELNEFEN; LogWELNEFENCallStart("ManagedWELNEFENStore.Dispose");  pWELNEFEN.Logout(); LogWELNEFENCallEnd("ManagedWELNEFENStore.Dispose");  delete(pWELNEFEN);
                }
            }
            else
            {
                // get rid of unmanaged resources
                WELNEFENStore pTempWELNEFEN = m_pWELNEFEN;
                if (pTempWELNEFEN != null)
                {
                    WELNEFENStore pWELNEFEN = pTempWELNEFEN; LogWELNEFENCallStart("ManagedWELNEFENStore.~ManagedWELNEFENStore");  pWELNEFEN.Logout(); LogWELNEFENCallEnd("ManagedWELNEFENStore.~ManagedWELNEFENStore");  delete(pWELNEFEN);
                }
            }
        }

        public void Dispose()
        {
            // Dispose(true) logs out and deletes the native store before finalization is
            // suppressed.
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose(false) a second
            // time on a store that has already been deleted.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread, and only when Dispose() was not called
        /// first.
        /// </summary>
        ~SyncManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so the
        /// codes, limits, flags and locks are set before any instance method runs.
        /// </summary>
        static SyncManager()
        {
            MsaOtherTempFail = 599;
            MsaRsrcShortage = 503;
            MsaMboxCreateFail = 502;
            MsaIntTimeout = 500;
            MsaOtherPermFail = 499;
            MsaDuplicateMsg = 416;
            MsaMsgDeleted = 415;
            MsaMboxAlrExist = 414;
            MsaMsgBodyBad = 413;
            MsaMsgHdrBad = 412;
            MsaRecipTooBig = 411;
            MsaRecipNotExist = 410;
            MsaXMsgIdNotExist = 409;
            MsaMboxNotExist = 408;
            MsaInvArgument = 407;
            MsaMsgTooBig = 406;
            MsaCmdTooBig = 405;
            MsaAuthFail = 404;
            MsaServerBusy = 403;
            MsaWrongState = 402;
            MsaNotSupported = 401;
            MsaNotUnderstood = 400;
            MsaNoContent = 204;
            MsaSuccess = 200;
            // Unlike the other service codes in 450 to 460, ERR_SOME_INTL_NUM_NOT_SUPPORTED is 202
            // and ERR_SELECT_USAGE_CONTROL_BLOCKS is 201, both in the 2xx range beside MsaSuccess
            // 200.
            ERR_ALL_INTL_NUM_NOT_SUPPORTED = 460;
            ERR_SOME_INTL_NUM_NOT_SUPPORTED = 202;
            ERR_NOLONGER_A_WELNEFEN_USER = 459;
            ERR_INSUFFICIENT_FUNDS = 458;
            ERR_USAGE_CONTROL_SYSTEM_ERROR = 457;
            ERR_USAGE_CONTROL_LIMIT_REACHED = 456;
            ERR_USAGE_CONTROL_BLOCKS = 455;
            ERR_SELECT_USAGE_CONTROL_BLOCKS = 201;
            ERR_FAILED_ANTISPAM_CHECK = 454;
            ERR_MMS_BLOCKING = 453;
            ERR_SUB_SUSPENDED = 452;
            ERR_SMS_BLOCKING = 451;
            ERR_SUB_NOT_FOUND = 450;
            // UNKNOWN_ERROR 3 is what ProcessXUPDATE returns after an exception, and
            // CONNECTION_ERROR -1 matches its fallback when it is not connected and the store
            // result is zero.
            UNKNOWN_ERROR = 3;
            DB_ERROR = 2;
            LOGIN_FAILED = -2;
            CONNECTION_ERROR = -1;
            CMD_SUCCESS = 0;
            // Query batch limits: at most 15 messages and 25 conversations per query.
            MAX_MSGS_PER_QUERY = 15;
            MAX_CONV_PER_QUERY = 25;
            // Both static flags start false, so sync is not stopped and no message worker is
            // marked as running.
            m_bIsMessageWorkerRunning = false;
            m_bStopSync = false;
            lockObject = new object();
            partialSyncLockObject = new object();
            sendLockObject = new object();
        }
        #endregion
        #endregion

    }//SyncManager
}//VzMessagingClientLib
