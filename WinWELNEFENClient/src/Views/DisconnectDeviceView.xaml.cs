/*
 * Dialog whose Disconnect button acts on the button text held by a ManageDevicesViewModel: with
 * "Disconnect" it refreshes the secondary device list and removes one device, with "Reconnect" it
 * marks the offline message as shown and restarts through CommonUtility, and either path closes
 * the window. A view model is created only when the XAML supplies no DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for DisconnectDeviceView.xaml
    /// </summary>
    public partial class DisconnectDeviceView : Window
    {
        public DisconnectDeviceView()
        {
            InitializeComponent();
            if (this.DataContext == null)
            {
                this.DataContext = new ManageDevicesViewModel();

            }
        }


        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // Any other text leaves the window open and does nothing.
            if (((ManageDevicesViewModel)this.DataContext).TextConnectReconnect1 == "Disconnect")
            {
                ((ManageDevicesViewModel)this.DataContext).GetAllSecondaryDevices();
                ((ManageDevicesViewModel)this.DataContext).RemoveSingleDevice();
                this.Close();
            }
            else if (((ManageDevicesViewModel)this.DataContext).TextConnectReconnect1 == "Reconnect")
            {
                SharedDataService.IsOfflineMessageShown = true;
                CommonUtility.DisconnectDeviceAndRestartWELNEFEN();
                this.Close();

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    
        
    }
}
