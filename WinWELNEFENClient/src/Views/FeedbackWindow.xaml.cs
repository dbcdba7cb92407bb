/*
 * Collects free-text feedback and passes it to Process.Start as a mailto link, with close,
 * minimize, drag and restore handling for the window. The feedback box gets keyboard focus when
 * the window is built and again each time it returns to the normal state. Three hyperlink handlers
 * open their link targets the same way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WinWELNEFENCommon.Utilities;
using System.Diagnostics;
using System.Windows.Navigation;




namespace WinWELNEFENClient.Views
{
    public partial class FeedbackWindow : Window
    {
        public FeedbackWindow()
        {
            InitializeComponent();
            // InitializeComponent must run first, because it creates txtFeedback from the XAML.
            txtFeedback.Focus();
        }

        #region Window Events

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                // Setting Topmost and then clearing it raises the restored window above other
                // windows without leaving it pinned on top.
                this.Topmost = true;
                this.WindowState = WindowState.Normal;
                this.Topmost = false;
                txtFeedback.Focus();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is down, so the
                // drag starts only on a left press.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Dragging is limited to the normal state, so a maximized or minimized window
                    // is not moved.
                    if (this.WindowState == WindowState.Normal)
                    {
                        this.DragMove();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message));
            }
        }

        /// <summary>
        /// Handles the minimizing the window
        /// </summary>
        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            e.Handled = true;
        }

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            MinimizeWindow(sender, e);
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only input shows a prompt and stops before any mail link is
            // built.
            if (String.IsNullOrWhiteSpace(txtFeedback.Text))
            {
                MessageBox.Show("Please enter your feedback", "Message+", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // EscapeDataString percent-encodes the body so spaces, ampersands and line breaks
                // stay inside the body parameter, for example "a & b" becomes "a%20%26%20b".
                var strUrl = "mailto:feedback@messages.example?subject=Feedback on Message+&body=" + Uri.EscapeDataString(txtFeedback.Text);

                System.Diagnostics.Process.Start(strUrl);

                // Close is reached only if Process.Start returns without throwing, so on an
                // exception the window stays open with the text intact.
                this.Close();
            }
            catch (Exception)
            {
            }
        }

        #region Hyperlink Events

        private void hlCustomerCare_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                // The event is marked handled only after the launch call succeeds.
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void hlPrivacyPolicy_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void hlTC_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #endregion
    }
}
