/*
 * Shows one message and, when unloaded during dispatcher shutdown, uses reflection to reach the
 * non-public EffectiveValues array that WPF's DependencyObject keeps for this control and clears
 * every slot. Two reflection getters are looked up on first use, cached per instance, and throw
 * InvalidOperationException when a lookup finds nothing. Only the EffectiveValues getter is called
 * from the Unloaded handler. The back button switches the conversation window's view model to
 * ShowConversation and then detaches this control's DataContext.
 */
#region namespace import
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENClient.Views;
using System.Reflection;
using WinWELNEFENCommon.Utilities;
using System.Windows.Controls.Primitives;
#endregion

namespace WinWELNEFENClient.Views
{
    #region class MessageInfoView
    /// <summary>
    /// Interaction logic for MessageInfoView.xaml
    /// </summary>
    public sealed partial class MessageInfoView : UserControl
    {
        /// <summary>
        /// Cache for the getter of the non-public Value property on a type named
        /// EffectiveValueEntry, filled on the first read of the property below.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {

                    // Scans every type of every loaded assembly and takes the first whose simple
                    // name matches, so the namespace is not checked; GetTypes itself can throw if
                    // an assembly cannot load its types.
                    Type EffectiveValueEntry_type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (EffectiveValueEntry_type == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // DeclaredOnly together with Instance and NonPublic finds Value only if it is
                    // a non-public instance property declared on that type itself.
                    PropertyInfo valueProperty = EffectiveValueEntry_type.GetProperty("Value",
                                                                                     BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // Passing true lets GetGetMethod return a non-public accessor, which a plain
                    // call would not.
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
        /// Cache for the getter of DependencyObject's non-public EffectiveValues property; the
        /// Unloaded handler reads it.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    // The lookup is made on DependencyObject itself because DeclaredOnly would not
                    // find the property on a derived type such as this control.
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
        /// Initializes a new instance of the <see cref="MessageInfoView"/> class.
        /// </summary>
        public MessageInfoView()
        {
            InitializeComponent();
            // The cleanup in the handler below runs when this control is removed from the visual
            // tree.
            this.Unloaded += Usercontrol_Unloaded;
        }

        /// <summary>
        /// Called when usercontrol Unloaded.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // A normal unload, such as navigating away, returns here and leaves the stored values
            // untouched; clearing only happens once the dispatcher has begun shutting down.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // The getter is invoked on this instance and the result is handled as an untyped
                // Array, so its slots can be written without knowing the element type.
                Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                {
                    // A null or non-array result lands in the empty catch, as does any lookup
                    // exception, so the handler ends silently.
                    throw new InvalidOperationException();
                }
                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    // For an array of value types, SetValue with null resets each element to its
                    // default value.
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception)
            { }
        }

        #region internal stuff

#endregion

        #region intenral Method

        /// <summary>
        /// Called when UserControl Loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when backButton clicked.
        /// </summary>
        private void backButton_Click_1(object sender, RoutedEventArgs e)
        {
            // The cast chain expects DataContext to be a MessageViewModel whose conversation
            // window is a FrameworkElement bound to a ConversationWindowViewModel; any null or
            // mismatch throws and is logged below.
            try
            {
                ((ConversationWindowViewModel)((FrameworkElement)(((MessageViewModel)this.DataContext).ConversationViewModel.ConversationWindow)).DataContext).Command = ConversationWindowCommands.ShowConversation;
                // DataContext is cleared only after the command has been set; if that step throws,
                // the current context stays.
                this.DataContext = null;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        #endregion
    }
    #endregion
}
