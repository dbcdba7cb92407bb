/*
 * Window with hyperlinks opened through a started process, a close button, and a check box that
 * sets UserSettings.DoNotShowBUAMessage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WinWELNEFENClient.Utilities;
using System.Diagnostics;

namespace WinWELNEFENClient.Views {
    /// <summary>
    /// Interaction logic for GetBackUpAssistantView.xaml
    /// </summary>
    public partial class GetBackUpAssistantView : Window {
        public GetBackUpAssistantView() {
            InitializeComponent();
            // When SharedDataService.IsBUACalledFromContacts is set, the check box is hidden, so
            // the setting can't be changed from that path; otherwise it starts unchecked on each
            // opening.
            if (SharedDataService.IsBUACalledFromContacts) {
                chkDontShow.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                chkDontShow.Visibility = System.Windows.Visibility.Visible;
                chkDontShow.IsChecked = false;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // Starts a process for the link's absolute URI; marking the event handled stops
            // further handling of the navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            // IsChecked is nullable, so only a definite true stores true, and false or
            // indeterminate stores false.
            if (chkDontShow.IsChecked == true) {
                WinWELNEFENDataLibrary.Models.UserSettings.DoNotShowBUAMessage = true;
            }
            else {
                WinWELNEFENDataLibrary.Models.UserSettings.DoNotShowBUAMessage = false;
            }
        }
    }
}
