using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using WinWELNEFENCommon.Enums;

namespace WinWELNEFENCommon.Utilities
{
    public static class Logger
    {
        #region "Variable Declaration/Definition"
        //Is Production server or PreProduction(Test server)
        public static bool IsProduction = false;

        //Dispatch Timer to fire an event after every set interval for logging information
        private static DispatcherTimer dispatcherTimer = null;
       
        //Set while a background flush is running
        private static bool islocked = false;
        //Log is called from any thread and the flush runs on a background worker, so the queue is used under this lock
        private static readonly object queueLock = new object();
        private  static Queue<LogEntry> logQueue = null;
        private static Queue<LogEntry> LogQueue
        {
            get
            {
                if (logQueue == null)
                {
                    logQueue = new Queue<LogEntry>();
                }
                return logQueue;
            }
            set
            {
                logQueue = value;
            }
        }
        #endregion

        #region "Log Adding Methods"


        /// <summary>
        /// This method is used to call the logger to write information to the log.  
        /// Information is stored in a queue
        /// </summary>
        /// <param name="logEntry"></param>
        public static void Log(LogEntry logEntry)
        {

            // In production nothing is queued and the timer is never created, so ClearLogQueue has
            // nothing to write.
            if (IsProduction == false)
            {
                if (logEntry != null)
                {
                    lock (queueLock)
                    {
                        LogQueue.Enqueue(logEntry);
                    }

                    //If the dispatch timer is null, it is created and started to flush the LOG Queue periodically
                    if (dispatcherTimer == null)
                    {
                        // The timer is created only once, on the first logged entry; later calls
                        // only enqueue.
                        dispatcherTimer = new DispatcherTimer();
                        dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                        // Ten seconds between flushes, matching the interval the queue can lag
                        // behind the file.
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
                        dispatcherTimer.Start();
                    }

                }
            }
        }

        //Timer event
        private static void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // This flag keeps at most one background flush running; it is cleared in
            // bw_RunWorkerCompleted, so a tick that fires during a slow write is skipped, not
            // queued.
            if (!islocked)
            {
                islocked = true;
                BackgroundWorker bwLogger = new BackgroundWorker();
                bwLogger.DoWork += new DoWorkEventHandler(FlushLog);
                bwLogger.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                bwLogger.RunWorkerAsync();
            }

            

        }


