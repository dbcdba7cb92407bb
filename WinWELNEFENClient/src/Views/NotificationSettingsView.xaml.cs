/*
 * Hosts the notification settings: on each Loaded, outside the designer, it binds to the
 * NotificationSettingsVM taken from the shared main view model. It carries the same shutdown
 * cleanup as the message view: two lazily cached reflection getters for WPF internals, of which
 * the Unloaded handler uses the EffectiveValues one to null every slot of this control's stored
 * values. Three KeyDown handlers let Enter on an On or Off radio button check the matching button
 * of its group. Failures while binding are logged, and failures during cleanup are ignored.
 */
#region namespace import
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using System.Linq;
using VzMessagingClientLib;
using System.Reflection;
using System.Diagnostics;
using WinWELNEFENCommon.Utilities;
using System.ServiceModel;
using System.Windows.Input;
#endregion 

namespace WinWELNEFENClient.Views
{
    #region class NotificationSettingsView

    public partial class NotificationSettingsView : UserControl
    {
        /// <summary>
        /// Cached getter for the non-public Value property of the type named EffectiveValueEntry;
        /// it is resolved once per instance on first access.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {

                    // Name-only match across all types of every loaded assembly; the first hit
                    // wins, and an assembly whose types cannot be loaded makes GetTypes throw.
                    Type EffectiveValueEntry_type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (EffectiveValueEntry_type == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // Only a non-public instance property declared directly on the found type is
                    // accepted.
                    PropertyInfo valueProperty = EffectiveValueEntry_type.GetProperty("Value",
                                                                                     BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // The true argument lets a non-public getter be returned.
                    this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
                    if (this.effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return this.effectiveValueEntryValueGetMethod;
            }
        }


        /// <summary>
        /// Cached getter for DependencyObject's non-public EffectiveValues property, used by the
        /// Unloaded handler.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    // DeclaredOnly restricts the search to the declaring class, so the lookup
                    // starts from DependencyObject rather than from this derived control.
                    Type DependencyObject_type = typeof(DependencyObject);
                    PropertyInfo effectiveValuesProperty = DependencyObject_type.GetProperty("EffectiveValues",
                                                                                             BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return this.effectiveValuesGetMethod;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Notification view class.
        /// </summary>
        public NotificationSettingsView()
        {
            this.InitializeComponent();
            // Loaded runs each time the control enters the tree, so the DataContext is set again
            // on every load.
            this.Loaded += new RoutedEventHandler(NotificationSettingsView_Loaded);
            this.Unloaded += Usercontrol_Unloaded;
        }

        /// <summary>
        /// Called when usercontrol Unloaded.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Values are only cleared once the dispatcher is shutting down; an ordinary unload
            // returns here.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // A null result, a result that is not an Array, or a lookup exception all end in
                // the empty catch below.
                Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                {
                    throw new InvalidOperationException();
                }
                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    // Array.SetValue with null gives a value-type element its default value, so
                    // each entry is reset.
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception)
            { }
        }

        #region internal stuff

        /// <summary>
        /// Called when NotificationSettingsView loaded.
        /// </summary>
        private void NotificationSettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // In the designer the shared service is not consulted, so the control keeps
                // whatever DataContext the designer supplies.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    // Throws if the main view model or its SettingsMainVM is null; the catch logs
                    // that and the DataContext is left as before.
                    this.DataContext = SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.NotificationSettingsVM;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }       

        #endregion

        #region Private Methods

        private void desNotify_keyDown(object sender, KeyEventArgs e)
        {
            // The is-check in the next condition guarantees radioButton is not null before its
            // Content is read.
            var radioButton = sender as RadioButton;
            if ((sender is RadioButton) && (e.Key == Key.Return))
            {
                // Content that is not a string becomes null and matches no case, so nothing
                // changes; only the exact texts On and Off act.
                switch (radioButton.Content as string)
                {
                    case "On":
                        {
                            // The named button of the notification group is checked, not the
                            // sender, so Enter on any button wired to this handler with Content On
                            // selects rbNotificationOn.
                            rbNotificationOn.IsChecked = true;
                        }
                        break;
                    case "Off":
                        {
                            rbNotificationOff.IsChecked = true;
                        }
                        break;
                }
            }
        }

        private void soundOnRecieve_KeyDown(object sender, KeyEventArgs e)
        {
            // Same Enter handling as above, applied to the sound-on-receive group.
            var radioButton = sender as RadioButton;
            if ((sender is RadioButton) && (e.Key == Key.Return))
            {
                switch (radioButton.Content as string)
                {
                    case "On":
                        {
                            // Checking one button of a radio group unchecks the other one in that
                            // group.
                            rbSoundOnRecieveOn.IsChecked = true;
                        }
                        break;
                    case "Off":
                        {
                            rbSoundOnRecieveOff.IsChecked = true;
                        }
                        break;
                }
            }
        }

        private void soundOnSend_KeyDown(object sender, KeyEventArgs e)
        {
            // Same Enter handling for the sound-on-send group; keys other than Return are ignored.
            var radioButton = sender as RadioButton;
            if ((sender is RadioButton) && (e.Key == Key.Return))
            {
                switch (radioButton.Content as string)
                {
                    case "On":
                        {
                            rbSoundOnSendOn.IsChecked = true;
                        }
                        break;
                    case "Off":
                        {
                            // Content Off selects rbSoundOnSendOff whichever button raised the
                            // event.
                            rbSoundOnSendOff.IsChecked = true;
                        }
                        break;
                }
            }
        }
        
        #endregion
    }

    #endregion
}
