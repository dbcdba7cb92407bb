/*
 * A user control that shows the address list, bound to its own ContactsViewModel. On Unloaded it
 * tries, through reflection, to null out the non-public EffectiveValues array that
 * DependencyObject uses to store this control's property values. Both reflection accessors are
 * found on first use and cached in their MethodInfo fields, and each throws
 * InvalidOperationException when an expected non-public member is missing. The unload handler acts
 * only once dispatcher shutdown has begun and swallows every exception, so a failed lookup leaves
 * the control as it was.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for AddressListView.xaml
    /// </summary>
    public partial class AddressListView : UserControl
    {
        /// <summary>
        /// Cached getter of the non-public Value property on the type named EffectiveValueEntry;
        /// null until EffectiveValueEntryValueGetMethod is first read.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter of DependencyObject's non-public EffectiveValues property; null until
        /// EffectiveValuesGetMethod is first read.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public AddressListView()
        {
            InitializeComponent();
            // Each instance creates its own view model, so separate instances of this control
            // share no contact state through DataContext.
            DataContext = new ContactsViewModel();
            Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }

        /// <summary>
        /// TFS #709 - Big Memory Leak - Revised unloaded event handler.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // On ordinary unloads while the application keeps running, nothing is cleared.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // Clear effectiveValues
                var effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                // A result that is not an array is turned into an exception, so the empty catch
                // below handles it like any other failure.
                if (effectiveValues == null)
                    throw new InvalidOperationException();

                // Sets each slot to null in place; the array keeps its length.
                for (int i = 0; i < effectiveValues.Length; i++)
                    effectiveValues.SetValue(null, i);
            }
            catch (Exception) { }
        }

        #region Class Methods
        /// <summary>
        /// Gets EffectiveValueEntryValueGet method
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type in every loaded assembly and takes the first whose simple
                    // name is EffectiveValueEntry, ignoring its namespace.
                    Type effectiveValueEntryType = AppDomain.CurrentDomain
                        .GetAssemblies()
                        .SelectMany(a => a.GetTypes())
                        .Where(t => t.Name == "EffectiveValueEntry")
                        .FirstOrDefault();

                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    // DeclaredOnly limits the lookup to a Value property declared on that type
                    // itself, not an inherited one.
                    PropertyInfo valueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.Instance |
                                                                              BindingFlags.DeclaredOnly | BindingFlags.NonPublic);

                    if (valueProperty == null)
                        throw new InvalidOperationException();

                    // Passing true lets GetGetMethod return the non-public getter.
                    this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }
                return this.effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Gets EffectiveValuesGet method
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    Type dependencyObjType = typeof(DependencyObject);
                    // Looks up an instance property declared on DependencyObject itself, so a
                    // same-named member on a derived type is not matched.
                    PropertyInfo effectiveValuesProperty = dependencyObjType.GetProperty("EffectiveValues",
                                                                  BindingFlags.Instance | BindingFlags.NonPublic |
                                                                  BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();

                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (this.effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }
                return this.effectiveValuesGetMethod;
            }
        }
        #endregion
    }
}
