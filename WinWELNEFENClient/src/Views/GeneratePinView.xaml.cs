/*
 * Window code-behind that collects a display name and mobile number and sends them through its
 * view model's SendMeTextCommand. The constructor prefills a GeneratePinViewModel from user
 * settings, makes it the data context and subscribes to its close and clear requests, which the
 * window answers by closing or by clearing the number box. Typing in the number box toggles the
 * view model's send-enabled flag, and Enter runs the send command. On unload the window uses
 * reflection into WPF internals to null out its own stored property values.
 */
#region Namespace Imports

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENCommon.Utilities;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Reflection;
using System.Linq;
using WinWELNEFENClient.CustomControls;

#endregion

namespace WinWELNEFENClient.Views
{
    /// <summary>
    ///     Interaction logic for GeneratePinView.xaml
    /// </summary>
    public partial class GeneratePinView : Window
    {
        #region Private Members

        private GeneratePinViewModel generatePinViewModel;

        private MethodInfo effectiveValueEntryValueGetMethod;

        /// <summary>
        /// Holds the getter of DependencyObject's non-public EffectiveValues property;
        /// EffectiveValuesGetMethod resolves it on first use and returns the cached MethodInfo
        /// after that.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    var dependencyPropertyValueEntryType =
                        AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                            .Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (dependencyPropertyValueEntryType == null)
                        throw new InvalidOperationException();

                    var dependencyPropertyValueProperty = dependencyPropertyValueEntryType.GetProperty("Value",
                        BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (dependencyPropertyValueProperty == null)
                        throw new InvalidOperationException();

                    effectiveValueEntryValueGetMethod = dependencyPropertyValueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof (DependencyObject);
                    // The internal property is looked up by name through reflection. If the
                    // running WPF has no such property or getter, an InvalidOperationException is
                    // thrown, and the unload handler swallows it.
                    var effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues",
                        BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();

                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates GeneratePinView class
        /// </summary>
        public GeneratePinView()
        {
            InitializeComponent();
            generatePinViewModel = new GeneratePinViewModel();
            // The name falls back to the machine name when no nickname is stored. The number is
            // only prefilled when a stored MDN exists; otherwise the view model keeps its own
            // default.
            if (string.IsNullOrEmpty(UserSettings.NickName))
            {
                generatePinViewModel.Name = Environment.MachineName;
            }
            else
            {
                generatePinViewModel.Name = UserSettings.NickName;
            }
            DataContext = generatePinViewModel;

            if (!string.IsNullOrEmpty(UserSettings.MDN))
            {
                generatePinViewModel.Number = UserSettings.MDN;
            }

            // The view model raises these events, and the window answers them by closing itself or
            // by clearing txtMDN.
            generatePinViewModel.RequestClose += generatePinViewModel_RequestClose;
            generatePinViewModel.RequestContentClear += generatePinViewModel_RequestContentClear;

            // Set up event handlers
            Unloaded += Usercontrol_Unloaded;
            Loaded += GeneratePinView_Loaded;
        }

        #endregion

        #region Events

        #region View Events

        /// <summary>
        /// Focus is set here because a control cannot take keyboard focus before its window has
        /// loaded.
        /// </summary>
        private void GeneratePinView_Loaded(object sender, RoutedEventArgs e)
        {
            //Set focus on the MDN textbox upon loadng the window
            txtMDN.Focus();
        }

        /// <summary>
        /// Removes all the data bindings to prevent memory leaks
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invoking the cached getter on this window returns its array of effective
                // property values, and each slot is then set to null so the window no longer holds
                // them. Any failure, from the reflection lookup to a null result, is caught and
                // ignored, so Unloaded never throws.
                var array = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (array == null)
                    throw new InvalidOperationException();

                for (var i = 0; i <= array.Length - 1; i++)
                {
                    array.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region ViewModel Events

        private void generatePinViewModel_RequestContentClear(object sender, EventArgs e)
        {
            // Resetting the MDN text box
            txtMDN.Clear();
        }

        private void generatePinViewModel_RequestClose(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Control Events

        private void txtMDN_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // If the mobile number text box is not empty and if the mobile number doesn't contain
                // any alphabetic character, only then enable the Send button
                // otherwise disable the Send button
                if (!string.IsNullOrEmpty(txtMDN.Text)
                    && generatePinViewModel.IsValidMobileNumber(txtMDN.Text))
                {
                    generatePinViewModel.IsSendButtonEnabled = true;
                }
                else
                {
                    generatePinViewModel.IsSendButtonEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key is acted on. The event is not marked handled, so it keeps
            // routing.
            if (e.Key == Key.Return)
            {
                //Send Message
                generatePinViewModel.SendMeTextCommand.Execute(null);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message));
            }
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowState = WindowState.Minimized;
                // The event is marked handled on both paths so the click does not route further up
                // the element tree.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message));
                e.Handled = true;
            }
        }
        #endregion
        #endregion
    }
}
