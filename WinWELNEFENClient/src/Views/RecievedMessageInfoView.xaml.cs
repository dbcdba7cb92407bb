/*
 * Expects a MessageViewModel as DataContext. Its back button follows that message to its
 * conversation's window and sets the window view model's Command to ShowConversation. On every
 * unload the control fetches its internal EffectiveValues array through a cached reflection getter
 * and nulls each entry, swallowing any failure. The Loaded handler has an empty body.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary;
using System.Reflection;

namespace WinWELNEFENClient.Views
{
    public partial class RecievedMessageInfoView : UserControl
    {
        public RecievedMessageInfoView()
        {
            this.InitializeComponent();
            this.Unloaded += Usercontrol_Unloaded;
        }

        /// <summary>
        /// Runs on every unload, with no dispatcher-shutdown check; any exception, including a
        /// failed getter lookup, is caught and ignored.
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

                // An empty array skips the loop; otherwise every index from 0 to Length - 1 is
                // nulled.
                for (int i = 0; i <= resourceDictionary.Length - 1; i++)
                {
                    resourceDictionary.SetValue(null, i); // calling the setter
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Searches all loaded assemblies for a type named EffectiveValueEntry and caches the
        /// non-public getter of its Value property; any failed step throws and leaves the cache
        /// null, so the next access retries.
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
        /// Caches the non-public getter of DependencyObject.EffectiveValues after the first
        /// successful lookup, which Usercontrol_Unloaded then invokes on this control.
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
        /// Every step is a cast or a member chain. A DataContext that isn't a MessageViewModel, a
        /// window DataContext of another type, or a null link throws before Command is set, and the
        /// error is logged with its stack trace.
        /// </summary>
        private void backButton_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageViewModel message = (MessageViewModel)this.DataContext;
                ConversationWindowViewModel currentConversationWindow = (ConversationWindowViewModel)message.ConversationViewModel.ConversationWindow.DataContext;
                currentConversationWindow.Command = ConversationWindowCommands.ShowConversation;
            }
            catch(Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "StackTrace :  " + Ex.StackTrace));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
