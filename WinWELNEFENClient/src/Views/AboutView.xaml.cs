/*
 * Code-behind for an About panel that shows the app name and the executing assembly's version, and
 * closes its popup on OK. On unload it uses reflection to reach DependencyObject's non-public
 * EffectiveValues store and clear every entry, but only once the dispatcher has begun shutting
 * down. The two MethodInfo properties look up non-public getters lazily and cache them per
 * instance. They throw InvalidOperationException when a member cannot be found.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace WinWELNEFENClient.Views
{
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Cached getter for the Value property of the type named EffectiveValueEntry; it is filled
        /// on the first read of EffectiveValueEntryValueGetMethod.
        /// </summary>
        private System.Reflection.MethodInfo effectiveValueEntryValueGetMethod;
        private System.Reflection.MethodInfo effectiveValuesGetMethod;

        public AboutView()
        {
            this.InitializeComponent();
            // The version is read from the executing assembly's name metadata, so it follows the
            // build stamp rather than a constant.
            lblAbout.Content = "Message+" + Environment.NewLine + "Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.Unloaded += Usercontrol_Unloaded;
        }

        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ordinary unloads, such as removing the control from the tree, return here; the
            // clearing below runs only during application shutdown.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            // Any failure, from a missing member to the InvalidOperationException thrown below, is
            // swallowed so the Unloaded handler does not throw.
            try
            {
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
                    // Scans every type in every loaded assembly and takes the first one whose
                    // simple name matches, so this lookup is costly and its result is cached.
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
 
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Popup1.IsOpen = false;
        }
    }
}
