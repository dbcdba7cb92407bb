/*
 * Lists the secondary devices of its own ManageDevicesViewModel and lets the user disconnect them
 * one at a time. The disconnect handler reads the device from the clicked button's Tag, stores it
 * as the view model's SecondaryDevice and then calls RemoveSingleDevice. On every unload the
 * control fetches its internal EffectiveValues array through a cached reflection getter and nulls
 * each entry. Failures in that step are reported through ExceptionHandler at low priority.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.CustomControls;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary;
using WinWELNEFENCommon.Enums;
using System.Reflection;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ManageDevicesView.xaml
    /// </summary>
    public partial class ManageDevicesView : UserControl
    {
        /// <summary>
        /// Created once in the constructor; the disconnect handler uses this field rather than
        /// reading DataContext.
        /// </summary>
        private ManageDevicesViewModel _manageDevicesViewModel;

        public ManageDevicesView()
        {
            this.InitializeComponent();
            this.Unloaded += Usercontrol_Unloaded;

            _manageDevicesViewModel = new ManageDevicesViewModel();
            this.DataContext = _manageDevicesViewModel;

            // ItemsSource is assigned the collection directly rather than bound, so it keeps
            // pointing at this view model's SecondaryDevices even if DataContext is later
            // replaced.
            this.lstSecondaryDevices.ItemsSource = _manageDevicesViewModel.SecondaryDevices;
        }

        /// <summary>
        /// Runs on every unload, with no dispatcher-shutdown check; a null array or a failed
        /// reflection lookup ends in the catch.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var resourceDictionary = EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (resourceDictionary == null)
                {
                    throw new InvalidOperationException();
                }

                for (int i = 0; i <= resourceDictionary.Length - 1; i++)
                {
                    resourceDictionary.SetValue(null, i); // calling the setter
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", ExceptionPriority.Low);
            }
        }

        /// <summary>
        /// Lazily finds the first loaded type named EffectiveValueEntry and caches the non-public
        /// getter of its Value property, throwing InvalidOperationException and leaving the cache
        /// null when a lookup fails.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();

                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // the EffectiveValueEntry.Value property getter
                    var valueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);

                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Resolves and caches the non-public getter of DependencyObject.EffectiveValues, throwing
        /// InvalidOperationException when it cannot be found.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof(DependencyObject);

                    // internal property
                    var effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);

                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValuesGetMethod;
            }
        }

        private MethodInfo effectiveValueEntryValueGetMethod;

        private MethodInfo effectiveValuesGetMethod;

        /// <summary>
        /// Event handler for Disconnect Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that isn't a Button gives null and then a NullReferenceException, and a
                // Tag of another type gives an InvalidCastException; both are reported at medium
                // priority and nothing is removed.
                WinWELNEFENClient.ViewModels.SecondaryDevice device = (WinWELNEFENClient.ViewModels.SecondaryDevice)((Button)(sender as Button)).Tag;
                // The device is set before RemoveSingleDevice is called, so that call runs with it
                // as the current SecondaryDevice.
                _manageDevicesViewModel.SecondaryDevice = device;
                _manageDevicesViewModel.RemoveSingleDevice();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", ExceptionPriority.Medium);
            }
        }
    }
}
