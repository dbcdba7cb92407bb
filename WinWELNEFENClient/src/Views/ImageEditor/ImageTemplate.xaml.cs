/*
 * Clears a control's stored dependency-property values through reflection when it is unloaded
 * during application shutdown. The constructor hooks the Unloaded handler, which reads
 * DependencyObject's non-public EffectiveValues array through a lazily cached getter and nulls
 * each slot. Both reflection properties resolve their getter on first use, keep it in a field, and
 * throw InvalidOperationException when a lookup finds nothing; the handler swallows such failures.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WinWELNEFENClient.Utilities;
using System.Reflection;

namespace WinWELNEFENClient.Views.ImageEditor
{
    public partial class ImageTemplate : UserControl
    {
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        public ImageTemplate()
        {
            InitializeComponent();
            Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }

        /// <summary>
        /// Nulls every slot of the non-public EffectiveValues array so the values this control
        /// holds are dropped once it is unloaded while the application shuts down. Any reflection
        /// failure is swallowed and unloading goes on.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloads outside shutdown, such as removal from the visual tree, return here and
            // leave the values intact.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            // Reset the effective values to avoid memory leakages
            try
            {
                Array effectiveValues = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                // A null or non-array result becomes an exception so the empty catch below handles
                // it like any other reflection failure.
                if (effectiveValues == null) throw new InvalidOperationException();
                for (int i = 0; i < effectiveValues.Length; i++)
                    effectiveValues.SetValue(null, i);
            }
            catch (Exception)
            { }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                // Only a successful lookup is cached; after a throw the field stays null and the
                // next read searches again.
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Matches by simple name across the types of every loaded assembly and takes
                    // the first hit.
                    Type t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t2 => t2.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (t == null) throw new InvalidOperationException();

                    PropertyInfo p = t.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p == null) throw new InvalidOperationException();

                    effectiveValueEntryValueGetMethod = p.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null) throw new InvalidOperationException();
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
                    Type t = typeof(DependencyObject);

                    // DeclaredOnly works because the property is sought on DependencyObject itself
                    // rather than on this derived control; passing true to GetGetMethod lets the
                    // non-public getter be returned.
                    PropertyInfo p = t.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p == null) throw new InvalidOperationException();

                    effectiveValuesGetMethod = p.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null) throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        }
    }
}
