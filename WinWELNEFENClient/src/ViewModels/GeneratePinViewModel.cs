/*
 * Drives the screen that asks for a mobile number and requests a PIN from the provisioning
 * service. OnSendMeText accepts only exactly ten digits, stores the number and name in
 * UserSettings and calls GeneratePinServerRequest, which runs GeneratePin on a BackgroundWorker
 * that saves the settings and returns a ProvisioningResult or null. bw_RunWorkerCompleted and
 * HandleResult share the count field to retry failures automatically before asking the user to
 * retry or exit. An OK status opens the login PIN view and raises RequestClose; refusals show a
 * message and raise RequestContentClear.
 */
using System;
using System.Windows;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.Views;
using WinWELNEFENDataLibrary.Models;
using System.ComponentModel;
using WinWELNEFENClient.Helpers;
using System.Text.RegularExpressions;
using WinWELNEFENClient.Provisioning;
using WinWELNEFENCommon.Utilities;


namespace WinWELNEFENClient.ViewModels
{
    public class GeneratePinViewModel : BaseViewModel
    {
      
        #region Public Methods

        /// <summary>
        /// Both CanExecute delegates return true, so neither command ever disables itself.
        /// </summary>
        public GeneratePinViewModel()
        {
            this.SendMeTextCommand = new DelegateCommand(
            OnSendMeText,
            CanExecuteSendMeText);

            this.CancelCommand = new DelegateCommand(OnCancel, CanExecuteCancel);
        }

        #endregion
        

        #region Public Properties

        

        /// <summary>
        /// Gets or sets the MDN Number
        /// </summary>

       private String _number;        

        public String Number
        {
            get { return _number; }
            set { _number = value; this.RaisePropertyChanged(() => Number); }

        }

        private string _name;

