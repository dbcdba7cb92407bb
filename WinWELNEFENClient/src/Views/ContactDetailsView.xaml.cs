/*
 * Shows one contact in a control whose view model is built from the contact passed to the
 * constructor, with an OK button that closes its popup. When the control unloads during
 * application shutdown, Usercontrol_Unloaded reads DependencyObject's non-public EffectiveValues
 * array through a reflected getter and clears it. The reflected getters are cached in instance
 * fields, so each lookup runs at most once per control.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using System.Reflection;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ContactDetailsView.xaml
    /// </summary>
    public partial class ContactDetailsView : UserControl
    {
        /// <summary>
        /// Cached getter of EffectiveValueEntry.Value, filled on the first read of
        /// EffectiveValueEntryValueGetMethod and kept for the life of this instance.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter of the non-public DependencyObject.EffectiveValues property, filled on the
        /// first read of EffectiveValuesGetMethod.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public ContactDetailsView(Contact contact)
        {
            InitializeComponent();
            // Each view gets its own view model wrapping the given contact, and the XAML bindings
            // resolve against it.
            this.DataContext = new ContactDetailsViewModel(contact);
            this.Unloaded += Usercontrol_Unloaded;
        }

        /// <summary>
        /// On an unload while the application shuts down, the control's internal
        /// dependency-property value array is fetched by reflection and every slot is set to null.
        /// Any failure, including a missing property, is silently ignored.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloads outside shutdown, such as removal from the visual tree, leave the stored
            // values untouched.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // Invoke with a null argument list calls the parameterless getter on this
                // instance; 'as Array' yields null for a non-array result, which the check below
                // turns into an exception the empty catch absorbs.
                Array values = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (values == null)
                    throw new InvalidOperationException();

                for (Int32 i = 0; i <= values.Length - 1; i++)
                    values.SetValue(null, i);
            }
            catch (Exception)
            {
            }
        }

        //<summary>
        //Returns the MethodInfo for EffectiveValueEntry.get
        //</summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type in every loaded assembly and takes the first whose simple
                    // name matches, ignoring namespace, so the first access pays for a full type
                    // enumeration.
                    Type effectiveValueEntryType =
                      AppDomain.CurrentDomain.GetAssemblies().
                      SelectMany(a => a.GetTypes()).
                      Where(t => t.Name == "EffectiveValueEntry").
                      FirstOrDefault();

                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    PropertyInfo effectiveValueEntryValueProperty =
                      effectiveValueEntryType.GetProperty("Value",
                      BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (effectiveValueEntryValueProperty == null)
                        throw new InvalidOperationException();

                    this.effectiveValueEntryValueGetMethod =
                      effectiveValueEntryValueProperty.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }
                return this.effectiveValueEntryValueGetMethod;
            }
        }

        //<summary>
        //Returns the MethodInfo for DependencyObject.EffectiveValues
        //</summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);

                    PropertyInfo effectiveValuesProperty =
                      dependencyObjectType.GetProperty("EffectiveValues",
                      BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();

                    // nonPublic: true is needed because the getter is not public; without it
                    // GetGetMethod returns null and the property throws.
                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(nonPublic: true);

                    if (this.effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }
                return this.effectiveValuesGetMethod;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Popup1.IsOpen = false;
        }
    }
}
