/*
 * Backs an error-report dialog. The user's email is checked first, then a background worker zips
 * the application's Data and Log folders, the newest crash dumps and a system-information text
 * file, and uploads the archive with the email and description through a WCF error-reporting
 * client. The worker records its outcome in _HasError, ErrorMessage, DisplayError and
 * ErrorLogFile. The completion handler then announces those values and raises OnCloseRequest, so
 * the dialog's owner learns the result only through that event. If the upload throws, the archive
 * is kept and a copy with the exception text is placed in the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Security.Principal;
using System.Collections.Generic;
using WinWELNEFENClient.Helpers;
using WinWELNEFENClient.Utilities;
using System.Management;
using System.Diagnostics;
using Ionic.Zip;
using WinWELNEFENCommon.Utilities;
using System.ComponentModel;
using System.ServiceModel;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Class representing Report Error View model
    /// </summary>
    class ReportErrorViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives whether the user cancelled, whether sending failed, and the message to show;
        /// Cancel passes (true, false, empty) and a finished send passes (false, _HasError,
        /// ErrorMessage).
        /// </summary>
        public delegate void CloseRequestHandler(bool cancelled, bool hasError, string errorMessage);
        public event CloseRequestHandler OnCloseRequest;

        public string Email { get; set; }
        public string Description { get; set; }
        public bool IsBusy { get; set; }
        public string ErrorText { get; set; }
        public bool DisplayError { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorLogFile { get; set; }

        /// <summary>
        /// Written by the worker thread and read by the completion handler, which reports it
        /// through OnCloseRequest; reset at the start of each send.
        /// </summary>
        bool _HasError = false;

        #region Command - SendReport
        DelegateCommand _SendReportCommand;
        public DelegateCommand SendReportCommand
        {
            get
            {
                if (_SendReportCommand == null)
                {
                    // Created lazily on first read, and its can-execute check always returns true,
                    // so the button stays enabled even while a send is running.
                    _SendReportCommand = new DelegateCommand(OnSendReport, () => { return true; });
                }

                return _SendReportCommand;
            }
            set { _SendReportCommand = value; }
        }

        /// <summary>
        /// Clears the previous result, validates Email, then starts the worker; a validation
        /// failure only sets ErrorText and returns, so the dialog stays open and no close request
        /// is raised.
        /// </summary>
        public void OnSendReport()
        {
            try
            {
                _HasError = false;

                ErrorText = "";
                RaisePropertyChanged(() => ErrorText);

                ErrorMessage = "";
                RaisePropertyChanged(() => ErrorMessage);

                DisplayError = false;
                RaisePropertyChanged(() => DisplayError);
                
                if (string.IsNullOrEmpty(Email))
                {
                    ErrorText = "Email is required.";
                    RaisePropertyChanged("ErrorText");
                    return;
                }

                if (!System.Text.RegularExpressions.Regex.IsMatch(Email, 
                    @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$"))
                {
                    ErrorText = "Email is not valid";
                    RaisePropertyChanged("ErrorText");
                    return;
                }

                // Set before the worker starts and cleared only in the completion handler, so the
                // view can show progress for the whole upload.
                IsBusy = true;
                RaisePropertyChanged("IsBusy");

                BackgroundWorker sendReportWorker = new BackgroundWorker();
                sendReportWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(sendReportWorker_RunWorkerCompleted);
                sendReportWorker.DoWork += new DoWorkEventHandler(sendReportWorker_DoWork);
                sendReportWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        #region Worker Methods
        /// <summary>
        /// Runs off the UI thread, so it only sets fields and properties; the completion handler
        /// raises the change notifications afterwards. It works in two stages: compression, then
        /// upload. A failure in either stage sets _HasError and ErrorMessage and returns early.
        /// </summary>
        private void sendReportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string errorLogZipPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(@"Dalradex\WinWELNEFENClient", @"ErrorReport.zip"));
            try
            {
                // Runs before the archive is built, so a fresh SysInfo.txt exists by the time it
                // is checked for and added below.
                CreateSystemInfo();

                // The old archive is removed so the ZipFile opened next starts empty and does not
                // also carry entries from an earlier report.
                if (File.Exists(errorLogZipPath))
                {
                    File.Delete(errorLogZipPath);
                }

                ZipFile zip = new ZipFile(errorLogZipPath);

                zip.AddDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(@"Dalradex\WinWELNEFENClient", @"Data")), "Data");
                zip.AddDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(@"Dalradex\WinWELNEFENClient", @"Log")), "Log");

                string crashDumpPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Dalradex\Debuggers\crash_dumps");

                if (Directory.Exists(crashDumpPath))
                {
                    string[] crashDumpFiles = Directory.GetFiles(crashDumpPath);

                    // Keeps only the five newest dumps by creation time: with 8 files, the list is
                    // sorted newest first and Skip(5) leaves the 3 oldest to delete. A dump that
                    // cannot be deleted is skipped and still ends up in the archive.
                    if (crashDumpFiles.Length > 5)
                    {
                        List<FileInfo> crashDumpFileInfos = new List<FileInfo>();
                        foreach (string file in crashDumpFiles)
                        {
                            crashDumpFileInfos.Add(new FileInfo(file));
                        }

                        var sortedCrashDumSysUp = from fileInfo in crashDumpFileInfos
                                                  orderby fileInfo.CreationTime descending
                                                  select fileInfo;

                        var crashDumpFilesToRemove = sortedCrashDumSysUp.Skip(5).ToList();

                        foreach (FileInfo fileInfo in crashDumpFilesToRemove)
                        {
                            try
                            {
                                fileInfo.Delete();
                            }
                            catch { }
                        }
                    }

                    zip.AddDirectory(crashDumpPath, "CrashDump");
                }

                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                    Path.Combine(@"Dalradex\WinWELNEFENClient", @"SysInfo.txt"))))
                {
                    // An empty directory name puts SysInfo.txt at the root of the archive.
                    zip.AddFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Path.Combine(@"Dalradex\WinWELNEFENClient", @"SysInfo.txt")), "");
                }

                zip.Save();

                zip.Dispose();
            }
            catch
            {
                _HasError = true;
                ErrorMessage = "Unable to compress the error logs";
                return;
            }
            // Starts true so that only an explicit false from the service counts as a rejected
            // report.
            bool errorLogged = true;
            try
            {
                ErroreportingServiceReference.ErrorReportingServiceClient errorReportingClient = new ErroreportingServiceReference.ErrorReportingServiceClient();
                byte[] zipFile = File.ReadAllBytes(errorLogZipPath);

                errorReportingClient.Open();
                // The description's line breaks become <br/> before sending, and a null
                // description is sent as an empty string.
                errorLogged = errorReportingClient.SaveErrorReport("WELNEFEN Desktop App", this.Email, string.IsNullOrEmpty(this.Description)?"":this.Description.Replace(Environment.NewLine,"<br/>"), zipFile);
                errorReportingClient = null;

                if (!errorLogged)
                {
                    _HasError = true;
                    DisplayError = true;
                    ErrorMessage = string.Format("Unable to send error log, please try again");
                }
                else
                {
                    // Crash dumps are cleared only after the service accepts the report, so an
                    // unsent dump is offered again next time.
                    string crashDumpPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Dalradex\Debuggers\crash_dumps");
                    if (Directory.Exists(crashDumpPath))
                    {
                        foreach (string file in Directory.GetFiles(crashDumpPath))
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (EndpointNotFoundException ex)
            {
                Logger.Log(new LogEntry(string.Format("Unable to send error log:\n{0}", ex.ToString())));
                _HasError = true;
                DisplayError = true;
                CopyLogToTemp(errorLogZipPath, ex.ToString());
                if (InternetConnectionState.IsInternetConnectionAvailable())
                {
                    ErrorMessage = string.Format("Unable to send error log, Server unavailable.");
                }
                else
                {
                    ErrorMessage = string.Format("Unable to send error log, please check your internet connection and try again.");
                }
                return;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(string.Format("Unable to send error log:\n{0}", ex.ToString())));
                _HasError = true;
                ErrorMessage = string.Format("Unable to send error log, please try again");
                CopyLogToTemp(errorLogZipPath, ex.ToString());
                return;
            }
            // Reached after the service returns either true or false; a failure to delete the
            // archive is ignored.
            try
            {
                File.Delete(errorLogZipPath);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Runs after DoWork finishes, including after its early returns. It announces the values
        /// the worker set and then asks the owner to close with the outcome. The cancelled flag is
        /// always false here.
        /// </summary>
        private void sendReportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                IsBusy = false;
                RaisePropertyChanged("IsBusy");

                RaisePropertyChanged(() => ErrorMessage);
                RaisePropertyChanged(() => DisplayError);
                RaisePropertyChanged(() => ErrorLogFile);
                RaiseCloseRequest(false, _HasError, ErrorMessage);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        #endregion
        #endregion

        #region Command - Cancel

        DelegateCommand _CancelCommand;
        public DelegateCommand CancelCommand
        {
            get
            {
                if (_CancelCommand == null)
                {
                    _CancelCommand = new DelegateCommand(OnCancel, () => { return true; });
                }

                return _CancelCommand;
            }
            set { _CancelCommand = value; }
        }

        public void OnCancel()
        {
            RaiseCloseRequest(true, false, string.Empty);
        }

        #endregion

        public void RaiseCloseRequest(bool cancelled, bool hasError, string errorMessage)
        {
            // With no subscriber the request is dropped and nothing closes.
            if (OnCloseRequest != null)
            { 
                OnCloseRequest(cancelled, hasError, errorMessage); 
            }
        }
        /// <summary>
        /// Starts a hidden process and blocks until it exits. If starting fails, the exception is
        /// logged and 0 is returned, which is the same value a process that exits with code 0
        /// gives.
        /// </summary>
        private int ExecuteProcess(string command, string param)
        {
            int exitCode = 0;
            try
            {
                ProcessStartInfo pi = new ProcessStartInfo(command, param);
                pi.WindowStyle = ProcessWindowStyle.Hidden;
                Process process = Process.Start(pi);
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            return exitCode;
        }
        /// <summary>
        /// Rewrites SysInfo.txt with one header block per Win32_OperatingSystem object found
        /// through WMI, followed by each property as "Name: Value". On failure the error is logged
        /// and DoWork carries on, adding the file only if it exists.
        /// </summary>
        private void CreateSystemInfo()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                string systemInfoTextFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(@"Dalradex\WinWELNEFENClient", @"SysInfo.txt"));
                if (File.Exists(systemInfoTextFilePath))
                {
                    File.Delete(systemInfoTextFilePath);
                }
                StreamWriter streamWriter = File.CreateText(systemInfoTextFilePath);
                foreach (ManagementObject share in searcher.Get())
                {
                    streamWriter.WriteLine("Windows Operating System information");
                    streamWriter.WriteLine("-----------------------------------");

                    foreach (PropertyData data in share.Properties)
                    {
                        streamWriter.WriteLine(string.Format("{0}: {1}", data.Name, data.Value));
                    }
                }
                streamWriter.Close();
                streamWriter.Dispose();
                searcher.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(string.Format("Unable to send error log:\n{0}", ex.ToString())));
            }
        }

        /// <summary>
        /// Overwrites any earlier WELNEFEN_Error_Log.zip in %TEMP%, then adds "Send Error Reason.log"
        /// holding the exception text. ErrorLogFile is set before the reason is added, so the path
        /// is still shown if adding it fails.
        /// </summary>
        private void CopyLogToTemp(string errorLogZipPath, string reason)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(errorLogZipPath);
                string newErrorLogZipPath = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "WELNEFEN_Error_Log.zip");
                // Passing true overwrites a copy left by an earlier failed send.
                fileInfo.CopyTo(newErrorLogZipPath, true);
                ErrorLogFile = newErrorLogZipPath;

                // Opens the copied archive, so the reason entry is added next to the existing
                // entries.
                ZipFile zip = new ZipFile(newErrorLogZipPath);

                MemoryStream memoryStream = new MemoryStream();
                StreamWriter newStreamWriter = new StreamWriter(memoryStream);

                newStreamWriter.WriteLine(reason);
                newStreamWriter.Flush();
                // Rewound so the entry is read from the start of the text just written; without
                // this the stream position is at its end.
                memoryStream.Seek(0, SeekOrigin.Begin);
                zip.AddEntry("Send Error Reason.log", memoryStream);

                zip.Save();

                // The writer and memory stream are closed only after Save, because the entry's
                // content is read from the stream while the archive is saved.
                zip.Dispose();
                newStreamWriter.Close();
                newStreamWriter.Dispose();
                memoryStream.Close();
                memoryStream.Dispose();
            }
            catch(Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }
    }
}
