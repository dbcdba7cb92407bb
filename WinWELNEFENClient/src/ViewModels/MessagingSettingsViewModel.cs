/*
 * Backs the messaging settings dialog: the signature switch and text, which are read from
 * UserSettings and saved straight back on change, and an auto-reply feature run against the
 * provisioning server. Each auto-reply flow starts a BackgroundWorker whose DoWork handler calls
 * ProvisioningRequests and stores the result list in e.Result, or null on an exception. The
 * completed handler then passes the first ProvisioningResult to a HandleResult method, which sets
 * IsAutoReplyOn and clears IsSaving or IsBusy. GetAutoReplyInfo fills AutoReplyMessages, the
 * selected message and the end-date properties from the server. AutoReplyEnable reads those values
 * after DoValidation and sends them. The end date is kept both as a DateTime and as a
 * DateTimeOffset, and DateTimeText holds its display string, refreshed when the system clock or
 * time zone changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using WinWELNEFENClient.Provisioning;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.Models;
using Microsoft.Win32;
using System.Globalization;

namespace WinWELNEFENClient.ViewModels
{
    #region class MessagingSettingsViewModel

    /// <summary>
    /// dialog Manage Messaging settings.
    /// </summary>
    public class MessagingSettingsViewModel : BaseViewModel
    {



        /// <summary>
        /// Loading the saved values goes through the property setters, which persist on change, so
        /// a stored true is written back to UserSettings once here. The TimeChanged subscription
        /// keeps DateTimeText in step with clock and time-zone changes while this instance exists.
        /// </summary>
        public MessagingSettingsViewModel()
        {
            // Convert.ToBoolean parses the stored string such as "True"; a null setting yields
            // false.
            IsSignatureOn = Convert.ToBoolean(UserSettings.IsSignatureOn);
            SignatureText = UserSettings.SignatureMsg;
            SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
        }

        /// <summary>
        /// Raised by the system when the clock or time zone is changed.
        /// </summary>
        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // Clearing cached culture data makes the conversion and the "f" format below use the
            // current zone and culture settings instead of cached ones.
            CultureInfo.CurrentCulture.ClearCachedData();

            // Re-expresses the stored end date in the current local offset before it is displayed
            // with the culture's full date and short time pattern.
            DateTimeOffset dt = TimeZoneInfo.ConvertTime(AutoReplyEndDatev2, TimeZoneInfo.Local);

            DateTimeText = dt.ToString("f");

        }

        #region Properties

        /// <summary>
        /// Set false by the info handler when the server reports ACTIVE with no saved messages, and
        /// true for any other status in that case.
        /// </summary>
        public Boolean AutoReplyCheckFlag = false;
        /// <summary>
        /// Set true in the info handler's finally block, so it marks that a query result reached
        /// AutoReplyInfo_HandleResult, whether handling succeeded or threw.
        /// </summary>
        public Boolean AutoReplyInfoDone = false;
        #region IsSignatureOn
        bool _isSignatureOn;
        public Boolean IsSignatureOn
        {
            get { return _isSignatureOn; }
            set
            {
                // Saves and notifies only on an actual change, so assigning the same value again
                // does nothing.
                if (_isSignatureOn != value)
                {
                    _isSignatureOn = value;
                    UserSettings.IsSignatureOn = value.ToString();
                    UserSettings.SaveIsSignatureOnSettings();
                    RaisePropertyChanged(() => IsSignatureOn);
                }
            }
        }
        #endregion IsSignatureOn

        #region SignatureText

        private string _signatureText = string.Empty;
        public string SignatureText
        {
            get { return _signatureText; }
            set
            {
                // Whitespace-only input is ignored and keeps the previous signature; the stored
                // and saved text is trimmed, e.g. "  Thanks " becomes "Thanks".
                if (_signatureText != value.Trim() && !String.IsNullOrWhiteSpace(value))
                {
                    _signatureText = value.Trim();
                    if (UserSettings.SignatureMsg != value)
                    {
                        UserSettings.SignatureMsg = value.Trim();
                        UserSettings.SaveSignatureMsgSettings();
                    }
                    RaisePropertyChanged(() => SignatureText);
                }
            }
        }

        #endregion SignatureText

        #region IsAutoReplyOn

        bool _isAutoReplyOn;
        public Boolean IsAutoReplyOn
        {
            get { return _isAutoReplyOn; }
            // In this class it is set from server statuses by the enable, disable and info
            // handlers, and the info handler's finally block reads it to decide whether to
            // preselect the first message.
            set
            {
                if (_isAutoReplyOn != value)
                {
                    _isAutoReplyOn = value;
                    RaisePropertyChanged(() => IsAutoReplyOn);
                }
            }
        }

        #endregion IsAutoReplyOn

        #region SelectedAutoReplyMessage
        private String _selectedAutoReplyMessage;
        /// <summary>
        /// Raises no change notification. It holds the message text that DoValidation checks and
        /// AutoReplyEnable sends, and the info handler sets it from the server's active message or
        /// the first list row.
        /// </summary>
        public String SelectedAutoReplyMessage
        {
            get { return _selectedAutoReplyMessage; }
            set
            {
                _selectedAutoReplyMessage = value;
            }
        }
        #endregion SelectedAutoReplyMessage

        #region IsDurationSet

        bool _isDurationSet;
        public bool IsDurationSet
        {
            get { return _isDurationSet; }
            set
            {
                _isDurationSet = value;
            }
        }

        #endregion IsDurationSet

        #region HoursMessaging

        ObservableCollection<int> _hoursMessaging;
        public ObservableCollection<int> HoursMessaging
        {
            // Created on first read, so the getter never returns null; the setter raises no
            // notification.
            get { if (_hoursMessaging == null) { _hoursMessaging = new ObservableCollection<int>(); } return _hoursMessaging; }
            set { _hoursMessaging = value; }
        }

        #endregion HoursMessaging

        #region MinutesMessaging

        ObservableCollection<int> _minutesMessaging;
        public ObservableCollection<int> MinutesMessaging
        {
            get { if (_minutesMessaging == null) { _minutesMessaging = new ObservableCollection<int>(); } return _minutesMessaging; }
            set { _minutesMessaging = value; }
        }

        #endregion MinutesMessaging


        #region IsSaving

        bool _isSaving;
        /// <summary>
        /// Cleared on validation failures and by the enable and disable result handlers; nothing in
        /// this class sets it true.
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return _isSaving;
            }
            set
            {
                _isSaving = value;
                RaisePropertyChanged(() => IsSaving);
            }
        }



        #endregion IsSaving

        #region AutoReplyText
        private string _autoReplyTxtMsg = string.Empty;
        public string AutoReplyTxtMsg
        {
            get { return _autoReplyTxtMsg; }
            set
            {
                _autoReplyTxtMsg = value;
                RaisePropertyChanged(() => AutoReplyTxtMsg);
            }
        }


        #endregion AutoReplyText

        #region AutoReplyEndDate

        /// <summary>
        /// Starts at the current time plus fourteen days, time of day included; the info handler
        /// replaces it with the server's end day at midnight.
        /// </summary>
        private DateTime _autoReplyEndDate = System.DateTime.Now.AddDays(14);
        public DateTime AutoReplyEndDate
        {
            get { return _autoReplyEndDate; }
            set
            {
                // Also notifies for AutoReplyEndDatev2, although this setter does not change that
                // property's value.
                if (_autoReplyEndDate != value)
                {
                    _autoReplyEndDate = value;
                    RaisePropertyChanged(() => AutoReplyEndDate);
                    RaisePropertyChanged(() => AutoReplyEndDatev2);

                }
            }
        }

        private DateTimeOffset _autoReplyEndDatev2;
        public DateTimeOffset AutoReplyEndDatev2
        {
            get
            {
                // When the value is unset (default MinValue), the getter
                // replaces it with midnight fourteen days from today. The getter therefore writes
                // state, and this happens without raising a change notification.
                if (_autoReplyEndDatev2 == default(DateTimeOffset))
                {
                    var CultureUS = new System.Globalization.CultureInfo("en-US");
                    CultureInfo ci = CultureInfo.CurrentCulture;  //it gives whatever your system OS/culture is set to.
                    // Both branches build local midnight fourteen days ahead. Outside en-US the
                    // string is written and parsed with the US culture explicitly, and the parsed
                    // DateTime has an unspecified kind, so the cast to DateTimeOffset gives it the
                    // local offset.
                    if (ci.Name != CultureUS.Name)
                    {
                        string utc14 = DateTime.Now.AddDays(14).ToString("MM/dd/yyyy", CultureUS);
                        string datetimeString = String.Format("{0} 00:00", utc14 );
                        DateTime dt = DateTime.ParseExact(datetimeString, "MM/dd/yyyy HH:mm", CultureUS, DateTimeStyles.None);
                        _autoReplyEndDatev2 = (DateTimeOffset)dt;
                    }
                    else
                    {

                        // Under en-US the current culture already reads MM/dd/yyyy, so the date is
                        // formatted with it, the local UTC offset is appended, and the whole
                        // string is parsed back.
                        string datetimeString = String.Format("{0} 00:00 {1}", DateTimeOffset.Now.AddDays(14).ToString("MM/dd/yyyy"), DateTimeOffset.Now.ToString("zzzz"));
                        _autoReplyEndDatev2 = DateTimeOffset.Parse(datetimeString);
                    }
                }


                return _autoReplyEndDatev2;
            }

            set
            {
                _autoReplyEndDatev2 = value;
                RaisePropertyChanged(() => AutoReplyEndDatev2);
            }
        }


        /// <summary>
        /// Display form of the end date, or "No End Date" when the server date falls on 12/31/2098
        /// or 01/01/2099; set by the info handler and the time-change handler.
        /// </summary>
        private string _dateTimeText = string.Empty;
        public string DateTimeText
        {
            get { return _dateTimeText; }
            set
            {
                _dateTimeText = value;
                RaisePropertyChanged(() => DateTimeText);
            }
        }


        #endregion AutoReplyEndDate

        #region AutoReplyMessages
        private ObservableCollection<AutoReplyMessageViewModel> _autoReplyMessages;
        public ObservableCollection<AutoReplyMessageViewModel> AutoReplyMessages
        {
            // Created on first read; the setter notifies only when a different collection instance
            // is assigned.
            get { if (_autoReplyMessages == null) { _autoReplyMessages = new ObservableCollection<AutoReplyMessageViewModel>(); } return _autoReplyMessages; }
            set
            {
                if (_autoReplyMessages != value)
                {
                    _autoReplyMessages = value;
                    RaisePropertyChanged(() => AutoReplyMessages);
                }
            }
        }
        #endregion AutoReplyMessages

        #region IsBusy

        bool _isBusy;
        /// <summary>
        /// True while GetAutoReplyInfo's query runs; each exit path of the info flow, including
        /// caught exceptions, sets it back to false.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        #endregion IsBusy

        #region AutoReplyMessage

        private AutoReplyMessageViewModel _autoReplyMessage;
        public AutoReplyMessageViewModel AutoReplyMessage
        {
            get { if (_autoReplyMessage == null) { _autoReplyMessage = new AutoReplyMessageViewModel(); } return _autoReplyMessage; }
            set { _autoReplyMessage = value; RaisePropertyChanged(() => AutoReplyMessage); }
        }
        #endregion AutoReplyMessage

        #endregion Properties

        #region AutoReplyEnable

        #region AutoReplyEnable
        /// <summary>
        /// Validation runs on the calling thread, so its message boxes appear there, and only a
        /// passing check starts the worker that sends the request.
        /// </summary>
        public void AutoReplyEnable()
        {
            try
            {
                bool validated = DoValidation();
                if (!validated) return;
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_AutoReplyEnable);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_AutoReplyEnable_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in setting Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Shows a message and clears IsSaving when the end date is already past or no message is
        /// selected. An exception inside these checks is only logged and leaves the result true.
        /// </summary>
        private bool DoValidation()
        {
            bool valid = true;
            try
            {
                // The getter above keeps a chosen value, so this check rejects an end date that
                // is already in the past.
                if (AutoReplyEndDatev2.DateTime < DateTime.Now)
                {
                    MessageBox.Show("Auto reply end date must be grater than : " + DateTime.Now.Date, "Message+");
                    IsSaving = false;
                    valid = false;
                    return false;
                }
                else if (string.IsNullOrEmpty(SelectedAutoReplyMessage) || string.IsNullOrWhiteSpace(SelectedAutoReplyMessage))
                {
                    MessageBox.Show("Auto reply message can't be empty.", "Message+");
                    IsSaving = false;
                    valid = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return valid;
        }

        /// <summary>
        /// Convert DateTime to string for date entered.
        /// </summary>
        private string convertDateToString(DateTimeOffset endDate)
        {
            //Example: 07/06/2013 18:15 GMT +0000
            string stringDate = endDate.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
            // The caller passes a UTC value, so the offset written here is zero. The invariant
            // culture keeps '/' as the date separator whatever the user's culture, so the server
            // always gets MM/dd/yyyy HH:mm.
            string timeOffset = endDate.ToString("zzzz");
            return (String.Format("{0} GMT {1}", stringDate, timeOffset));
        }


        /// <summary>
        /// bw DoWork event calling AutoReply.
        /// </summary>
        private void bw_AutoReplyEnable(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread and reads SelectedAutoReplyMessage and
                // AutoReplyEndDatev2 there. The end date is converted to UTC before formatting,
                // e.g. local 18:15 at +02:00 is sent as 16:15 with a zero offset.
                e.Result = ProvisioningRequests.AutoReply(UserSettings.MDN, UserSettings.LoginToken, SelectedAutoReplyMessage, convertDateToString(AutoReplyEndDatev2.ToUniversalTime()));
            }
            catch (Exception ex)
            {
                // Catching every exception keeps RunWorkerCompleted's Error empty, so reading
                // e.Result there does not throw; null marks the failure.
                e.Result = null;
                Logger.Log(new LogEntry(@"Error in setting Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// bw RunWorkerCompleted event for AutoReply.
        /// </summary>
        private void bw_AutoReplyEnable_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List<ProvisioningResult> _provisioningResults;
            ProvisioningResult _provisioningResult = null;
            try
            {
                // Casting a null result succeeds, and the check below handles it before Count is
                // read; only the first ProvisioningResult in the list is used.
                _provisioningResults = (List<ProvisioningResult>)e.Result;

                if (e.Result == null || _provisioningResults.Count == 0)
                {
                    // A failed or empty response clears IsSaving without showing the user a
                    // message.
                    IsSaving = false;
                    return;
                }

                if (_provisioningResults != null && _provisioningResults.Count > 0)
                {
                    _provisioningResult = _provisioningResults[0];
                    AutoReplyEnable_HandleResult(_provisioningResult);
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in setting Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Handle Response for AutoReply.
        /// </summary>
        /// <param name="result"></param>
        private void AutoReplyEnable_HandleResult(ProvisioningResult result)
        {
            try
            {
                if (result == null && result.status == null)
                    return;
                // An unlisted status matches no case and falls through to the IsSaving reset after
                // the try block.
                switch (result.status)
                {
                    case "OK":
                        // OK is the only status here that marks auto reply as on; every other
                        // listed status turns it off and shows a message.
                        IsAutoReplyOn = true;
                        IsSaving = false;
                        break;
                    case "FAIL":
                        IsAutoReplyOn = false;
                        IsSaving = false;
                        MessageBox.Show("Login to the server failed. Please try again.", "Message+");
                        break;
                    case "ERROR":
                        IsAutoReplyOn = false;
                        IsSaving = false;
                        MessageBox.Show("We are Unable to enable auto reply. Please try again.", "Message+");
                        break;
                    case "VBLOCK":
                        IsAutoReplyOn = false;
                        IsSaving = false;
                        MessageBox.Show("This mobile number does not have permission to send messages. Please contact the Account Owner for this mobile number to change permissions.", "Message+");
                        break;
                    case "SUSPENDED":
                        IsAutoReplyOn = false;
                        IsSaving = false;
                        MessageBox.Show("Error Message: Messaging for this mobile number has temporarily been suspended. Please sign in to My Dalradex to turn on messaging.", "Message+");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in setting Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
            // Reached after the switch or a caught exception, so the saving indicator is also
            // cleared for unlisted statuses and failures inside the handler.
            IsSaving = false;
        }

        #endregion AutoReplyEnable

        #endregion AutoReplyEnable


        #region AutoReplyDisable

        #region AutoReplyDisable
        /// <summary>
        /// Disable the auto reply.
        /// </summary>
        public void AutoReplyDisable()
        {
            try
            {
                // No validation precedes the disable request; the worker and completed handler
                // follow the same pattern as the enable flow.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_AutoReplyDisable);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_AutoReplyDisable_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in disabling Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }

        private void bw_AutoReplyDisable(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Only UserSettings.MDN and LoginToken are sent; the message text and end date
                // play no part in disabling.
                e.Result = ProvisioningRequests.AutoReplyDisable(UserSettings.MDN, UserSettings.LoginToken);
            }
            catch (Exception ex)
            {
                e.Result = null;
                Logger.Log(new LogEntry(@"Error in disabling Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// bw RunWorkerCompleted event for AutoReplyDisable.
        /// </summary>
        private void bw_AutoReplyDisable_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List<ProvisioningResult> _provisioningResults;
            ProvisioningResult _provisioningResult = null;
            try
            {
                // Unlike the enable flow, a null result returns here without clearing IsSaving.
                if (e.Result == null)
                {
                    return;
                }
                _provisioningResults = (List<ProvisioningResult>)e.Result;

                if (_provisioningResults != null && _provisioningResults.Count > 0)
                {
                    _provisioningResult = _provisioningResults[0];
                    AutoReplyDisable_HandleResult(_provisioningResult);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in disabling Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Handle Response for AutoReplyDisable.
        /// </summary>
        /// <param name="result"></param>
        private void AutoReplyDisable_HandleResult(ProvisioningResult result)
        {
            try
            {
                if (result == null && result.status == null)
                    return;
                // FAIL and ERROR keep auto reply marked on, while VBLOCK and SUSPENDED mark it
                // off. An unlisted status changes nothing, IsSaving included.
                switch (result.status)
                {
                    case "OK":
                        IsAutoReplyOn = false;
                        IsSaving = false;
                        break;
                    case "FAIL":
                        IsAutoReplyOn = true;
                        IsSaving = false;
                        Logger.Log(new LogEntry(@"Login to the server failed. Please try again."));
                        MessageBox.Show("Login to the server failed. Please try again. ", "Message+");
                        break;
                    case "ERROR":
                        IsAutoReplyOn = true;
                        IsSaving = false;
                        MessageBox.Show("We are unable to disable Auto reply message. Please try again", "Message+");
                        break;
                    case "VBLOCK":
                        IsAutoReplyOn = false;
                        IsSaving = false;
                        MessageBox.Show("This mobile number does not have permission to send messages. Please contact the Account Owner for this mobile number to change permissions.", "Message+");
                        break;
                    case "SUSPENDED":
                        IsAutoReplyOn = false;
                        IsSaving = false;
                        MessageBox.Show("Messaging for this mobile number has temporarily been suspended. Please sign in to My Dalradex to turn on messaging.", "Message+");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in disabling Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }


        #endregion AutoReplyDisable

        #endregion AutoReplyDisable

        #region Autoreply Stuff
        #region AutoReplyInfo
        /// <summary>
        /// Get the Auto reply Information
        /// </summary>
        public void GetAutoReplyInfo()
        {
            try
            {
                // Set before the worker starts so the view shows progress during the delay and the
                // query that follow.
                IsBusy = true;

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_DoWorkAutoReplyInfo);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_AutoReplyInfo_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in getting Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
                IsBusy = false;
            }
        }

        /// <summary>
        /// bw DoWork event calling AutoReplyInfo.
        /// </summary>
        private void bw_DoWorkAutoReplyInfo(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Blocks the worker thread for six seconds before each query, so every info load
                // takes at least that long.
                System.Threading.Thread.Sleep(6000);
                e.Result = ProvisioningRequests.AssistantQuery(UserSettings.MDN, UserSettings.LoginToken);
            }
            catch (Exception ex)
            {
                e.Result = null;
                Logger.Log(new LogEntry(@"Error in getting Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
                IsBusy = false;
            }
        }

        /// <summary>
        /// bw RunWorkerCompleted event for AutoReplyInfo.
        /// </summary>
        private void bw_AutoReplyInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {

                // A null result comes either from an exception caught in DoWork or from
                // AssistantQuery returning null; in both cases the busy state simply ends.
                if (e.Result == null)
                {
                    IsBusy = false;
                    return;
                }

                List<ProvisioningResult> _provisioningResults = (List<ProvisioningResult>)e.Result;
                if (_provisioningResults != null && _provisioningResults.Count > 0)
                {
                    ProvisioningResult _provisioningResult = _provisioningResults[0];

                    AutoReplyInfo_HandleResult(_provisioningResult);
                }
                else
                {
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in getting Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
                IsBusy = false;
            }
        }

        /// <summary>
        /// Handle Response for AutoReplyInfo.
        /// </summary>
        /// <param name="result"></param>
        private void AutoReplyInfo_HandleResult(ProvisioningResult result)
        {
            try
            {
                if (result == null)
                {
                    IsBusy = false;
                    return;
                }
                // The list is rebuilt on each query, so earlier rows, including any text typed
                // into the editable row, are discarded.
                AutoReplyMessages.Clear();

                if (result.autoReplyUsedMsgs != null && result.autoReplyUsedMsgs.Count > 0)
                {
                    foreach (string reply in result.autoReplyUsedMsgs)
                    {
                        // The row whose text exactly equals the server's current message is
                        // selected; string equality here is ordinal and case-sensitive.
                        Boolean radioBtnFlag = result.autoReplyMsg == reply;
                        AutoReplyMessageViewModel savedAutoReply = new AutoReplyMessageViewModel() { AutoReplyTxtMsg = reply, IsRadioBtnVisible = true, IsSelectedAutoReplyMsg = radioBtnFlag, IsTextFieldEnabled = false, AddRemoveImagePath = string.Empty };
                        AddAutoReplyMessage(savedAutoReply);
                    }
                    // This trailing editable row is where a new message is typed.
                    // AddAutoReplyMessage keeps at most six rows, so with six saved messages
                    // adding it drops the first saved one, leaving saved messages 2 to 6 followed
                    // by the blank row.
                    AutoReplyMessageViewModel AddNewMessage = new AutoReplyMessageViewModel() { AutoReplyTxtMsg = string.Empty, IsRadioBtnVisible = false, IsSelectedAutoReplyMsg = false, IsTextFieldEnabled = true, AddRemoveImagePath = "/WinWELNEFENClient;component/Images/ico_attachment_plus.png" };
                    AddAutoReplyMessage(AddNewMessage);


                    // The end date is parsed twice in this branch. The culture-based parse first
                    // sets DateTimeText, then the token split further down overwrites both
                    // AutoReplyEndDatev2 and DateTimeText.
                    if (result.autoReplyStatus == "ACTIVE")
                    {
                        CultureInfo CultureUS = new System.Globalization.CultureInfo("en-US");
                        CultureInfo ci = CultureInfo.CurrentCulture;  //it gives whatever your system OS/culture is set to.
                        Boolean checkStr = false;

                        // A date falling on either of these adjacent sentinel days displays "No
                        // End Date". Listing both also catches a UTC midnight on 01/01/2099 that
                        // local conversion moves back to 12/31/2098 in zones west of UTC.
                        DateTimeOffset[] badDateArray = new DateTimeOffset[2];

                        // The trailing space matches what remains after "GMT" is removed from a
                        // value shaped "MM/dd/yyyy HH:mm GMT".
                        string usFormat = "MM/dd/yyyy HH:mm ";
                        if (ci.Name != CultureUS.Name)
                        {
                            string changedDate = result.autoReplyEndDate.Replace("GMT", "");
                            // ParseExact yields an unspecified-kind DateTime, and ToLocalTime
                            // treats that as UTC, e.g. 18:15 becomes 20:15 at +02:00.
                            DateTime db = DateTime.ParseExact(changedDate, usFormat, CultureUS, DateTimeStyles.None).ToLocalTime();
                            AutoReplyEndDatev2 = (DateTimeOffset)db;

                            badDateArray[0] = DateTimeOffset.ParseExact("12/31/2098 00:00 ", "MM/dd/yyyy HH:mm ", new System.Globalization.CultureInfo("en-US"), DateTimeStyles.None);
                            badDateArray[1] = DateTimeOffset.ParseExact("01/01/2099 00:00 ", "MM/dd/yyyy HH:mm ", new System.Globalization.CultureInfo("en-US"), DateTimeStyles.None);


                        }
                        else
                        {
                            DateTime dt = DateTime.Parse(result.autoReplyEndDate).ToLocalTime();
                            AutoReplyEndDatev2 = dt;

                            badDateArray[0] = DateTimeOffset.Parse("12/31/2098");
                            badDateArray[1] = DateTimeOffset.Parse("1/1/2099");

                        }

                        foreach (DateTimeOffset d in badDateArray)
                        {
                            // Compares calendar dates only, each in its own offset, so any time of
                            // day on a sentinel day matches.
                            if (d.Date == AutoReplyEndDatev2.Date)
                            {
                                checkStr = true;
                                break;
                            }
                        }



                        if (checkStr == true)
                        {
                            DateTimeText = "No End Date";
                        }
                        else
                        {
                            DateTimeText = AutoReplyEndDatev2.ToString("f");
                        }


                        // Both the displayed text and the message that would be sent take the
                        // server's active message, which is also the row selected above.
                        AutoReplyTxtMsg = result.autoReplyMsg;
                        this.SelectedAutoReplyMessage = result.autoReplyMsg;


                        // For a value shaped "MM/dd/yyyy HH:mm GMT", splitting on '/' gives month,
                        // day and "yyyy HH:mm GMT". Splitting that third token on spaces gives
                        // year, "HH:mm" and "GMT", and splitting the time on ':' gives hour and
                        // minute, e.g. "18:15" gives 18 and 15.
                        string[] dateTokens = result.autoReplyEndDate.Split('/');
                        string[] time = dateTokens[2].Split(' ');
                        string[] hourMinuteSeconds = time[1].Split(':');

                        // Uses the first four characters of the third token as the year and keeps
                        // only the date, so this property lands on midnight of the server's day.
                        AutoReplyEndDate = new System.DateTime((int)Convert.ToInt16(dateTokens[2].Substring(0, 4)), //Year
                                                                      (int)Convert.ToInt16(dateTokens[0]),           //Month
                                                                      (int)Convert.ToInt16(dateTokens[1]));         //day

                        // A zero offset means the parts are read as UTC. The conversion below
                        // makes them local, e.g. 03:00 UTC becomes 22:00 of the previous day at
                        // -05:00.
                        AutoReplyEndDatev2 = new DateTimeOffset((int)Convert.ToInt16(time[0]),                              //Year
                                                                     (int)Convert.ToInt16(dateTokens[0]),                      //Month
                                                                     (int)Convert.ToInt16(dateTokens[1]),                      //day
                                                                     (int)Convert.ToInt16(hourMinuteSeconds[0]),               //hour
                                                                     (int)Convert.ToInt16(hourMinuteSeconds[1]),               //minutes
                                                                     0, new TimeSpan(hours: 0, minutes: 0, seconds: 0));       //seconds

                        AutoReplyEndDatev2 = AutoReplyEndDatev2.ToLocalTime();

                        // "yyy" prints at least three year digits, so four-digit years appear in
                        // full and the string compares directly with the sentinel days. The
                        // invariant culture keeps the '/' separator.
                        string userDate = AutoReplyEndDatev2.ToString("MM/dd/yyy", CultureInfo.InvariantCulture);

                        if (userDate.Equals("01/01/2099") || userDate.Equals("12/31/2098"))
                        {
                            DateTimeText = "No End Date";
                        }
                        else
                        {
                            DateTimeText = AutoReplyEndDatev2.ToString("f");
                        }

                        IsAutoReplyOn = true;

                    }
                    else if (result.autoReplyStatus == "INACTIVE")
                    {
                       
                        // Selects the first row and copies its text into the backing field
                        // directly, so no AutoReplyTxtMsg change notification is raised; the end
                        // date resets to fourteen days ahead.
                        if (AutoReplyMessages.Count > 0)
                        {
                            AutoReplyMessages[0].IsSelectedAutoReplyMsg = true;
                            _autoReplyTxtMsg = AutoReplyMessages[0].AutoReplyTxtMsg;
                            IsAutoReplyOn = false;
                             
                            AutoReplyEndDate = System.DateTime.Now.AddDays(14);
                        }
                    }
                    else if (result.autoReplyStatus == "STOPPED")
                    {
                        // STOPPED resets the end date and leaves the row selection to the finally
                        // block; EXPIRED keeps whatever end date is already set.
                        AutoReplyEndDate = System.DateTime.Now.AddDays(14);
                        IsAutoReplyOn = false;
                    }
                    else if (result.autoReplyStatus == "EXPIRED")
                    {
                        IsAutoReplyOn = false;
                    }
                }
                else
                {
                    // With no saved messages the list holds only this editable row. When auto
                    // reply is off the finally block selects it, so SelectedAutoReplyMessage
                    // becomes its empty text.
                    AutoReplyMessageViewModel AddNewMessage = new AutoReplyMessageViewModel() { AutoReplyTxtMsg = string.Empty, IsRadioBtnVisible = false, IsSelectedAutoReplyMsg = false, IsTextFieldEnabled = true, AddRemoveImagePath = "/WinWELNEFENClient;component/Images/ico_attachment_plus.png" };
                    AddAutoReplyMessage(AddNewMessage);

                    if (result.autoReplyStatus == "ACTIVE")
                    {
                        CultureInfo CultureUS = new System.Globalization.CultureInfo("en-US");
                        CultureInfo ci = CultureInfo.CurrentCulture;  //it gives whatever your system OS/culture is set to.

                        if (ci != CultureUS)
                        {
                            string changedDate = result.autoReplyEndDate.Replace("GMT", "");
                            DateTime db = DateTime.ParseExact(changedDate, "MM/dd/yyyy HH:mm ", CultureUS, DateTimeStyles.None).ToLocalTime();
                            AutoReplyEndDatev2 = (DateTimeOffset)db;
                        }
                        else
                        {
                            AutoReplyEndDatev2 = DateTimeOffset.Parse(result.autoReplyEndDate).ToLocalTime();
                        }

                        string usEndDate = AutoReplyEndDatev2.ToString("MM/dd/yyy");

                        // This path sets no DateTimeText and performs no sentinel check; only the
                        // end date and the on state change.
                        AutoReplyCheckFlag = false;
                        IsAutoReplyOn = true;
                        


                    }
                    else
                    {
                        AutoReplyCheckFlag = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Error in getting Auto reply info." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
            finally
            {
                // Runs whether handling succeeded or threw: the busy state ends and
                // AutoReplyInfoDone records completion. When auto reply ends up off, the first row
                // is selected and its text becomes the message that DoValidation checks and
                // AutoReplyEnable sends.
                IsBusy = false;
                AutoReplyInfoDone = true;
                if (!IsAutoReplyOn)
                {
                    AutoReplyMessages[0].IsSelectedAutoReplyMsg = true;
                    SelectedAutoReplyMessage = AutoReplyMessages[0].AutoReplyTxtMsg;
                }
            }
        }
        /// <summary>
        /// To Check if AutoReplyMessage is null then no need to add in list.
        /// To check if there are already 6 messages then remove first message and add new message at end.
        /// </summary>
        /// <param name="_newAutoReplyVM"></param>
        public void AddAutoReplyMessage(AutoReplyMessageViewModel _newAutoReplyVM)
        {
            try
            {
                if (_newAutoReplyVM == null)
                    return;
                // A null row, or one already in the collection, leaves the list unchanged. At six
                // rows the oldest is removed before the new one is added, so the count stays at
                // six, e.g. rows A to F plus G become B to G, and observers see a removal and then
                // an addition.
                if (AutoReplyMessages.Count < 6)
                {
                    if (!AutoReplyMessages.Contains(_newAutoReplyVM))
                    {
                        AutoReplyMessages.Add(_newAutoReplyVM);
                    }
                }
                else
                {
                    if (!AutoReplyMessages.Contains(_newAutoReplyVM))
                    {
                        AutoReplyMessages.Remove(AutoReplyMessages.First());
                        AutoReplyMessages.Add(_newAutoReplyVM);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(@"Add auto reply message failed." + ex.Message + " Stacktrace: " + ex.StackTrace));
            }
        }
        #endregion AutoReplyInfo
        #endregion
    }

    #endregion MessagingSettingsViewModel class


}
