/*
 * Runs the settings window, which shows one settings panel at a time and keeps the current choice
 * in SettingsMainViewModel.SelectedOption. When a SettingsMainViewModel becomes the DataContext,
 * the stored option is turned into a checked radio button and a visible panel. Clicking an option
 * or pressing Enter on it works the other way, writing the option and then showing its panel.
 * Every such switch first calls HideAllCtls to collapse all panels. Closing resets the option to
 * Notification, maximizing is reverted to normal, and on Unloaded the same reflective
 * EffectiveValues clearing as in LoginView runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    public partial class SettingsMainView
    {
        /// <summary>
        /// True only while the DataContextChanged handler copies the view model's option onto the
        /// buttons and panels. It is cleared even if that copy throws, because the catch comes
        /// before the reset.
        /// </summary>
        private bool _locked;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsMainView"/> class.
        /// </summary>
        public SettingsMainView()
        {
            InitializeComponent();

            // Subscribing here means the shown panel follows SelectedOption whenever a new view
            // model is attached, not only at construction.
            DataContextChanged += SettingsMainView_DataContextChanged;
            Unloaded += Usercontrol_Unloaded;
        }

        /// <summary>
        /// Works the same way as the LoginView unload step: every entry of the reflected
        /// EffectiveValues array is set to null, and any error is swallowed.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var effectiveValuesArray = EffectiveValuesGetMethod.Invoke(this, null) as System.Array;

                if (effectiveValuesArray == null)
                {
                    throw new InvalidOperationException();
                }

                for (int i = 0; i <= effectiveValuesArray.Length - 1; i++)
                {
                    effectiveValuesArray.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Holds the getter of the non-public Value property on the first loaded type named
        /// EffectiveValueEntry. The getter throws InvalidOperationException when any step of the
        /// lookup finds nothing, which leaves the field null so a later access retries.
        /// </summary>
        private System.Reflection.MethodInfo effectiveValueEntryValueGetMethod;
        protected System.Reflection.MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies()
                                                           .SelectMany(a => a.GetTypes())
                                                           .Where(t => t.Name == "EffectiveValueEntry")
                                                           .FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    var valueProperty = effectiveValueEntryType.GetProperty("Value", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(nonPublic: true);

                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Holds the cached getter of DependencyObject's non-public EffectiveValues property, which
        /// the Unloaded handler invokes on this view.
        /// </summary>
        private System.Reflection.MethodInfo effectiveValuesGetMethod;
        protected System.Reflection.MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dep = typeof(DependencyObject);
                    var effectiveValues = dep.GetProperty("EffectiveValues", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);

                    if (effectiveValues == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValuesGetMethod = effectiveValues.GetGetMethod(nonPublic: true);

                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValuesGetMethod;
            }
        }

        #region Events

        private void SettingsMainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;

            // The type comparison is exact, so a subclass of SettingsMainViewModel is ignored
            // here, as it is in the click and key handlers.
            if (DataContext.GetType() != typeof(SettingsMainViewModel))
                return;

            _locked = true;

            // Every panel is collapsed first, so only the one chosen by the switch is visible
            // afterwards.
            HideAllCtls();

            try
            {
                // Each case checks the matching radio button and shows its panel. Note that
                // DisconnectDevice shows ManageDevicesView here.
                switch (((SettingsMainViewModel)DataContext).SelectedOption)
                {
                    case SettingsOptions.ConversationPreview:
                        optConversationPreview.IsChecked = true;
                        ConversationPreviewView.Visibility = Visibility.Visible;
                        break;

                    case SettingsOptions.AutoReply:
                        optAutoReply.IsChecked = true;
                        MessagingSettingsView.Visibility = Visibility.Visible;
                        break;

                    case SettingsOptions.DisconnectDevice:
                        optDisconnectDevice.IsChecked = true;
                        ManageDevicesView.Visibility = Visibility.Visible;
                        break;

                    case SettingsOptions.Notification:
                        optNotification.IsChecked = true;
                        NotificationSettingsView.Visibility = Visibility.Visible;
                        break;


                    case SettingsOptions.About:
                        optAbout.IsChecked = true;
                        AboutSettingsView.Visibility = Visibility.Visible;
                        break;


                    case SettingsOptions.TermsAndConditions:
                        optTermsAndConditions.IsChecked = true;
                        TermsAndConditionsView.Visibility = Visibility.Visible;
                        break;
                    // Any value without its own case, such as DeviceDisconnect or PrivacyPolicy,
                    // which the click handler can store, falls back to the notifications panel.
                    default:

                        optNotification.IsChecked = true;
                        NotificationSettingsView.Visibility = Visibility.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown, and _locked is still cleared below.
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

            _locked = false;
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error occurred while Minimizing the Window");
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // With no DataContext the method returns before Close, so the window stays open.
            if (DataContext == null)
                return;

            // Resetting the stored option means the notifications panel is shown the next time
            // this view model is attached as a DataContext.
            if (DataContext.GetType() == typeof(SettingsMainViewModel))
                ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.Notification;

            Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove needs the left button held down, so other buttons are ignored. Marking
                // the event handled stops it from routing further.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error occurred while dragging the Window");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Collapses all eight panels, including PrivacyPolicyView and DeviceDisconnectView, which
        /// the DataContextChanged switch never shows. Callers then make one panel visible.
        /// </summary>
        private void HideAllCtls()
        {
            try
            {
                NotificationSettingsView.Visibility = Visibility.Collapsed;
                MessagingSettingsView.Visibility = Visibility.Collapsed;

                AboutSettingsView.Visibility = Visibility.Collapsed;
                ManageDevicesView.Visibility = Visibility.Collapsed;
                TermsAndConditionsView.Visibility = Visibility.Collapsed;
                ConversationPreviewView.Visibility = Visibility.Collapsed;
                PrivacyPolicyView.Visibility = Visibility.Collapsed;
                DeviceDisconnectView.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        #endregion

        /// <summary>
        /// The option buttons are tested in a fixed order, and the first checked one decides the
        /// stored option and the visible panel. If none is checked, all panels stay collapsed.
        /// </summary>
        void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            if (DataContext.GetType() != typeof(SettingsMainViewModel))
                return;

            HideAllCtls();

            try
            {
                if (optConversationPreview.IsChecked == true)
                {
                    ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.ConversationPreview;
                    ConversationPreviewView.Visibility = Visibility.Visible;
                }
                else if (optAutoReply.IsChecked == true)
                {
                    ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.AutoReply;
                    MessagingSettingsView.Visibility = Visibility.Visible;
                }
                else if (optDisconnectDevice.IsChecked == true)
                {
                    ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.DeviceDisconnect;
                    DeviceDisconnectView.Visibility = Visibility.Visible;
                    // Browsing offline the button reads "Reconnect Device" and asks to reconnect.
                    if (Utilities.SharedDataService.IsBrowseOffline)
                        new DisconnectDeviceView().ShowDialog();
                }
                else if (optNotification.IsChecked == true)
                {
                    ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.Notification;
                    NotificationSettingsView.Visibility = Visibility.Visible;
                }
                else if (optAbout.IsChecked == true)
                {
                    ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.About;
                    AboutSettingsView.Visibility = Visibility.Visible;
                }
                else if (optTermsAndConditions.IsChecked == true)
                {
                    ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.TermsAndConditions;
                    TermsAndConditionsView.Visibility = Visibility.Visible;
                    TermsAndConditionsView.ScrolltoTop();
                }
                else if (optPrivacyPolicy.IsChecked == true)
                {
                    ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.PrivacyPolicy;
                    PrivacyPolicyView.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed. Because HideAllCtls has already run, a
                // failure before a Visibility assignment leaves no panel showing.
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            MinimizeWindow(sender, e);
        }

        /// <summary>
        /// Routes through CloseButton_Click, so this path also resets SelectedOption to
        /// Notification before closing.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            CloseButton_Click(sender, e);
        }

        /// <summary>
        /// Only the busy indicator is hidden on uncheck. The panel itself is collapsed by
        /// HideAllCtls on the next switch.
        /// </summary>
        private void optMessaging_Unchecked(object sender, RoutedEventArgs e)
        {
            MessagingSettingsView.BusyIndicator.Visibility = Visibility.Collapsed;
        }

        private void optManageDevices_Unchecked(object sender, RoutedEventArgs e)
        {
            ManageDevicesView.BusyIndicator.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only the Return key acts. The option is chosen by the button's Content text, so these
        /// strings must match the labels exactly, and Content that is not a string throws
        /// InvalidCastException, which this handler does not catch.
        /// </summary>
        private void RadioButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (DataContext == null)
                    return;

                if (DataContext.GetType() != typeof(SettingsMainViewModel))
                    return;

                HideAllCtls();

                RadioButton rbControl = new RadioButton();

                rbControl = (RadioButton)sender;

                // A label with no case leaves every panel collapsed, because HideAllCtls already
                // ran. For Notifications and Auto-Reply, focus also moves to a button inside the
                // shown panel.
                switch ((string)rbControl.Content)
                {
                    case "Conversation Preview":
                        ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.ConversationPreview;
                        ConversationPreviewView.Visibility = Visibility.Visible;
                        optConversationPreview.IsChecked = true;
                        break;
                    case "Notifications":
                        ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.Notification;
                        NotificationSettingsView.Visibility = Visibility.Visible;
                        optNotification.IsChecked = true;
                        NotificationSettingsView.rbNotificationOn.Focus();
                        break;
                    case "Auto-Reply":
                        ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.AutoReply;
                        MessagingSettingsView.Visibility = Visibility.Visible;
                        optAutoReply.IsChecked = true;
                        MessagingSettingsView.rbSignatureOn.Focus();
                        break;
                    case "Disconnect Device":
                        ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.DeviceDisconnect;
                        DeviceDisconnectView.Visibility = Visibility.Visible;
                        optDisconnectDevice.IsChecked = true;
                        break;
                    case "About":
                        ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.About;
                        AboutSettingsView.Visibility = Visibility.Visible;
                        optAbout.IsChecked = true;
                        break;
                    case "Terms and Conditions":
                        ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.TermsAndConditions;
                        TermsAndConditionsView.Visibility = Visibility.Visible;
                        optTermsAndConditions.IsChecked = true;
                        break;
                    case "Privacy Policy":
                        ((SettingsMainViewModel)DataContext).SelectedOption = SettingsOptions.PrivacyPolicy;
                        optPrivacyPolicy.IsChecked = true;
                        PrivacyPolicyView.Visibility = Visibility.Visible;
                        break;


                }
            }
        }

        private void Settings_StateChanged(object sender, EventArgs e)
        {
            // Maximizing is undone at once. Setting WindowState to Normal raises StateChanged
            // again, but that second call fails this check, so there is no loop.
            if (this.WindowState == WindowState.Maximized)
            {
                this.Topmost = true; //Need to set Topmost to True and then restore to normal, else the app will be hidden behind other running windows
                this.WindowState = WindowState.Normal;
                this.Topmost = false;
            }
        }

        private void optAbout_Checked(object sender, RoutedEventArgs e)
        {
            // Opens the popup held by the About panel each time this handler runs. No code in this
            // class closes it.
            AboutSettingsView.Popup1.IsOpen = true;
        }
    }
}
