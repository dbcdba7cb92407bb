/*
 * When the control unloads, it clears its own stored dependency property values by reaching
 * through reflection into DependencyObject's non-public effective-values array. The getters for
 * these non-public members are looked up once and cached in fields. A missing member raises
 * InvalidOperationException, which the unload handler catches and ignores. The OK button closes
 * the popup.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for TipsAndRemindersView.xaml
    /// </summary>
    public partial class TipsAndRemindersView : UserControl
    {
        /// <summary>
        /// Cached getter found by EffectiveValueEntryValueGetMethod; it stays null until that
        /// property is first read.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        public TipsAndRemindersView()
        {
            InitializeComponent();
            // Clean-up is tied to Unloaded, so it runs each time the control leaves the visual
            // tree.
            Unloaded += Usercontrol_Unloaded;
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invokes DependencyObject's non-public EffectiveValues getter on this control to
                // reach the array that stores its property values.
                Array effectiveValues = (EffectiveValuesGetMethod)
                    .Invoke(this, null) as Array;

                if (effectiveValues == null)
                    throw new InvalidOperationException();

                // Each slot is set to null to drop the value it held, and any exception from
                // reflection or the array is swallowed so unloading goes on.
                for (int i = 0; i <= effectiveValues.Length - 1; i++)
                {
                    // handle and risk with the SetValue method to clear DependencyProperty Value(s)
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception) { }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every loaded assembly for the first type with this simple name,
                    // because the type is not public; caching the getter in the field means the
                    // scan runs once.
                    Type effectiveValueEntryType = AppDomain.CurrentDomain
                        .GetAssemblies()
                            .SelectMany(a => { return a.GetTypes(); })
                                .Where(t => { return t.Name ==
                                    "EffectiveValueEntry"; })
                                        .FirstOrDefault();

                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    var valueProperty = effectiveValueEntryType
                        .GetProperty("Value", BindingFlags.Instance |
                            BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

                    if (valueProperty == null)
                        throw new InvalidOperationException();

                    effectiveValueEntryValueGetMethod = valueProperty
                        .GetGetMethod(true);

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
                    Type dependencyObjectType = typeof(DependencyObject);
                    // DeclaredOnly works because the property is declared on DependencyObject
                    // itself.
                    var effectiveValuesProperty = dependencyObjectType
                        .GetProperty("EffectiveValues", BindingFlags.Instance |
                            BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();
                    effectiveValuesGetMethod = effectiveValuesProperty
                        .GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Popup1.IsOpen = false;
        }
    }
}
