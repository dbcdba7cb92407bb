/*
 * Pages through one conversation's messages by holding the full ordered list of message IDs and
 * querying only a sliding window of them. The constructor starts a background load of the IDs, and
 * until it completes MessageIds is null and every fetch returns an empty list. FetchFirstPage,
 * FetchLastPage and both FetchPage overloads place a window of PageSize IDs and query those
 * messages, while FetchNextChunk and FetchPrevChunk slide the window by up to ChunkSize.
 * BeginPageIndex is the shared cursor they all read and move, and Status, with a change
 * notification each time it is set, reports every load and fetch stage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.ViewModels
{
    public class MessageViewModelPager : BaseViewModel
    {
        // Variables
        #region Variables
        int _conversationId = 0;

        /// <summary>
        /// Window length in IDs, used by EndPageIndex and by every whole-window fetch.
        /// </summary>
        int _pageSize = 60;
        /// <summary>
        /// Number of IDs that FetchNextChunk and FetchPrevChunk add and move the window by.
        /// </summary>
        int _chunkSize = 30;

        /// <summary>
        /// Start of the window within MessageIds, written through the BeginPageIndex setter so it
        /// stays clamped.
        /// </summary>
        protected int _beginPageIndex = 0;
        protected int _endPageIndex = 0;

        /// <summary>
        /// All message IDs of the conversation in the order the query returned them; null until the
        /// first background load finishes.
        /// </summary>
        List<int> _messageIds;

        private MessageViewModelPagerStatus _status;

        #endregion

        // Ctors
        #region Ctor
        public MessageViewModelPager(int conversationId)
        {
            _conversationId = conversationId;
            // The load is asynchronous, so a new pager cannot page yet; callers wait for Status to
            // become Initialized.
            LoadAllMessageIds();
        }
        #endregion

        // Public properties
        #region Properties
        public int ChunkSize
        {
            get { return _chunkSize; }
        }

        public int PageSize
        {
            get { return _pageSize; }
        }

        public int BeginPageIndex
        {
            get { return _beginPageIndex; }
            set 
            {
                // Clamping lets callers pass computed starts that go negative: 45 IDs in
                // FetchLastPage give 45 - 60 = -15, which is stored as 0.
                if (value < 0)
                {
                    _beginPageIndex = 0;
                    return;
                }

                if (value > this.Count - 1)
                {
                    _beginPageIndex = this.Count - 1;
                    return;
                }

                _beginPageIndex = value;
            }
        }

        public int EndPageIndex
        {
            get 
            {
                // This is one past the last window index, and it can exceed Count near the end;
                // IsLastPage and FetchNextChunk test for that.
                return this.BeginPageIndex + _pageSize; 
            }
        }

        public List<int> MessageIds
        {
            get { return _messageIds; }
            set { _messageIds = value; }
        }

        public bool IsLastPage
        {
            get
            {
                // With 100 IDs and Begin 40, End is 100, so this is the last page; a list of
                // PageSize or fewer IDs is always a single last page.
                if (this.EndPageIndex >= this.Count)
                {
                    return true;
                }
                else if (this.Count <= this.PageSize)
                {
                    return true;
                }

                return false;
            }
        }

        public int Count
        {
            get
            {
                // Reports 0 before the first load completes.
                if (MessageIds == null)
                {
                    return 0;
                }

                return MessageIds.Count;
            }
        }

        public MessageViewModelPagerStatus Status
        {
            get
            {
                return _status;
            }
        }
        #endregion

        // Private methods
        #region Private methods
        private void LoadAllMessageIds()
        {
            try
            {
                _status = MessageViewModelPagerStatus.Initializing;
                // The status is raised before the worker starts, so bindings show the loading
                // state while the query runs.
                RaisePropertyChanged("Status");

                BackgroundWorker bgWorker = new BackgroundWorker();
                bgWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                // The conversation ID travels as the worker argument and reaches worker_DoWork as
                // e.Argument.
                bgWorker.RunWorkerAsync(_conversationId);
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message+"Stacktrace: "+ e.StackTrace));
                _status = MessageViewModelPagerStatus.InitializingError;
                RaisePropertyChanged("Status");
            }
        }
            
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // This runs on the worker thread, and the ID list becomes e.Result for
                // worker_RunWorkerCompleted.
                e.Result = QueryManager.GetMessageIdsByconversationId((int)e.Argument);
            }
            catch(Exception ex)
            {
                // A null result makes the completion handler skip its update, so the error status
                // set here stays and any previously loaded IDs are kept.
                e.Result = null;
                Logger.Log(new LogEntry(ex.Message+"Stacktrace: " +ex.StackTrace));
                _status = MessageViewModelPagerStatus.InitializingError;
                RaisePropertyChanged("Status");
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    //Loading complete
                    if (this.MessageIds != null)
                    {
                        // The old list object is emptied before it is replaced, so a caller still
                        // holding it through MessageIds sees it empty.
                        this.MessageIds.Clear();
                    }

                    this.MessageIds = (List<int>)e.Result;
                    // Initialized is set only when a result arrives.
                    _status = MessageViewModelPagerStatus.Initialized;
                    RaisePropertyChanged("Status");                    
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                _status = MessageViewModelPagerStatus.InitializingError;
                RaisePropertyChanged("Status");                
            }
        }
        #endregion

        // Public methods
        #region Public methods

        public void ResetPagingInfo()
        {
            // Reloads the IDs in the background; the previous list and BeginPageIndex stay in use
            // until the new result arrives.
            LoadAllMessageIds();
        }

        public List<Message> FetchFirstPage()
        {
            List<Message> _messages = new List<Message>();

            try
            {
                // Before a load, or after a failed one, this returns an empty list instead of
                // throwing.
                if (this.MessageIds == null)
                    return _messages;

                if (this.MessageIds.Count == 0)
                    return _messages;

                _status = MessageViewModelPagerStatus.PageFetching;
                RaisePropertyChanged("Status");

                // Always starts the window at the first ID.
                this.BeginPageIndex = 0;

                int count = _pageSize;
                // Shortens a window that would pass the end: 45 IDs give count 45 - 0 = 45, so
                // GetRange reads IDs 0..44.
                if (this.BeginPageIndex + _pageSize > this.MessageIds.Count)
                {
                    count = this.MessageIds.Count - this.BeginPageIndex;
                }

                if (count > 0)
                {
                    var param = this.MessageIds.GetRange(this.BeginPageIndex, count);

                    _messages = QueryManager.GetMassageByIds(param);
                }

                _status = MessageViewModelPagerStatus.PageFetchComplete;
                RaisePropertyChanged("Status");

                return _messages;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported through Status, and the caller gets an empty list
                // rather than an exception.
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                _status = MessageViewModelPagerStatus.PageFetchingError;
                RaisePropertyChanged("Status");
            }

            return _messages;
        }

        /// <summary>
        /// Reloads the window at the current BeginPageIndex without moving it, for example after
        /// chunk fetches have shifted it.
        /// </summary>
        public List<Message> FetchPage()
        {
            List<Message> _messages = new List<Message>();

            try
            {
                if (this.MessageIds == null)
                    return _messages;

                if (this.MessageIds.Count == 0)
                    return _messages;

                _status = MessageViewModelPagerStatus.PageFetching;
                RaisePropertyChanged("Status");


                int count = _pageSize;
                // With 100 IDs and Begin 70, 70 + 60 passes the end, so count is 30 and IDs 70..99
                // are read.
                if (this.BeginPageIndex + _pageSize > this.MessageIds.Count)
                {
                    count = this.MessageIds.Count - this.BeginPageIndex;
                }

                if (count > 0)
                {
                    var param = this.MessageIds.GetRange(this.BeginPageIndex, count);

                    _messages = QueryManager.GetMassageByIds(param);
                }

                _status = MessageViewModelPagerStatus.PageFetchComplete;
                RaisePropertyChanged("Status");

                return _messages;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                _status = MessageViewModelPagerStatus.PageFetchingError;
                RaisePropertyChanged("Status");
            }

            return _messages;
        }

        /// <summary>
        ///fetch the page based on the message id
        /// </summary>
        /// <param name="MessageId"></param>
        /// <returns></returns>
        public List<Message> FetchPage(int MessageId)
        {
            List<Message> _messages = new List<Message>();
            // An ID that is not in the list leaves the window unchanged and returns an empty list.
            if (this.MessageIds == null || !this.MessageIds.Contains(MessageId))
                return _messages;

            try
            {
                if (this.MessageIds == null)
                    return _messages;

                if (this.MessageIds.Count == 0)
                    return _messages;

                // IndexOf returns the first occurrence if an ID appears twice.
                var index = this.MessageIds.IndexOf(MessageId);

                // Places the target 30 positions into the window when there is room: index 100
                // gives Begin 70 and IDs 70..129, while index 10 gives -20, clamped to 0.
                this.BeginPageIndex = index-30;

                _status = MessageViewModelPagerStatus.PageFetching;
                RaisePropertyChanged("Status");


                int count = _pageSize;
                if (this.BeginPageIndex + _pageSize > this.MessageIds.Count)
                {
                    count = this.MessageIds.Count - this.BeginPageIndex;
                }

                if (count > 0)
                {
                    var param = this.MessageIds.GetRange(this.BeginPageIndex, count);

                    _messages = QueryManager.GetMassageByIds(param);
                }

                _status = MessageViewModelPagerStatus.PageFetchComplete;
                RaisePropertyChanged("Status");

                return _messages;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                _status = MessageViewModelPagerStatus.PageFetchingError;
                RaisePropertyChanged("Status");
            }

            return _messages;
        }

        /// <summary>
        /// Places the window over the last PageSize IDs.
        /// </summary>
        public List<Message> FetchLastPage()
        {
            List<Message> _messages = new List<Message>();

            try
            {
                if (this.MessageIds == null)
                    return _messages;

                if (this.MessageIds.Count == 0)
                    return _messages;

                _status = MessageViewModelPagerStatus.PageFetching;
                RaisePropertyChanged("Status");

                // With 100 IDs this gives Begin 40 and IDs 40..99; with fewer than 60 IDs the
                // result is negative and clamps to 0, so the whole list is read.
                this.BeginPageIndex = this.MessageIds.Count - _pageSize;

                int count = _pageSize;
                if (this.BeginPageIndex + _pageSize > this.MessageIds.Count)
                {
                    count = this.MessageIds.Count - this.BeginPageIndex;
                }

                if (count > 0)
                {
                    var param = this.MessageIds.GetRange(this.BeginPageIndex, count);

                    _messages = QueryManager.GetMassageByIds(param);
                }

                _status = MessageViewModelPagerStatus.PageFetchComplete;
                RaisePropertyChanged("Status");

                return _messages;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                _status = MessageViewModelPagerStatus.PageFetchingError;
                RaisePropertyChanged("Status");
            }

            return _messages;
        }

        /// <summary>
        /// Reads up to ChunkSize IDs just after the window, then moves the window forward by the
        /// same count so it keeps its length; the caller receives only the newly read messages.
        /// </summary>
        public List<Message> FetchNextChunk()
        {
            List<Message> _messages = new List<Message>();

            try
            {
                if (this.MessageIds == null)
                    return _messages;

                if (this.MessageIds.Count == 0)
                    return _messages;

                // Returns empty when nothing lies past the window.
                if (this.EndPageIndex >= this.MessageIds.Count)
                    return _messages;
                
                _status = MessageViewModelPagerStatus.PageFetching;
                RaisePropertyChanged("Status");

                int count = _chunkSize;

                // With 100 IDs and Begin 30, End is 90 and 90 + 30 > 100, so count is 10, IDs
                // 90..99 are read, and Begin becomes 40.
                if (this.EndPageIndex + _chunkSize > this.MessageIds.Count)
                {
                    count = this.MessageIds.Count - this.EndPageIndex;

                    if (count < 0)
                        count = 0;
                }

                if (count > 0)
                {
                    var param = this.MessageIds.GetRange(this.EndPageIndex, count);

                    _messages = QueryManager.GetMassageByIds(param);

                    // Moving Begin also moves EndPageIndex, so the next call starts after these
                    // IDs.
                    this.BeginPageIndex += count;
                }

                _status = MessageViewModelPagerStatus.PageFetchComplete;
                RaisePropertyChanged("Status");

                return _messages;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                _status = MessageViewModelPagerStatus.PageFetchingError;
                RaisePropertyChanged("Status");
            }

            return _messages;
        }

        /// <summary>
        /// Reads up to ChunkSize IDs just before the window and moves the window back; at the start
        /// it returns an empty list.
        /// </summary>
        public List<Message> FetchPrevChunk()
        {
            List<Message> _messages = new List<Message>();

            try
            {
                if (this.MessageIds == null)
                    return _messages;

                if (this.MessageIds.Count == 0)
                    return _messages;

                if (this.BeginPageIndex == 0)
                    return _messages;

                _status = MessageViewModelPagerStatus.PageFetching;
                RaisePropertyChanged("Status");

                int count = _chunkSize;

                // Near the start only Begin IDs remain before the window: Begin 10 gives count 10.
                if (this.BeginPageIndex - _chunkSize < 0)
                {
                    count = this.BeginPageIndex;

                    if (count < 0)
                        count = 0;
                }

                // The full chunk is subtracted even when count is smaller, and the setter clamps
                // the result: Begin 10 becomes -20, then 0, so GetRange(0, 10) reads the remaining
                // IDs.
                this.BeginPageIndex -= this._chunkSize;

                if (count > 0)
                {
                    // With Begin 40, the window moves to 10 and IDs 10..39 are read.
                    var param = this.MessageIds.GetRange(this.BeginPageIndex, count);

                    _messages = QueryManager.GetMassageByIds(param);
                }
                _status = MessageViewModelPagerStatus.PageFetchComplete;
                RaisePropertyChanged("Status");

                return _messages;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
                _status = MessageViewModelPagerStatus.PageFetchingError;
                RaisePropertyChanged("Status");
            }

            return _messages;
        }
        #endregion

    }
}
