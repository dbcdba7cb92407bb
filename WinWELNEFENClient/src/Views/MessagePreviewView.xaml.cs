/*
 * A WPF user control that shows a message preview by copying the FlowDocument of a
 * MessageViewModel data context into txtMessageBody whenever the data context changes. Reflection
 * getters, cached in fields, reach WPF's non-public per-object value store so the Unloaded handler
 * can null out its entries. Both unload handlers act only once dispatcher shutdown has begun.
 * ReleaseEventHandlers drops the brush and detaches the data-context handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    public partial class MessagePreviewView : UserControl
    {
        #region Reflection
        /// <summary>
        /// Found once and cached. It scans every type in every loaded assembly and takes the first
        /// one named EffectiveValueEntry, then the getter of its non-public instance Value
        /// property. It throws InvalidOperationException if the type, property or getter is
        /// missing.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    var effectiveValueEntryType = (from t in AppDomain.CurrentDomain.GetAssemblies().SelectMany<Assembly, Type>(a => a.GetTypes())
                                                   where t.Name == "EffectiveValueEntry"
                                                   select t).FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }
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
        /// Fetches the non-public getter of DependencyObject's EffectiveValues property once and
        /// caches it. DeclaredOnly limits the search to DependencyObject itself, and a missing
        /// property or getter throws InvalidOperationException.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof(DependencyObject);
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
        #endregion

        MethodInfo effectiveValueEntryValueGetMethod;
        MethodInfo effectiveValuesGetMethod;

        private LinearGradientBrush brush;

        /// <summary>
        /// Constructor
        /// </summary>
        public MessagePreviewView()
        {
            InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(MessageView_DataContextChanged);

            // every reused variable is declared in the scope of the class
            // no need for creating the instance every time this function is called.
            // Saves memory
            brush = new LinearGradientBrush();

            // Registered in addition to UserControl_Unloaded, so an unload can reach both
            // handlers.
            Unloaded += new RoutedEventHandler(ConversationListItemView_Unloaded);
        }

        /// <summary>
        /// This callback is required to stop memory leak
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConversationListItemView_Unloaded(object sender, RoutedEventArgs e)
        {
            // This returns early in normal use, so the value store is cleared only while the
            // application is shutting down.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // Invoking the getter on this control returns its effective-value store, and the
                // cast to Array lets each slot be overwritten without knowing the element type.
                var values = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (values == null)
                {
                    throw new InvalidOperationException();
                }

                for (var i = 0; i <= values.Length - 1; i++)
                {
                    // Nulling every slot drops the control's references to its property values.
                    // Any exception, including those thrown by the reflection getters, is
                    // swallowed by the empty catch.
                    values.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This helps to release memory if the user control is unloaded
        /// </summary>
        public void ReleaseEventHandlers()
        {
            this.brush = null;

            // A newly built delegate still detaches the original handler, because delegate
            // equality compares the target and the method.
            this.DataContextChanged -= new DependencyPropertyChangedEventHandler(MessageView_DataContextChanged);
        }

        /// <summary>
        /// This is raised when the user control's datacontext is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessageView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }

            // This is an exact type match, so a context whose type derives from MessageViewModel
            // is ignored and the current document stays.
            if (this.DataContext.GetType() == typeof(MessageViewModel))
            {
                try
                {
                    MessageViewModel mvm = (MessageViewModel)this.DataContext;
                    MemoryStream stream = new MemoryStream();

                    // Serializing to XAML and loading it back gives the control its own
                    // FlowDocument instead of the view model's instance.
                    XamlWriter.Save(mvm.Document, stream);

                    // Save leaves the stream positioned at its end, so the stream must be rewound
                    // before Load can read it.
                    stream.Seek(0, SeekOrigin.Begin);

                    this.txtMessageBody.Document = XamlReader.Load(stream) as FlowDocument;
                }
                catch (Exception)
                {
                    // When serialization or loading fails, the preview is left with no document
                    // instead of stale content.
                    this.txtMessageBody.Document = null;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // This uses the same shutdown guard, so handlers are released only during application
            // shutdown.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            ReleaseEventHandlers();
        }
    }
}
