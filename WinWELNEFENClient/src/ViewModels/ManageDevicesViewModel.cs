/*
 * Backs the device-management view. On construction it fetches the account's registered devices on
 * a background worker and keeps only the entry whose ID matches this PC's UserSettings.DeviceID,
 * exposing it through SecondaryDevice and SecondaryDevices. RemoveSingleDevice asks for
 * confirmation, then sends a removal request for SecondaryDevice.DeviceId on a second worker. On
 * an "OK" status it drops the device from the list and hands off to
 * CommonUtility.DisconnectDeviceAndRestartWELNEFEN. IsBusy is set before each worker starts and
 * cleared on the completion paths, while SharedDataService.IsBrowseOffline picks the
 * Disconnect/Reconnect texts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using WinWELNEFENClient.Provisioning;
using WinWELNEFENClient.Utilities;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.Models;
namespace WinWELNEFENClient.ViewModels
{
    public class ManageDevicesViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Created on first read by the SecondaryDevices getter, so a binding never receives null.
        /// </summary>
        ObservableCollection<SecondaryDevice> _secondaryDevices;
        bool _isBusy;
        bool _isDevicesLoaded;
        /// <summary>
        /// Only a cache: the getter overwrites it from the offline flag on every read.
        /// </summary>
        string _textConnectReconnect1;
        string _messageBodyText;
        /// <summary>
        /// Holds the device matched during loading, and removal acts on it; until a match is found
        /// the getter supplies an empty instance whose DeviceId is null.
        /// </summary>
        SecondaryDevice _secondaryDevice;

        #endregion

        #region Constructors

        public ManageDevicesViewModel()
        {
            // Loading starts here, so the view is busy from the start and the list fills only
            // after the worker completes.
            GetAllSecondaryDevices();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Secondary devices list
        /// </summary>
        public ObservableCollection<SecondaryDevice> SecondaryDevices
        {
            get
            {
                if (_secondaryDevices == null)
                {
                    _secondaryDevices = new ObservableCollection<SecondaryDevice>();
                }
                return _secondaryDevices;
            }

            set
            {
                _secondaryDevices = value;
                RaisePropertyChanged(() => SecondaryDevices);
            }
        }

        /// <summary>
        /// When is busy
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

        /// <summary>
        /// When devices are loaded
        /// </summary>
        public bool IsDevicesLoaded
        {
            get
            {
                return _isDevicesLoaded;
            }

            set
            {
                _isDevicesLoaded = value;
                RaisePropertyChanged(() => IsDevicesLoaded);
            }
        }


        /// <summary>
        /// Gets the text connect reconnect1.
        /// </summary>
        /// <value>
        /// The text connect reconnect1.
        /// </value>
        public string TextConnectReconnect1
        {
            get
            {
                // Recomputed on each read, and no setter here raises a notification for it, so a
                // binding shows a new offline state only when it reads the property again.
                if (!SharedDataService.IsBrowseOffline)
                {
                    _textConnectReconnect1 = "Disconnect";
                }
                else
                {
                    _textConnectReconnect1 = "Reconnect";
                }
                return _textConnectReconnect1;
            }

        }

        /// <summary>
        /// Gets the message body text.
        /// </summary>
        /// <value>
        /// The message body text.
        /// </value>
        public string MessageBodyText
        {
            get
            {
                // Chooses the text from the same offline flag as TextConnectReconnect1, so the
                // button label and this message always match.
                if (!SharedDataService.IsBrowseOffline)
                {
                    _messageBodyText = "Disconnecting will stop the Integrated Messaging service from syncing and will remove all messages from this device only. You may reconnect this device to the Integrated Messaging service at any time.";
                }
                else
                {
                    _messageBodyText = "You are currently browsing offline. Reconnect with Integrated Messaging";
                }
                return _messageBodyText;
            }

        }

        /// <summary>
        /// Gets and sets secondary device
        /// </summary>
        public SecondaryDevice SecondaryDevice
        {
            get
            {
                if (_secondaryDevice == null)
                {
                    _secondaryDevice = new SecondaryDevice();
                }
                return _secondaryDevice;
            }

            set
            {
                // SecondaryDevice defines no equality operator, so this is a reference comparison
                // and reassigning the same instance raises no notification.
                if (_secondaryDevice != value)
                {
                    _secondaryDevice = value;
                    RaisePropertyChanged(() => SecondaryDevice);
                }
            }
        }

        #endregion

        #region Public Methods

        public void RemoveSingleDevice()
        {
            try
            {
                // When browsing offline the device is treated as already disconnected and no
                // request is sent.
                if (SharedDataService.IsBrowseOffline == true)
                {
                    // show error
                    System.Windows.Forms.MessageBox.Show("Your device has already been disconnected from the Integrated Messaging Service", "Message+");
                }
                else
                {
                    // Answering No returns without changing IsBusy or starting any work.
                    MessageBoxResult result = MessageBox.Show("Disconnecting the device will Unsubscribe the Integrated Messaging service with this PC. \n\nAre you sure to disconnect " + SecondaryDevice.DeviceName + " ? ",
                                    "Disconnect Device", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        IsBusy = true;

                        // RunWorkerCompleted is raised through the synchronization context
                        // captured here, which is how the completed handler can show message boxes
                        // and change bound properties.
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler(bw_RemoveSecondaryDevice);
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RemoveSecondaryDevice_RunWorkerCompleted);
                        bw.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches only failures in the synchronous setup; exceptions inside the worker are
                // handled in bw_RemoveSecondaryDevice.
                WinWELNEFENCommon.Utilities.ExceptionHandler.HandleException(ex, "Error in remove device: " + SecondaryDevice.DeviceName, ExceptionPriority.Low);
            }
        }

        public void GetAllSecondaryDevices()
        {
            try
            {
                // Reset before each fetch and set true again only after
                // GetSecondaryDevices_HandleResult processes a non-null result.
                IsDevicesLoaded = false;
                IsBusy = true;

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_GetSecondaryDevices);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_GetSecondaryDevices_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error in loading all secondary devices.", ExceptionPriority.Low);
                Logger.Log(new LogEntry("Error in loading all secondary devices."));
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Runs on the worker thread, and any exception is turned into a null Result, which the
        /// completed handler reports as a load failure.
        /// </summary>
        private void bw_GetSecondaryDevices(object sender, DoWorkEventArgs e)
        {
            try
            {
                // run spln request to get all secondary devices
                e.Result = ProvisioningRequests.GetSecondaryDevices(UserSettings.MDN, UserSettings.LoginToken);
            }
            catch (Exception ex)
            {
                e.Result = null;
                ExceptionHandler.HandleException(ex, "Error in loading all secondary devices", ExceptionPriority.Low);
                Logger.Log(new LogEntry("Error in loading all secondary devices."));
            }
        }

        private void bw_GetSecondaryDevices_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List<ProvisioningResult> results;

            try
            {
                // A null Result is what the DoWork handler leaves after it catches an exception.
                if (e.Result == null)
                {
                    MessageBox.Show("Error in loading all secondary devices.", "Message+");
                    Logger.Log(new LogEntry("Error in loading all secondary devices."));
                    IsBusy = false;
                    return;
                }

                // If Result is not a List<ProvisioningResult> the cast throws, and the catch below
                // logs it and clears IsBusy without showing a message box.
                results = (List<ProvisioningResult>)e.Result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error in loading all secondary devices.", ExceptionPriority.Low);
                Logger.Log(new LogEntry("Error in loading all secondary devices."));
                IsBusy = false;
                return;
            }

            // Called outside the try, so exceptions from result handling are caught by the
            // handler's own try rather than by this method's.
            GetSecondaryDevices_HandleResult(results);
        }

        private void GetSecondaryDevices_HandleResult(List<ProvisioningResult> results)
        {
            try
            {
                if (results == null)
                {
                    MessageBox.Show("Error in loading all secondary devices.", "Message+");
                    Logger.Log(new LogEntry("Error in loading all secondary devices."));
                    return;
                }

                // The unconditional break ends the loop after one pass, so only the first entry's
                // status is checked. On "OK" the whole list goes to LoadSecondaryDevices. Any
                // other status, or an empty list, still marks devices as loaded with nothing
                // added.
                foreach (ProvisioningResult result in results)
                {
                    switch (result.status)
                    {
                        case "OK":
                            LoadSecondaryDevices(results);
                            break;
                    }

                    break;
                }

                IsDevicesLoaded = true;
                IsBusy = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error in loading all secondary devices.", ExceptionPriority.Low);
                Logger.Log(new LogEntry("Error in loading all secondary devices."));
            }
        }

        /// <summary>
        /// Uses only the devices of the first result. Each createTime is cut to its first 25
        /// characters before parsing, and an entry whose prefix fails to parse is skipped. A value
        /// shorter than 25 characters makes Substring throw, which ends the loop through the catch
        /// below.
        /// </summary>
        private void LoadSecondaryDevices(List<ProvisioningResult> results)
        {
            try
            {
                List<Devices> devices = new List<Devices>();
                if (results != null)
                {
                    foreach (ProvisioningResult result in results)
                    {
                        devices = result.devices;
                        break;
                    }
                }

                if (devices != null)
                {
                    foreach (Devices dev in devices)
                    {
                        DateTime parsedcreationTime = new DateTime();
                        // TryParse reads the prefix with the current culture's rules.
                        bool parseSucceeded = DateTime.TryParse(dev.createTime.Substring(0, 25), out parsedcreationTime);

                        if (parseSucceeded)
                        {
                            // convert gmt time to local time
                            DateTime conLocalTime = parsedcreationTime.ToLocalTime();
                            // Produces a display string with the full month name, a two-digit day,
                            // four-digit year and 12-hour time with an AM/PM marker.
                            string formatsTime = conLocalTime.ToString("MMMM dd, yyyy hh:mm:ss tt");
                            // An object is built for every parsed entry but used only when its
                            // deviceId equals this PC's DeviceID.
                            SecondaryDevice secDevice = new SecondaryDevice();

                            //show only this device
                            if (dev.deviceId == UserSettings.DeviceID)
                            {
                                //assign values
                                secDevice.IsMyDevice = true;
                                secDevice.DeviceId = dev.deviceId;
                                secDevice.DeviceName = dev.deviceName;
                                secDevice.CreateTime = formatsTime;

                                // The match becomes both the selected device and a list item, and
                                // the break stops the search at the first match.
                                SecondaryDevice = secDevice;

                                // This method appends and never clears the list, so calling
                                // GetAllSecondaryDevices again adds another entry for the same
                                // device.
                                SecondaryDevices.Add(secDevice);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error in loading all secondary devices.", ExceptionPriority.Low);
                Logger.Log(new LogEntry("Error in loading all secondary devices."));
            }
        }

        /// <summary>
        /// Reads SecondaryDevice on the worker thread; it is the device chosen during loading, or
        /// the empty placeholder if none matched.
        /// </summary>
        private void bw_RemoveSecondaryDevice(object sender, DoWorkEventArgs e)
        {
            try
            {
                // run spln request to remove device
                e.Result = ProvisioningRequests.RemoveSingleDevice(UserSettings.MDN, UserSettings.LoginToken, SecondaryDevice.DeviceId);
            }
            catch (Exception ex)
            {
                e.Result = null;
                ExceptionHandler.HandleException(ex, "Error in removing secondary device.", ExceptionPriority.Low);
                Logger.Log(new LogEntry("Error in removing secondary device."));
            }
        }

        private void bw_RemoveSecondaryDevice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProvisioningResult result = null;
            try
            {
                if (e.Result == null)
                {
                    MessageBox.Show("Error in removing secondary device.", "Message+");
                    Logger.Log(new LogEntry("Error in removing secondary device."));
                    IsBusy = false;
                    return;
                }

                List<ProvisioningResult> results = (List<ProvisioningResult>)e.Result;
                if (results != null)
                {
                    // An empty list makes this index throw, and the catch then logs it and clears
                    // IsBusy.
                    result = results[0];
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error in removing secondary device.", ExceptionPriority.Low);
                Logger.Log(new LogEntry("Error in removing secondary device."));
                IsBusy = false;
                return;
            }

            RemoveSecondaryDevice_HandleResult(result);
        }

        private void RemoveSecondaryDevice_HandleResult(ProvisioningResult result)
        {
            try
            {
                // A missing status is reported the same way as a missing result.
                if (result == null || result.status == null)
                {
                    MessageBox.Show("Error in removing secondary device.", "Message+");
                    Logger.Log(new LogEntry("Error in removing secondary device."));
                    IsBusy = false;
                    return;
                }

                switch (result.status)
                {
                    // Only "OK" changes state: the device leaves the list and the settings label
                    // switches to "Reconnect Device" before the restart call runs.
                    case "OK":
                        SecondaryDevices.Remove(SecondaryDevice);

                        SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.RbDisconnectReconnectText = "Reconnect Device";
                        CommonUtility.DisconnectDeviceAndRestartWELNEFEN(true);
                        break;
                    // Every other status only shows a message naming the device, and the list
                    // stays as it was.
                    case "FAIL":
                        MessageBox.Show("Failed to disconnect the Device. " + SecondaryDevice.DeviceName, "WELNEFEN Settings");
                        break;
                    case "ERROR":
                        MessageBox.Show("Error in disconnecting the Device. " + SecondaryDevice.DeviceName, "WELNEFEN Settings");
                        break;
                    case "VBLOCK":
                        MessageBox.Show("The user is blocked to remove Device. " + SecondaryDevice.DeviceName, "WELNEFEN Settings");
                        break;
                    case "SUSPENDED":
                        MessageBox.Show("The user is suspended. Cannot remove the Device. " + SecondaryDevice.DeviceName, "WELNEFEN Settings");
                        break;
                    default:
                        MessageBox.Show("Error in disconnecting the Device. " + SecondaryDevice.DeviceName, "WELNEFEN Settings");
                        break;
                }

                // Reached after every status, including "OK" once the restart call returns.
                IsBusy = false;
            }
            catch (Exception)
            {
                Logger.Log(new LogEntry("Error in removing secondary device."));
            }
        }

        #endregion
    }
}
