/*
 * Backs a recipients panel whose buttons change the view state of either its conversation view
 * model or the parent window's view model. When the control unloads, it reads its own non-public
 * EffectiveValues array from DependencyObject through reflection and sets every slot to null. The
 * getter MethodInfo objects are looked up once and cached in private fields. Reflection failures
 * surface as InvalidOperationException and are swallowed by the unload handler.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for RecipientsView.xaml
    /// </summary>
    public sealed partial class RecipientsView : UserControl
    {
        public RecipientsView()
        {
            InitializeComponent();
            // The handler stays attached, so the clearing runs again each time this instance is
            // unloaded.
            Unloaded += UserControl_Unloaded;
            
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Any failure, including the internal members not being found, is discarded so
            // unloading proceeds silently.
            try
            {
                // Invoking the cached getter on this control returns its internal store of
                // effective values; a result that is not an Array counts as failure.
                var values = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (values == null)
                {
                    throw new InvalidOperationException();
                }

                // Nulling each slot in place drops the references the array holds while keeping
                // the array itself; an empty array loops zero times.
                for (int i = 0; i <= values.Length - 1; i++)
                {
                    values.SetValue(null, i);
                }
            }

                // ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            {
            }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type of every loaded assembly for the simple name
                    // EffectiveValueEntry and takes the first match, then caches the getter of
                    // that type's non-public Value property.
                    var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (type == null)
                    {
                        throw new InvalidOperationException();
                    }

                    var propertyInfo = type.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance);
                    if (propertyInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValueEntryValueGetMethod = propertyInfo.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                // The getter is cached only after a successful lookup; a failed lookup throws and
                // leaves the field null, so the next access retries.
                if (effectiveValuesGetMethod == null)
                {
                    var type = typeof(DependencyObject);
                    var propertyInfo = type.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance);
                    if (propertyInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValuesGetMethod = propertyInfo.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValuesGetMethod;
            }
        }

        private void backButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Walks from this view's ConversationViewModel to the window element and then to its
            // ConversationWindowViewModel; an unexpected type at any step throws
            // InvalidCastException, because nothing here catches it.
            var context = (ConversationViewModel)DataContext;
            var view = (FrameworkElement)context.ConversationWindow;
            var windowContext = (ConversationWindowViewModel)view.DataContext;
            windowContext.Command = ConversationWindowCommands.ShowConversation;
        }

        private System.Reflection.MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        private void btnCreateMessage_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The exact-type comparison means a subclass of ConversationViewModel is ignored;
                // a null DataContext throws, and the catch below logs it.
                if (DataContext.GetType() != typeof (ConversationViewModel))
                    return;
                var msgThreadVM = ((ConversationViewModel) DataContext);
                msgThreadVM.Command = ConversationViewModelCommands.ShowComposeView;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
}
