/*
 * A WPF user control that, when unloaded during application shutdown, nulls every entry of the
 * non-public EffectiveValues array that DependencyObject keeps for this instance. The constructor
 * subscribes the unload handler, which gets the array through EffectiveValuesGetMethod, a getter
 * looked up by reflection and cached after first use. EffectiveValueEntryValueGetMethod does a
 * similar cached lookup for the non-public Value getter of a type named EffectiveValueEntry. Both
 * throw InvalidOperationException when a member cannot be found.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENDataLibrary.Models;
using System.Reflection;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for AddressListItemView.xaml
    /// </summary>
    public partial class AddressListItemView : UserControl
    {
        /// <summary>
        /// Cached getter for EffectiveValueEntry.Value; stays null until
        /// EffectiveValueEntryValueGetMethod first succeeds.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;

        /// <summary>
        /// Cached getter for DependencyObject.EffectiveValues, filled on the first successful read
        /// of EffectiveValuesGetMethod.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public AddressListItemView()
        {
            this.InitializeComponent();
            base.Unloaded += new RoutedEventHandler(this.Usercontrol_Unloaded);
        }

        /// <summary>
        /// On an unload while the application shuts down, every slot of this control's non-public
        /// WPF EffectiveValues array is set to null. Any exception is caught and ignored, so
        /// unloading is never interrupted.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ordinary unloads while the application keeps running return here and leave the
            // values untouched.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                Array array = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (array == null)
                {
                    throw new InvalidOperationException();
                }
                // Walks indices 0 to Length - 1; an empty array does nothing.
                for (int i = 0; i <= array.Length - 1; i++)
                {
                    array.SetValue(null, i);
                }
            }
            catch (Exception)
            {


            }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type in every loaded assembly by simple name and keeps the first
                    // match. GetTypes can throw for an assembly whose types fail to load, and that
                    // exception leaves this getter.
                    System.Type type = (AppDomain.CurrentDomain.GetAssemblies().SelectMany((Assembly a) => a.GetTypes()).Where((System.Type t) => t.Name == "EffectiveValueEntry").FirstOrDefault<System.Type>());
                    if (type == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // DeclaredOnly limits the search to members declared on that type itself, and
                    // GetGetMethod(true) accepts a non-public getter.
                    PropertyInfo property = type.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (property == null)
                    {
                        throw new InvalidOperationException();
                    }
                    this.effectiveValueEntryValueGetMethod = property.GetGetMethod(true);
                    if (this.effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return this.effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    System.Type type = typeof(DependencyObject);
                    // The property is declared on DependencyObject itself, so DeclaredOnly finds
                    // it there, and invoking it on this control reads this instance's array.
                    PropertyInfo property = type.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (property == null)
                    {
                        throw new InvalidOperationException();
                    }
                    this.effectiveValuesGetMethod = property.GetGetMethod(true);
                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return this.effectiveValuesGetMethod;
            }
        }
    }
}
