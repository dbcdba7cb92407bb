/*
 * Code-behind for a sent-message preview that shows a copy of the view model's document and a
 * status label kept in step with the message. When the DataContext changes to a MessageViewModel,
 * it moves its PropertyChanged subscription from the previous message to the new one, tracked in
 * oldvm, and renders the body. Status changes are marshalled to the UI thread before the label is
 * updated. On unload it drops the subscriptions and clears the control's stored property values
 * through reflection on DependencyObject's non-public EffectiveValues. ReleaseEventHandlers
 * separately detaches the DataContextChanged handler.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using WinWELNEFENClient.Converters;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    public partial class SentMessagePreviewView : UserControl
    {
        #region Fields

        private System.Reflection.MethodInfo effectiveValueEntryValueGetMethod;
        private System.Reflection.MethodInfo effectiveValuesGetMethod;
        /// <summary>
        /// Set on each MessageViewModel DataContext and used to unsubscribe from its Message before
        /// switching or unloading.
        /// </summary>
        private MessageViewModel oldvm;

        #endregion

        #region Constructor

        public SentMessagePreviewView()
        {
            this.InitializeComponent();
            this.DataContextChanged += MessageView_DataContextChanged;
            this.Unloaded += Usercontrol_Unloaded;
        }

        #endregion

        /// <summary>
        /// To release the attached delegates
        /// </summary>
        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is an exact type check: a subclass of MessageViewModel does not match, here
                // or in the DataContext handler.
                if (this.DataContext != null && this.DataContext.GetType() == typeof(MessageViewModel))
                {
                    MessageViewModel vm = (MessageViewModel)this.DataContext;
                    vm.PropertyChanged -= Message_PropertyChanged;
                }
                // Detaching from the tracked message and clearing oldvm releases the reference the
                // view holds to the view model.
                if (oldvm != null)
                {
                    oldvm.Message.PropertyChanged -= Message_PropertyChanged;
                    oldvm = null;
                }

                // Cleaning up values associated with the current object
                // to avoid memory leaks. This is a workaround for a platform issue - TFS #1210113 and #1210114
                var effectiveValues = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                    throw new InvalidOperationException();

                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }

        protected System.Reflection.MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Takes the first type named EffectiveValueEntry across all loaded assemblies;
                    // the result is cached in the field so the scan happens once per instance.
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();
                    var valueProperty = effectiveValueEntryType.GetProperty("Value", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                    if (valueProperty == null)
                        throw new InvalidOperationException();
                    this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        protected System.Reflection.MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dependancyObjType = typeof(System.Windows.DependencyObject);
                    // DeclaredOnly with NonPublic finds the non-public EffectiveValues property
                    // declared on DependencyObject itself; GetGetMethod(true) is needed because
                    // the getter is not public.
                    System.Reflection.PropertyInfo pi = dependancyObjType.GetProperty("EffectiveValues", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                    if (pi == null)
                        throw new InvalidOperationException();
                    this.effectiveValuesGetMethod = pi.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        }

        public void ReleaseEventHandlers()
        {
            // Only DataContextChanged is detached here; message subscriptions are removed by the
            // Unloaded cleanup.
            this.DataContextChanged -= MessageView_DataContextChanged;
        }

        private void MessageView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared DataContext unsubscribes from the last message but keeps oldvm, so a later
            // Unloaded unsubscribes again; removing a delegate that is not attached has no effect
            // on a field-like event.
            if (this.DataContext == null)
            {
                if (oldvm != null)
                    oldvm.Message.PropertyChanged -= Message_PropertyChanged;
                return;
            }
            if (this.DataContext.GetType() == typeof(MessageViewModel))
            {
                try
                {
                    MessageViewModel vm = (MessageViewModel)this.DataContext;
                    // Unsubscribing from the previous message first means that switching from
                    // message A to message B leaves the handler only on B.
                    if (oldvm != null)
                        oldvm.Message.PropertyChanged -= Message_PropertyChanged;
                    oldvm = vm;
                    vm.Message.PropertyChanged += Message_PropertyChanged;

                    MessageStatusToTextConverter msc = new MessageStatusToTextConverter();
                    // The status text is set once here; later changes arrive through
                    // Message_PropertyChanged.
                    lblStatus.Content = msc.Convert(vm.Message.Status, null, null, CultureInfo.CurrentCulture);

                    // Serializing the view model's Document to XAML and loading it back yields a
                    // separate FlowDocument, so the control does not share the view model's
                    // instance.
                    MemoryStream stream = new MemoryStream();
                    XamlWriter.Save(vm.Document, stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    txtMessageBody.Document = XamlReader.Load(stream) as FlowDocument;
                }
                catch (Exception)
                {
                    // Any failure here, in the converter or the XAML round trip, leaves the body
                    // empty, while oldvm and the new subscription stay in place if they were
                    // already set.
                    txtMessageBody.Document = null;
                }
            }
        }

        /// <summary>
        /// Refresh the Message Status when Message Status property raised
        /// </summary>
        private void Message_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Only Status changes matter; other property names fall through without work.
                    case "Status":
                        // The label update runs on the UI thread whatever thread raised
                        // PropertyChanged; Invoke blocks the raising thread until the action has
                        // run at Background priority.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                            try
                            {
                                MessageStatusToTextConverter msc = new MessageStatusToTextConverter();
                                lblStatus.Content = msc.Convert(((WinWELNEFENDataLibrary.Models.Message)sender).Status, null, null, CultureInfo.CurrentCulture);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                            }
                        }));
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ReleaseEventHandlers();
        }
        
    }
}