        /// <summary>
        /// Name raises no change notification, so setting it in code does not refresh bound
        /// controls; it is read when the request is sent.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                this._name = value;
            }
        }
        
        
        /// <summary>
        /// Gets or sets the sendbutton is allowed to invoke the event when invalid mobilenumber
        /// </summary>

        private bool _isSendButtonEnabled;

        /// <summary>
        /// Set false while a request runs and set back to true by every HandleResult branch except
        /// OK.
        /// </summary>
        public bool IsSendButtonEnabled
        {
            get { return _isSendButtonEnabled; }
            set { _isSendButtonEnabled = value; this.RaisePropertyChanged(() => IsSendButtonEnabled); }

        }


        /// <summary>
        /// Gets or sets the waiting is allowed to invoke the event when complete pin request
        /// </summary>

        private bool _isBusy;

        /// <summary>
        /// True from the moment a request is sent; HandleResult clears it on every status except
        /// OK, where the window is closed instead.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; this.RaisePropertyChanged(() => IsBusy); }

        }

        private DelegateCommand _cancelCommand;

        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set { _cancelCommand = value; }
        }


        private DelegateCommand _sendMeTextCommand;

        public DelegateCommand SendMeTextCommand
        {
            get { return _sendMeTextCommand; }
            set { _sendMeTextCommand = value; }
        }
        #endregion

        #region Public Events

        /// <summary>
        /// RequestClose is raised through CloseWindow once the status is OK; RequestContentClear is
        /// raised through ClearContents after a refusal.
        /// </summary>
        public event EventHandler RequestClose;
        public event EventHandler RequestContentClear;
        
        #endregion

        #region Private Methods

        private void OnCancel()
        {

            // Confirming ends the whole process with exit code 0; answering No leaves the window
            // as it was.
            if (MessageBox.Show("Do you really want to exit the application?", "Message+", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                System.Environment.Exit(0);
               
            }
        }

        private bool CanExecuteCancel()
        {
            return true;
        }
        
        public void OnSendMeText()
        {
            // The blank check comes first so an empty entry gets its own message instead of the
            // invalid-number one.
            if (string.IsNullOrWhiteSpace(Number))
            {
                MessageBox.Show("Please Enter the Mobile Number.", "Message+");
                return;
            }

            // Only exactly ten digits pass, e.g. "5551234567"; "555-123-4567" or an eleven-digit
            // number starting with 1 is rejected.
            if (!IsValidMobileNumber(Number))
            {
                MessageBox.Show("Please Enter a valid Mobile Number", "Message+");
                return;
            }

            // disable ui while sending pin request
            this.IsBusy = true;
            this.IsSendButtonEnabled = false;
            // save the inputted mdn to usersettings file
            UserSettings.NickName = Name;
            // The values are stored here on the UI thread; GeneratePin later writes them to the
            // settings file from the worker thread.
            UserSettings.MDN = Number;
            GeneratePinServerRequest();
        }
      
        #region Background worker to generate pin using backgroundworker
        /// <summary>
        /// Do the work in background
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GeneratePin(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread; a failure in saving or in the service call sets
                // Result to null, which bw_RunWorkerCompleted treats as a failed attempt.
                UserSettings.SaveMDNSettings();
                UserSettings.SaveNickNameSettings();
                //Call the service method to Generate PIN
                e.Result = ProvisioningRequests.GeneratePIN(Number, Name);
            }
            catch (Exception exception)
            {
                e.Result = null;
                WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry("Get PIN Failed due to " + exception.Message));
            }

        }

        /// <summary>
        /// Do the work in background to check for BUA
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CheckForBUA(object sender, DoWorkEventArgs e)
        {
            // Sends the same request as GeneratePin but without saving the MDN and nickname
            // settings first; a failure likewise leaves Result null.
            try
            {
                //Call the service method to Generate PIN
                e.Result = ProvisioningRequests.GeneratePIN(Number, Name);
            }
            catch (Exception exception)
            {
                e.Result = null;
                WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry("Check for BUA Failed due to " + exception.Message));

            }

        }
        
        /// <summary>
        /// Method to offload to background thread
        /// </summary>
        private void GeneratePinServerRequest()
        {
            try
            {
                
                // Set again here because retries enter this method directly without going through
                // OnSendMeText.
                IsBusy = true;
                IsSendButtonEnabled = false;
                // A new worker is created for each attempt; RunWorkerCompleted is raised on the
                // thread that started it when that thread has a synchronization context, which
                // lets the completion handler show message boxes and open windows.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(GeneratePin);
                bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                bw.RunWorkerAsync();

           }
           catch (Exception exception)
            {
                Logger.Log(new LogEntry("Get PIN Failed due to " + exception.Message));
               
            }

        }
        /// <summary>
        /// Retry counter shared by bw_RunWorkerCompleted and HandleResult: values 0 to 2 trigger a
        /// silent retry and an increment, so a run of failures makes three retries after the first
        /// attempt, four requests in all, before the user is prompted; it returns to 0 when that
        /// prompt is shown.
        /// </summary>
        int count = 0;
        /// <summary>
        /// /Callback method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A null Result means GeneratePin caught an exception.
                if (e.Result == null)
                {
                    if (count < 3)
                    {
                        count++;
                        GeneratePinServerRequest();
                    }
                    else
                    {
                        count = 0;
                        if (MessageBox.Show("Error generating PIN. Click 'Yes' to retry generating pin or 'No' to exit the application.",
                            "Disconnected", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            GeneratePinServerRequest();
                        }
                        else
                        {
                            System.Environment.Exit(0);
                        }
                    }
                }
                else if (e.Result != null)
                {
                    //Call the result event out side the background worker for handling result.
                    if (((ProvisioningResult)e.Result).status != "ERROR")
                    {
                        if (count > 3)
                        {
                            count = 0;
                        }
                    }
                    // Every non-null result, ERROR included, goes to HandleResult, which applies
                    // the same retry rule to ERROR and to unknown statuses.
                    HandleResult((ProvisioningResult)e.Result);
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry("Get PIN Failed due to " + exception.Message));

            }
        }
        /// <summary>
        /// Handle the server results
        /// </summary>
        /// <param name="result"></param>
        private void HandleResult(ProvisioningResult result)
        {
            switch (result.status)
            {
                case "OK":
                    {
                        // The login PIN view is shown before RequestClose is raised; IsBusy stays
                        // true because this screen is being closed.
                        GetLoginPinTokenView _getLoginPinTokenView = new GetLoginPinTokenView();
                        _getLoginPinTokenView.Show();
                        this.CloseWindow();
                        break;
                    }

                // OVERLIMIT and the eligibility refusals below do not retry; they re-enable the
                // form, explain the status and raise RequestContentClear so another number can be
                // entered.
                case "OVERLIMIT":
                    {
                        IsBusy = false;
                        IsSendButtonEnabled = true;
                        MessageBox.Show("Sorry, there have been too many requests for a security code. Please try again in one hour.", "Message+");
                        this.ClearContents();
                       
                        break;
                    }

                case "ERROR":
                    {
                        IsBusy = false;
                        IsSendButtonEnabled = true;
                        // Uses the same count as the null-result path, so ERROR statuses and
                        // worker failures draw on one retry budget; choosing Yes at the prompt
                        // starts again with count at 0.
                        if (count < 3)
                        {
                            count++;
                            GeneratePinServerRequest();
                        }
                        else
                        {
                            count = 0;
                            if (MessageBox.Show("Error generating PIN. Click 'Yes' to retry generating pin or 'No' to exit the application.",
                                "Disconnected", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                GeneratePinServerRequest();
                            }
                            else
                            {
                                System.Environment.Exit(0);
                            }
                        }

                       
                        break;
                    }

                case "NOTELIGIBLE":
                    {
                        IsBusy = false;
                        IsSendButtonEnabled = true;
                        MessageBox.Show("This mobile number is not eligible for service.", "Message+");
                        this.ClearContents();
                        break;
                    }

                case "BE_NOT_ELIGIBLE":
                    {
                        IsBusy = false;
                        IsSendButtonEnabled = true;
                        MessageBox.Show("This mobile number is not eligible for service. Please contact the Account Owner of this mobile number to change permissions.", "Message+");
                        this.ClearContents();
                        break;
                    }

                case "NOTVZWMDN":
                    {
                        IsBusy = false;
                        IsSendButtonEnabled = true;
                        MessageBox.Show("Sorry, Integrated Messaging service is only available for Dalradex Wireless numbers.", "Message+");
                        this.ClearContents();
                        break;
                    }

                case "NOTEXT":
                    {
                        IsBusy = false;
                        IsSendButtonEnabled = true;
                        MessageBox.Show("This mobile number does not have permission to send messages. Please contact the Account Owner of this mobile number to change permissions.", "Message+");
                        this.ClearContents();
                        break;
                    }
                // Any status not matched above, a null status included, is retried like ERROR but
                // ends in an "Unknown Error" prompt.
                default:
                    {
                        IsBusy = false;
                        IsSendButtonEnabled = true;
                        if (count < 3)
                        {
                            count++;
                            GeneratePinServerRequest();
                        }
                        else
                        {
                            count = 0;
                            if (MessageBox.Show("Unknown Error generating PIN. Click 'Yes' to retry generating pin or 'No' to exit the application.",
                                "Disconnected", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                GeneratePinServerRequest();
                            }
                            else
                            {
                                System.Environment.Exit(0);
                            }
                        }

                        break;
                    }
            }
        }
        #endregion

        //Method to close Generate PIN window
        private void CloseWindow()
        {
            if (RequestClose != null)
            {
                RequestClose(this, EventArgs.Empty);
            }
        }

        private void ClearContents()
        {
            if (RequestContentClear != null)
            {
                RequestContentClear(this, EventArgs.Empty);
            }

        }
        #endregion

        #region Public Methods

        private bool CanExecuteSendMeText()
        {
            return true;
        }

        //Method to validate mobile number
        public bool IsValidMobileNumber(string value)
        {
            bool validMobileNumber = false;

            // Null or empty returns false before Regex.IsMatch, which would throw on a null input.
            if (string.IsNullOrEmpty(value)) return false;

            string testNumber = value;

            if (Regex.IsMatch(testNumber, "^[0-9]{10}$")) validMobileNumber = true;

            return validMobileNumber;
        }
        #endregion
    }

}
