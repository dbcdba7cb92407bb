/*
 * A borderless WPF window whose minimize, close and drag-to-move handlers are wired by its markup.
 * When it unloads, it reads DependencyObject's non-public EffectiveValues property through
 * reflection and sets every slot of the returned array to null. Both reflection getters resolve
 * their MethodInfo on first use and cache it in a field, so later reads skip the lookup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime;
using System.Linq;
using System.Reflection;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENCommon.Enums;

namespace WinWELNEFENClient.Views.ThemeEditor
{
    /// <summary>
    /// Interaction logic for ThemeConverstionView.xaml
    /// </summary>
    public partial class ThemeConverstionView : Window
    {
        #region Constructors (1) 

        public ThemeConverstionView()
        {
            InitializeComponent();
            // Subscribing in the constructor attaches the Unloaded cleanup to every instance of
            // this window.
            this.Unloaded += ThemeConverstionView_Unloaded;
        }

        #endregion Constructors 

        #region Methods (3) 

        // Public Methods (3) 

        public void OnMinimizeClick(object sender, RoutedEventArgs e)
        {

            // Minimizing goes through MinimizeWindow so that a failure is reported at low priority
            // and not thrown out of the click handler.
            MinimizeWindow(sender, e);
        }
        public void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        public void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A press drags the borderless window, as the main window's does.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.WindowState == WindowState.Normal)
            {
                // The Normal-state check stops a maximized or minimized window from being moved;
                // DragMove itself requires the left button to be down.
                DragMove();
                e.Handled = true;
            }
        }

        #endregion Methods 

        #region Properties (2) 

        private void ThemeConverstionView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The getter returns the window's internal array of effective-value entries, and
                // nulling each slot drops the references it holds to property values. Any
                // exception here, including one thrown by the reflection lookup, is caught and
                // ignored, so unloading carries on.
                var entries = EffectiveValuesGetMethod.Invoke(this, null) as System.Array;
                if (entries == null)
                    throw new InvalidOperationException();


                for (int i = 0; i < entries.Length; i++)
                    entries.SetValue(null, i);
            }
            catch (Exception ex)
            {

            }

        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Every loaded assembly is searched for a type named EffectiveValueEntry, and
                    // the first match is taken. A missing type, a missing non-public instance
                    // Value property or a missing getter each raise InvalidOperationException.
                    var type = (from assembly in AppDomain.CurrentDomain.GetAssemblies()
                                from t in assembly.GetTypes()
                                where t.Name == "EffectiveValueEntry"
                                select t).FirstOrDefault();
                    if (type == null)
                        throw new InvalidOperationException();

                    var info = type.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (info == null)
                        throw new InvalidOperationException();

                    this.effectiveValueEntryValueGetMethod = info.GetGetMethod(true);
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
                    var type = typeof(DependencyObject);
                    // DeclaredOnly limits the search to members declared on DependencyObject
                    // itself, so a same-named property on a derived type is not found.
                    var info = type.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (info == null)
                        throw new InvalidOperationException();

                    this.effectiveValuesGetMethod = info.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        }

        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;


        #endregion Properties 
        public void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void Window_StateChanged(object sender, EventArgs e)
        {
        }
        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                // Exceptions from changing WindowState are passed to ExceptionHandler with low
                // priority instead of reaching the caller.
                ExceptionHandler.HandleException(ex, "Error occured while Minimizing the Window", ExceptionPriority.Low);
            }
        }
    }
}
