/*
 * Code-behind for a small window that collects a security code. The constructor creates its own
 * GetLoginPinTokenViewModel, makes it the DataContext and subscribes to its RequestClose and
 * RequestContentClear events, so the view model can close the window and clear the input. Every
 * text change is copied into the view model's SecurityCode, so the Done button and the Return key,
 * which both call OnDone, run after the property already holds the latest text. On unload, the
 * window uses reflection into DependencyObject's non-public EffectiveValues storage to blank each
 * stored property value.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    public partial class GetLoginPinTokenView : Window
    {
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;
        /// <summary>
        /// Created once in the constructor and used by every handler below, rather than reading
        /// DataContext again.
        /// </summary>
        private GetLoginPinTokenViewModel getLoginPinTokenViewModel;

        public GetLoginPinTokenView()
        {
            InitializeComponent();
            getLoginPinTokenViewModel = new GetLoginPinTokenViewModel();
            DataContext = getLoginPinTokenViewModel;
            // Subscribing before the window is shown lets the view model close the window or clear
            // the box at any time after construction.
            getLoginPinTokenViewModel.RequestClose += getLoginPinTokenViewModel_RequestClose;
            getLoginPinTokenViewModel.RequestContentClear += getLoginPinTokenViewModel_RequestContentClear;
            this.Unloaded += Usercontrol_Unloaded;
            this.Loaded += GetLoginPinTokenView_Loaded;
            this.DataContextChanged += GetLoginPinTokenView_DataContextChanged;            
        }

        private void GetLoginPinTokenView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void GetLoginPinTokenView_Loaded(object sender, RoutedEventArgs e)
        {
            txtSecurityCode.Focus();
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Any reflection failure, including the InvalidOperationExceptions thrown by the
            // getter, is caught and ignored, so unloading goes on whatever happens here.
            try
            {
                // Invokes the cached getter of DependencyObject's non-public EffectiveValues on
                // this window; a result that is not an array is turned into an exception that the
                // catch absorbs.
                Array effectiveValues = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                {
                    throw new InvalidOperationException();
                }

                // Array.SetValue is used because the element type is only known at run time, so no
                // typed array is available to index directly.
                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    effectiveValues.SetValue(null, i);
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
                if (effectiveValueEntryValueGetMethod == null)
                {
                    Type effectiveValueEntryType = (from a in AppDomain.CurrentDomain.GetAssemblies()
                                                    from t in a.GetTypes()
                                                    where t.Name == "EffectiveValueEntry"
                                                    select t).FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    PropertyInfo propInfo = effectiveValueEntryType.GetProperty("Value",
              BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (propInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValueEntryValueGetMethod = propInfo.GetGetMethod(true);

                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }
        /// <summary>
        /// Looks the getter up once per window and caches it in effectiveValuesGetMethod.
        /// DeclaredOnly limits the search to DependencyObject itself, and NonPublic plus Instance
        /// are needed to see a non-public instance property. A missing property or getter throws
        /// InvalidOperationException rather than returning null.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);

                    PropertyInfo propInfo = dependencyObjectType.GetProperty("EffectiveValues",
                        BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (propInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // Passing true is required to get a non-public accessor; with false this
                    // returns null.
                    this.effectiveValuesGetMethod = propInfo.GetGetMethod(true);

                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValuesGetMethod;
            }
        }

        private void getLoginPinTokenViewModel_RequestClose(object sender, EventArgs e)
        {
            Close();
        }

        private void getLoginPinTokenViewModel_RequestContentClear(object sender, EventArgs e)
        {
            // When the box held text, clearing it raises TextChanged, which also resets
            // SecurityCode in the view model to an empty string.
            txtSecurityCode.Clear();
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            getLoginPinTokenViewModel.OnDone();
        }

        private void txtSecurityCode_PasswordChanged(object sender, RoutedEventArgs e)
        {

        }

        private void txtSecurityCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The full text is copied on every change, so SecurityCode mirrors the box at all
            // times.
            getLoginPinTokenViewModel.SecurityCode = txtSecurityCode.Text;
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Return acts like clicking Done; other keys pass through, and e.Handled is not set.
            if (e.Key == Key.Return)
            {
                getLoginPinTokenViewModel.OnDone();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                // Failures while closing are logged by message only and are not rethrown.
                Logger.Log(new LogEntry(ex.Message));
            }
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowState = System.Windows.WindowState.Minimized;
                // Marking the event handled stops it from bubbling to parent elements, whether
                // minimizing succeeds or fails.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message));
                e.Handled = true;
            }
        }
    }
}
