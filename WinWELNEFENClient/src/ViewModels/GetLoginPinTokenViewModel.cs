/*
 * Runs the security-code step of sign-in. Done assigns a new device ID and starts a
 * BackgroundWorker, whose GeneratePin saves that ID and asks GetLoginPINToken for a login token.
 * The completion handler stores the token and then branches on the returned status. An OK status
 * leads to WELNEFENUserQuery, and to WELNEFENProvisioning when that answers NO; either success
 * makes the main window the application's MainWindow. Other statuses show a message box and then
 * close this window, clear the entry, or leave it as is, which the view learns only through the
 * RequestClose and RequestContentClear events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WinWELNEFENClient.Helpers;
using System.Text.RegularExpressions;
using WinWELNEFENClient.Utilities;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENCommon.Enums;
using WinWELNEFENClient.Views;
using System.ComponentModel;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.ViewModels
{
    public class GetLoginPinTokenViewModel : BaseViewModel
    {
        #region private members

        /// <summary>
        /// Readonly and set to null in the constructor, so Number always yields UserSettings.MDN
        /// and its setter returns without storing anything.
        /// </summary>
        private readonly WinWELNEFENDataLibrary.Models.Address contact;
        /// <summary>
        /// Overwritten on every FormattedMDN read, so a value written through the setter lasts only
        /// until the next get.
        /// </summary>
        private string _formattedMDN;
        
        /// <summary>
        /// Holds the entered code; OnDone checks it and GeneratePin sends it through SecurityCode.
        /// </summary>
        private string _securityCode;
        private bool _isDoneButtonEnabled;
        private bool _isCancelButtonEnabled;
        private bool _isBusy;

        private DelegateCommand _cancelCommand;
        private DelegateCommand _doneCommand;
        #endregion

        #region Constructor

        public GetLoginPinTokenViewModel()
        {
            // Both can-execute checks return true, so whether Done and Cancel look usable depends
            // on the IsDoneButtonEnabled and IsCancelButtonEnabled flags, not on command state.
            DoneCommand = new DelegateCommand(OnDone, CanExecuteDone);
            CancelCommand = new DelegateCommand(OnCancel, CanExecuteCancel);

            contact = null;

            IsCancelButtonEnabled = true;
        }
        #endregion


        #region public properties

        public string Number
        {
            get
            {
                if (null == contact)
                    return WinWELNEFENDataLibrary.Models.UserSettings.MDN;

                return contact == null ? string.Empty : contact.Content;
            }
            set
            {
                if (contact == null)
                    return;

                contact.Content = value;
                RaisePropertyChanged(() => Number);
            }
        }

        public string FormattedMDN
        {
            get
            {
                // Each read rebuilds the value from UserSettings.MDN and strips non-digits first.
                // Only when the stored MDN is exactly 10 characters is the grouping pattern
                // applied, e.g. 5551234567 becomes (555) 123-4567. Any other length returns just
                // the digits, e.g. 555-123-45678 gives 55512345678.
                var _RegExStripNonDigits = new Regex("\\D");
                
                _formattedMDN = _RegExStripNonDigits.Replace(WinWELNEFENDataLibrary.Models.UserSettings.MDN, string.Empty);

                // formats 10 digit number
                if (WinWELNEFENDataLibrary.Models.UserSettings.MDN.Length == 10)
                {
                    return _formattedMDN = Regex.Replace(WinWELNEFENDataLibrary.Models.UserSettings.MDN, @"(\d{3})(\d{3})(\d{4})", "($1) $2-$3");
                }
                return _formattedMDN;
            }
            set
            {
                _formattedMDN = value;
                RaisePropertyChanged(() => FormattedMDN);
            }
        }

        public string SecurityCode
        {
            get
            {

                return _securityCode;
            }
            set
            {
                _securityCode = value;

                // Done turns on at six or more characters, e.g. 12345 leaves it off and 123456
                // turns it on; a null value throws at the Length read.
                if (_securityCode.Length >= 6)
                    this.IsDoneButtonEnabled = true;
                else
                    this.IsDoneButtonEnabled = false;

                RaisePropertyChanged(() => IsDoneButtonEnabled);
                RaisePropertyChanged(() => SecurityCode);
            }
        }



        public bool IsDoneButtonEnabled
        {
            get
            {
                return _isDoneButtonEnabled;
            }
            set
            {
                _isDoneButtonEnabled = value;
                RaisePropertyChanged(() => IsDoneButtonEnabled);
            }
        }

        public bool IsCancelButtonEnabled
        {
            get
            {
                return _isCancelButtonEnabled;
            }
            set
            {
                _isCancelButtonEnabled = value;
            }
        }

        /// <summary>
        /// Set true for the whole attempt in OnDone, and set back to false by the null-result
        /// branch, the settings-failure branch and the end of HandleResult.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string HeaderText
        {
            get
            {
                // Rebuilt from FormattedMDN on every read and raises no change notification of its
                // own.
                return string.Format("Check your phone {0} for a text message from Message+ with your security code.", this.FormattedMDN);
            }
        }

        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set { _cancelCommand = value; }
        }

        public DelegateCommand DoneCommand
        {
            get { return _doneCommand; }
            set { _doneCommand = value; }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Cancel goes back to the pin-generation window; CanExecuteCancel always allows it.
        /// </summary>
        void OnCancel()
        {
            NavigateToGeneratePinView();
        }

        bool CanExecuteCancel()
        {
            return true;
        }
        
        /// <summary>
        /// Closes this window through RequestClose before showing GeneratePinView; ShowDialog is
        /// modal, so this call returns only after that new window closes.
        /// </summary>
        void NavigateToGeneratePinView()
        {
            GeneratePinView _generatePinView = new GeneratePinView();
            this.CloseWindow();
            _generatePinView.ShowDialog();
        }
        /// <summary>
        /// Invoked when the Done button is clicked.
        /// Validates the security code in the background.
        /// </summary>
        public void OnDone()
        {
            // An empty or whitespace-only code stops here with a message and leaves the busy and
            // button flags unchanged.
            if(String.IsNullOrWhiteSpace(SecurityCode))
            {
                MessageBox.Show("Please Enter the Security Code.", "Message+");
                return;
            }

            // Done and Cancel are disabled before the worker starts, so the view can block a
            // second attempt or navigation while the request is out.
            IsBusy = true;
            IsDoneButtonEnabled = false;
            IsCancelButtonEnabled = false;

            try
            {
                // A fresh device ID is made on every attempt and assigned before the worker
                // starts, because GeneratePin saves and sends this value from the worker thread.
                WinWELNEFENDataLibrary.Models.UserSettings.DeviceID = System.Guid.NewGuid().ToString();
                BackgroundWorker bw = new BackgroundWorker();

                bw.DoWork += new DoWorkEventHandler(GeneratePin);
                // RunWorkerCompleted is raised on the thread that called RunWorkerAsync when that
                // thread has a synchronization context, as the WPF UI thread does. This lets the
                // completion handler and HandleResult show message boxes and open windows
                // directly.
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

                // BackgroundWorker will handle the UI thread blocking
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // This catch covers only creating and starting the worker, and a failure here
                // leaves IsBusy set and the buttons disabled. Exceptions inside GeneratePin are
                // caught there instead.
                ExceptionHandler.HandleException(ex, "Validating Security Code Failed", ExceptionPriority.High);
            }
        }

        public void GeneratePin(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. It saves the device ID settings, then passes the number,
            // the entered code and the device ID to GetLoginPINToken and returns its answer
            // through e.Result.
            try
            {
                UserSettings.SaveDeviceIdSettings();
                e.Result = Provisioning.ProvisioningRequests.GetLoginPINToken(this.Number, this.SecurityCode, WinWELNEFENDataLibrary.Models.UserSettings.DeviceID);
            }
            catch (Exception ex)
            {
                // Any exception becomes a null result, which the completion handler reports as no
                // server response before re-enabling the buttons.
                e.Result = null;
                WinWELNEFENCommon.Utilities.ExceptionHandler.HandleException(ex, "Server is not responding, could not complete the action. Please try again", ExceptionPriority.High);
            }
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null result comes from the catch in GeneratePin or from GetLoginPINToken returning
            // null; both restore the busy and button flags so the user can retry.
            if (e.Result == null)
            {
                MessageBox.Show("Server is not responding, could not complete the action. Please try again", "Message+");
                IsBusy = false;
                IsDoneButtonEnabled = true;
                IsCancelButtonEnabled = true;
                return;
            }

            // The cast sits outside the try below, so a result of another type throws from this
            // handler.
            var welnefenProvisionResult = (Provisioning.ProvisioningResult)e.Result;

            try
            {
                //Save login token settings for future use.
                UserSettings.LoginToken = welnefenProvisionResult.loginToken;
                
                // The token is stored before HandleResult runs, because WELNEFENUserQuery and
                // WELNEFENProvisioning read UserSettings.LoginToken rather than the result object.
                UserSettings.SaveLoginTokenSettings();

                // Its return value is discarded; an exception here takes the same path as a failed
                // settings save.
                SharedDataService.GetAddressViewModelFor(UserSettings.MDN);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.ExceptionHandler.HandleException(ex, "Error saving to settings.", ExceptionPriority.High);
                // When saving fails, the entry is cleared, the flags are restored and HandleResult
                // is skipped, so no status message appears.
                this.ClearContents();
                IsBusy = false;
                IsDoneButtonEnabled = true;
                IsCancelButtonEnabled = true;
                return;
            }
            this.HandleResult(welnefenProvisionResult);
        }

        /// <summary>
        /// Branches on the status string of the login-token answer, and a status that matches no
        /// case shows nothing. The nested requests in the OK branch are synchronous and run on the
        /// thread that raised RunWorkerCompleted.
        /// </summary>
        private void HandleResult(Provisioning.ProvisioningResult result)
        {
            //Calls WELNEFENUserQuery API
            switch (result.status)
            {
                #region Generate Pin token
                case "OK":
                    // With the token accepted, WELNEFENUserQuery is asked about this number using
                    // the token just saved, and its string answer picks the next step.
                    string welneFenQueryResult = Provisioning.ProvisioningRequests.WELNEFENUserQuery(this.Number, UserSettings.LoginToken);

                    //Display WELNEFENMainWindow , if WELNEFENProvisioning is Successful
                    switch (welneFenQueryResult)
                    {
                        case "YES":
                            // This block and the OK case of provisioning below are identical, so a
                            // change to how the main window is built has to be made in both.
                            WELNEFENMainViewModel viewModel = new WELNEFENMainViewModel();
                            viewModel.SettingsMainVM = new SettingsMainViewModel();

                            //Store ViewModel reference to SharedDataService
                            //to fetch later in other views
                            SharedDataService.SetWELNEFENMainViewModel(viewModel);

                            
                            WELNEFENMainView welneFenMainView = new WELNEFENMainView();
                            welneFenMainView.DataContext = viewModel;

                            //Set MainWindow to WELNEFENMainView,so the APP will not close
                            //when current window closes.
                            Application.Current.MainWindow = welneFenMainView;
                            welneFenMainView.Show();
                            CloseWindow();                            

                            break;
                        case "NO":
                            // NO leads to a provisioning request, and only the first entry's
                            // ToString() is compared. A null or empty list leaves result1 empty,
                            // so no case matches and no message appears.
                            List<Provisioning.ProvisioningResult> welnefenProvResult = Provisioning.ProvisioningRequests.WELNEFENProvisioning(this.Number, UserSettings.LoginToken);

                            string result1 = string.Empty;
                            if ((welnefenProvResult != null) && (welnefenProvResult.Count > 0))
                            {
                                result1 = welnefenProvResult[0].ToString();
                            }
                            switch (result1)
                            {
                                case "OK":
                                    WELNEFENMainViewModel viewModel1 = new WELNEFENMainViewModel();
                                    viewModel1.SettingsMainVM = new SettingsMainViewModel();

                                    //Store ViewModel reference to SharedDataService
                                    //to fetch later in other views
                                    SharedDataService.SetWELNEFENMainViewModel(viewModel1);

                                    WELNEFENMainView welneFenMainView1 = new WELNEFENMainView();
                                    welneFenMainView1.DataContext = viewModel1;

                                    //Set MainWindow to WELNEFENMainView,so the APP will not close
                                    //when current window closes.
                                    Application.Current.MainWindow = welneFenMainView1;
                                    welneFenMainView1.Show();
                                    CloseWindow();
                                    break;
                                // Each failure answer from provisioning shows its message and then
                                // closes this window.
                                case "FAIL":
                                    MessageBox.Show("Provisioning Failed.", "Message+");
                                    CloseWindow();
                                    break;
                                case "ERROR":
                                    MessageBox.Show("Error while WELNEFEN Provisioning Query", "Message+");
                                    CloseWindow();
                                    break;
                                case "VBLOCK":
                                    MessageBox.Show("This mobile number does not have permission to send messages. Please contact the Account Owner for this mobile number to change permissions.", "Message+");
                                    CloseWindow();
                                    break;
                                case "NOMMS":
                                    MessageBox.Show("Sorry, Integrated Messaging service is unable to start because this mobile number does not support multimedia messaging. Please contact the Account Owner for this mobile number to enable multimedia messaging. Tap on Subscribe in the app settings to start the service.", "Message+");
                                    CloseWindow();
                                    break;
                                case "SUSPENDED":
                                    MessageBox.Show("Messaging for this mobile number has temporarily been suspended. Please sign in to My Dalradex to turn on messaging.", "Message+");
                                    CloseWindow();
                                    break;
                            }

                            break;
                        case "FAIL":
                            //A Dialog box should prompt the user to either exit the application or
                            //"Restart the Application and goto Generate Pin window to re-Generate the Pin token
                            if (MessageBox.Show("This device has been disconnected from the Integrated Messaging service. Click 'Yes' to restart the application or 'No' to exit the application.", "Disconnected", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // Yes hands off to
                                // CommonUtility.DisconnectDeviceAndRestartWELNEFEN; this window is
                                // closed only on No.
                                CommonUtility.DisconnectDeviceAndRestartWELNEFEN();
                            }
                            else
                            {
                                this.CloseWindow();
                            }

                            break;
                        case "ERROR":
                            MessageBox.Show("Error while getting WELNEFEN User Query", "Message+");
                            CloseWindow();
                            break;
                        case "VBLOCK":
                            MessageBox.Show("This mobile number does not have permission to send messages. Please contact the Account Owner for this mobile number to change permissions.", "Message+");
                            CloseWindow();
                            break;
                        case "SUSPENDED":
                            MessageBox.Show("Messaging for this mobile number has temporarily been suspended. Please sign in to My Dalradex to turn on messaging.", "Message+");
                            CloseWindow();
                            break;
                    }
                    break;
                #endregion

                #region FAIL
                // An incorrect code keeps the window open for another entry, and the flag reset
                // after the switch re-enables Done.
                case "FAIL":
                    MessageBox.Show("Security Code is incorrect", "Message+");
                    //Clear the old security code value, for fresh and new entry
                    this.ClearContents();
                    break;
                #endregion

                #region EXCEEDDEVICELIMIT
                // Both this answer and NOMMS show a message without closing or clearing the
                // window.
                case "EXCEEDDEVICELIMIT":
                    MessageBox.Show("Sorry, you'll need to disconnect one of your devices from Integrated Messaging before you can add this one. Please go to the Manage Devices settings in My Dalradex on the web or in the Message+ app on your phone.", "Message+");
                    break;
                #endregion

                #region ERROR
                case "ERROR":
                    MessageBox.Show("Error validating Security Code.", "Message+");
                    this.ClearContents();
                    break;
                #endregion

                #region VBLOCK
                case "VBLOCK":
                    MessageBox.Show("This mobile number does not have permission to send messages. Please contact the Account Owner for this mobile number to change permissions.", "Message+");
                    CloseWindow();

                    break;
                #endregion

                #region NOMMS
                case "NOMMS":
                    MessageBox.Show("Sorry, Integrated Messaging service is unable to start because this mobile number does not support multimedia messaging. Please contact the Account Owner for this mobile number to enable multimedia messaging. Tap on Subscribe in the app settings to start the service.", "Message+");
                    break;
                #endregion

                #region SUSPENDED
                case "SUSPENDED":
                    MessageBox.Show("Messaging for this mobile number has temporarily been suspended. Please sign in to My Dalradex to turn on messaging.", "Message+");
                    CloseWindow();
                    break;
                #endregion

                #region NOT DALRADEX

                // Like FAIL and ERROR, this status clears the entry but keeps the window open.
                case "NOTVZWMDN":
                    MessageBox.Show("Sorry, Integrated Messaging service is only available for Dalradex Wireless numbers.", "Message+");
                    //Clear the first Screen and Display Error Message.
                    ClearContents();
                    break;
                #endregion

                #region NOT ELIGIBLE

                case "NOTELIGIBLE":
                    MessageBox.Show("Sorry, Integrated Messaging service is currently available only to consumer mobile numbers.", "Message+");
                    CloseWindow();
                    break;
                #endregion
            }

            // Reached after every case, including those that already closed this window or opened
            // the main one.
            IsBusy = false;
            IsDoneButtonEnabled = true;
        }
        bool CanExecuteDone()
        {
            return true;
        }



        /// <summary>
        /// Raised by CloseWindow with this view model as sender. Without a subscriber nothing
        /// happens, so closing depends on whoever shows the window handling it.
        /// </summary>
        public event EventHandler RequestClose;
        private void CloseWindow()
        {
            if (RequestClose != null)
                RequestClose(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by ClearContents after a rejected code or a failed save; like RequestClose, it
        /// does nothing without a subscriber.
        /// </summary>
        public event EventHandler RequestContentClear;
        private void ClearContents()
        {
            if (RequestContentClear != null)
                RequestContentClear(this, EventArgs.Empty);
        }
        #endregion
    }
}
