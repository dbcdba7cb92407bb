using WinWELNEFENClient.Utilities;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// The settings window (SettingsMainView): the page it shows and the view-models of its pages,
    /// which the rest of the client reads too (signature, auto-reply, notification and sounds).
    /// </summary>
    public class SettingsMainViewModel : BaseViewModel
    {
        private SettingsOptions _selectedOption;
        private string _rbDisconnectReconnectText;

        public SettingsMainViewModel()
        {
            MessagingSettingsVM = new MessagingSettingsViewModel();
            NotificationSettingsVM = new NotificationSettingsViewModel();
            // Worded as ManageDevicesViewModel.TextConnectReconnect1 decides it.
            RbDisconnectReconnectText = SharedDataService.IsBrowseOffline ? "Reconnect Device" : "Disconnect Device";
        }

        public MessagingSettingsViewModel MessagingSettingsVM { get; private set; }

        public NotificationSettingsViewModel NotificationSettingsVM { get; private set; }

        /// <summary>
        /// Gets or sets the page shown; Notification by default and after the window closes.
        /// </summary>
        public SettingsOptions SelectedOption
        {
            get { return _selectedOption; }
            set
            {
                _selectedOption = value;
                RaisePropertyChanged(() => SelectedOption);
            }
        }

        /// <summary>
        /// Gets or sets the label of the disconnect menu button.
        /// </summary>
        public string RbDisconnectReconnectText
        {
            get { return _rbDisconnectReconnectText; }
            set
            {
                _rbDisconnectReconnectText = value;
                RaisePropertyChanged(() => RbDisconnectReconnectText);
            }
        }
    }
}
