/*
 * A WPF user control whose unload handler nulls every entry of its non-public DependencyObject
 * EffectiveValues array, reached through a reflection getter cached after first use. The handler
 * has no shutdown check, so this runs on every unload, including removal while the application
 * keeps running. Any failure in that path is caught and ignored. ScrollTop scrolls the
 * XAML-declared mediaItemsControl back to its start.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using WinWELNEFENClient.CustomControls;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for GalleryShoeBoxControl.xaml
    /// </summary>
    public partial class GalleryShoeBoxControl : UserControl
    {
        /// <summary>
        /// Cached getter for EffectiveValueEntry.Value; null until
        /// EffectiveValueEntryValueGetMethod first succeeds.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;

        /// <summary>
        /// Cached getter for DependencyObject.EffectiveValues, used by the unload handler.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public GalleryShoeBoxControl()
        {
            this.InitializeComponent();
            base.Unloaded += new RoutedEventHandler(this.Usercontrol_Unloaded);
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A result that is not an array becomes null through "as", and is turned into an
                // exception so it ends in the same ignored catch as a missing member.
                Array array = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (array == null)
                {
                    throw new InvalidOperationException();
                }
                // Sets each slot from 0 to Length - 1 to null; a zero-length array leaves the loop
                // at once.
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
                    // First match by simple name across all loaded assemblies. A type-load failure
                    // in any assembly's GetTypes throws out of this getter.
                    System.Type type = (AppDomain.CurrentDomain.GetAssemblies().SelectMany((Assembly a) => a.GetTypes()).Where((System.Type t) => t.Name == "EffectiveValueEntry").FirstOrDefault<System.Type>());
                    if (type == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // DeclaredOnly plus NonPublic finds only a non-public Value declared directly
                    // on that type; GetGetMethod(true) then allows a non-public getter.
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
                    // Looked up on DependencyObject, where it is declared, because DeclaredOnly
                    // would miss it on this derived control type.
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

        /// <summary>
        /// Returns the media list to its top, for example when its contents are replaced.
        /// </summary>
        public void ScrollTop()
        {
            // mediaItemsControl is a named element from the XAML and exists only after
            // InitializeComponent has run.
            mediaItemsControl.ScrollToTop();
        }
    }

}