        //Callback after a working thread is completed
        private static void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The flag is cleared before any error box, so the next tick can start a new flush
            // while the message box is still open.
            islocked = false;
            // LogInfo swallows write errors, so this only reports exceptions thrown by the dequeue
            // loop in FlushLog.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message + "\r\n" + e.Error.StackTrace, "Message+");
            }
        }


        private static void  Info(List<LogEntry> info)
        {
            string LogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + @"\Dalradex\WinWELNEFENClient\Log\";
            // The file name comes from the date when the flush runs, not from each entry's
            // LogDate, so entries queued just before midnight can land in the next day's file.
            string LogFile = LogPath + DateTime.Today.ToString("dd-MMM-yyyy") + ".log";
            
               FileInfo fi = new FileInfo(LogFile);
               string archiveFileName = string.Empty;

               //check if file size is greater thatn 10 Mb
               if (fi.Exists)
               {

                   // Integer division truncates, so archiving starts at 10 * 1024 * 1024 =
                   // 10485760 bytes; a file of 10485759 bytes gives 9 and keeps growing.
                   if (((fi.Length / 1024) / 1024) >= 10)
                   {
                       //rename the file and store it as archive  -Today's Date and Time
                       archiveFileName = LogPath + DateTime.Today.ToString("dd-MMM-yyyy") + "_" +
                           DateTime.Now.TimeOfDay.ToString("hhmm") + ".log";
                       
                       //copy the contents to the archive file
                         File.Copy(LogFile, archiveFileName);
                         //dump the old file and create new file
                         File.Delete(LogFile);
                       
                   }
               }
                
          


            DirectoryInfo logDirectory = new DirectoryInfo(LogPath);
            
            // An existing file is opened in append mode, so earlier entries of the day are kept.
            if (File.Exists(LogFile))
            {
                 //open log file and  write the log info incrementally
                try{
                FileStream fs = new FileStream(LogFile, FileMode.Append, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                foreach (LogEntry message in info)
                {
                    // Each line reads like "2024-01-05 | 03:04:05.123 PM | Message |text"; date
                    // and time are those captured when the entry was built.
                    sw.WriteLine(message.LogDate + " | " + message.LogTime + " | Message |" + message.Message);
                }
                sw.Close();
                fs.Close();
                }
                catch (DirectoryNotFoundException direx)
                {
                    // HandleException shows a message box and queues a new entry, so a failed
                    // write produces one more entry for a later flush.
                    ExceptionHandler.HandleException(direx, "Directory not found to write log" , WinWELNEFENCommon.Enums.ExceptionPriority.Medium );
                }
                catch (FileNotFoundException fe)
                {
                    ExceptionHandler.HandleException(fe, "File Not found to write log", WinWELNEFENCommon.Enums.ExceptionPriority.Medium);
                }
                catch (FileLoadException felEx)
                {
                    ExceptionHandler.HandleException(felEx, "File load error while writing to log", WinWELNEFENCommon.Enums.ExceptionPriority.Medium);
                }
                catch (Exception)
                {
                    //just so that the code does'nt break
                }
           }
           else
            {
                try
                {
                    //open the file - create it if it doesnt exist and write the log info incrementally
                    logDirectory = Directory.CreateDirectory(logDirectory.FullName);
                    FileStream fs = File.Create(LogFile);
                    StreamWriter sw = new StreamWriter(fs);
                    foreach (LogEntry message in info)
                    {
                        sw.WriteLine(message.LogDate + " | " + message.LogTime + " | Message |" + message.Message);
                    }
                    sw.Close();
                    fs.Close();
                }
                catch (FileNotFoundException fe)
                {
                    ExceptionHandler.HandleException(fe, "File Not found to write log", WinWELNEFENCommon.Enums.ExceptionPriority.Medium);
                }
                catch (DirectoryNotFoundException direx)
                {
                    ExceptionHandler.HandleException(direx, "Directory not found to write log", WinWELNEFENCommon.Enums.ExceptionPriority.Medium);
                }
                catch (Exception)
                {
                }
            }

        }
       
        //log information for non production server
        private static void LogInfo(List<LogEntry> logMessages)
        {
            try
            {
                // A null or empty list writes nothing, and no file or folder is created.
                if (logMessages != null && logMessages.Count > 0)
                {
                    //log information to log file
                    Info(logMessages);
                }
            }
            catch (Exception)
            {
                
            }

        }

        //Dequeue the log entries from the log queue and store the messages for logging
        //Once the logs are dequeued, the log entries are written to the log file
        private static void FlushLog(object sender, DoWorkEventArgs e)
        {

            // This uses the field, not the LogQueue property; the field is already set because the
            // timer only exists after Log has enqueued through the property.
            List<LogEntry> logMessages = new List<LogEntry>();
            // The count is read once, so entries enqueued after the lock is released stay queued
            // for the next tick instead of being drained here.
            lock (queueLock)
            {
                int logcount = logQueue.Count;
                for (int index = 0; index < logcount; index++)
                {
                    var info = logQueue.Dequeue();
                    logMessages.Add(info);
                }
            }
            if (logMessages.Count > 0)
            {
                LogInfo(logMessages);
            }
            
            
        }


        //Called when the application closes and its important to log remaining information before closing. 
        //This is required because the dispatch timer will stop before the application closes
        public static void ClearLogQueue()
        {
            // The timer is stopped first so no tick starts a background flush that competes with
            // this final drain.
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
            List<LogEntry> logMessages = new List<LogEntry>();
            lock (queueLock)
            {
                int logcount = LogQueue.Count;
                for (int index = 0; index < logcount; index++)
                {
                    var info = LogQueue.Dequeue();
                    logMessages.Add(info);
                }
            }
            if (logMessages.Count > 0)
            {
                // This write runs on the calling thread, so remaining entries reach the file
                // before the method returns.
                LogInfo(logMessages);
            }

               
        }
        #endregion
    }

    #region  "LogEntry Class"

    //Log entry class to store log messages
    public class LogEntry
    {
        public string Message { get; set; }
        public string LogTime { get; set; }
        public string LogDate { get; set; }


        public LogEntry(string message)
        {

            Message = message;
            // Date and time are taken when the entry is constructed, not when it is flushed;
            // LogTime uses a 12-hour clock with an AM/PM marker.
            LogDate = DateTime.Now.ToString("yyyy-MM-dd");
            LogTime = DateTime.Now.ToString("hh:mm:ss.fff tt");
        }
    }
    #endregion

    //set alerts and log errors
    public sealed class ExceptionHandler
    {
        #region "Error Message Handling"
        /// <summary>
        /// This method calls methods to log exceptions and method to set display Error message to the user
        /// 
        /// </summary>
        /// <param name="message"></param>
        public static void HandleException(Exception ex, string message, ExceptionPriority priority = ExceptionPriority.High)
        {


            //get exception message - not to be displayed to user
            string detailedMessage = HandleExceptionInternal(ex, message, priority);

            //Log message
            Logger.Log(new LogEntry(detailedMessage));


        }


        /// <summary>
        /// The box always shows the caller's message; the returned text with exception details only
        /// goes to the log.
        /// </summary>
        private static string HandleExceptionInternal(Exception ex, string message, ExceptionPriority priority)
        {
            //compose detailed exception message to be shown to the concerned developers
            string detailedExceptionMessage = string.Empty;

            // With a null exception the box is still shown and an empty string is returned.
            if (ex != null)
            {
                detailedExceptionMessage = "\r\nException Message:" + ex.Message + "\r\n";
                detailedExceptionMessage = detailedExceptionMessage + "\r\nStack Trace:" + ex.StackTrace + "\r\n";
                if (ex.InnerException != null)
                    detailedExceptionMessage = detailedExceptionMessage + " InnerException Message:" + ex.InnerException.Message + "\r\n";
            }
            switch (priority)
            {
                case ExceptionPriority.High:
                    MessageBox.Show(message, "Message+", MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case ExceptionPriority.Medium:
                    MessageBox.Show(message, "Message+", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case ExceptionPriority.Low:
                    MessageBox.Show(message, "Message+", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                // Any priority outside the three known values gets the same icon as High.
                default:
                    MessageBox.Show(message, "Message+", MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
            }

            return detailedExceptionMessage;
        }
        #endregion
    }
}
