/*
 * A bindable row for one device, where each setter stores its value and raises a change
 * notification through BaseViewModel. DeviceId, DeviceName and CreateTime notify only when the new
 * string differs by ordinal comparison. IsMyDevice notifies on every assignment, even with an
 * unchanged value. CreateTime holds a string that is already formatted for display, not a
 * DateTime.
 */
namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// model classes
    /// </summary>
    public class SecondaryDevice : BaseViewModel
    {
        #region Fields

        string _deviceId;
        string _deviceName;
        string _createTime;
        bool _isMyDevice;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets Device ID
        /// </summary>
        public string DeviceId
        {
            get
            {
                return _deviceId;
            }

            set
            {
                // String inequality compares contents, so setting an equal string raises no
                // notification.
                if (_deviceId != value)
                {
                    _deviceId = value;
                    RaisePropertyChanged(()  => DeviceId);
                }
            }
        }

        /// <summary>
        /// Gets and sets device name
        /// </summary>
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                if (_deviceName != value)
                {
                    _deviceName = value;
                    RaisePropertyChanged(() => DeviceName);
                }
            }
        }

        /// <summary>
        /// Gets and sets device creation time
        /// </summary>
        public string CreateTime
        {
            get
            {
                return _createTime;
            }

            set
            {
                if (_createTime != value)
                {
                    _createTime = value;
                    RaisePropertyChanged(() => CreateTime);
                }
            }
        }

        /// <summary>
        /// Gets and sets is my device
        /// </summary>
        public bool IsMyDevice
        {
            get
            {
                return _isMyDevice;
            }

            // No equality check here, so assigning the same value still raises PropertyChanged.
            set
            {
                _isMyDevice = value;
                RaisePropertyChanged(() => IsMyDevice);
            }
        }

        #endregion
    }
}
