/*
 * Hosts the terms-and-conditions view. It creates its view model as the DataContext and re-raises
 * that view model's RequestHide event as its own RequestWindowHide. It also opens clicked
 * hyperlinks outside the control and can scroll the terms back to the top. When unloaded during
 * dispatcher shutdown, it reads the control's non-public EffectiveValues store through reflection
 * and sets every slot to null. The reflected getter is looked up once and cached in a field.
 */
namespace WinWELNEFENClient.Views
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using WinWELNEFENClient.ViewModels;
    /// <summary>
    /// Interaction logic for TermsAndConditionsView.xaml
    /// </summary>
    public partial class TermsAndConditionsView : UserControl
    {
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Filled on the first read of EffectiveValuesGetMethod and reused afterwards.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        private TermsAndConditionsViewModel TAndCViewModel;

        public TermsAndConditionsView()
        {
            this.InitializeComponent();
            this.TAndCViewModel = new TermsAndConditionsViewModel();
            this.DataContext = this.TAndCViewModel;
            // The view model's hide request is relayed through HideWindow, so the hosting window
            // is told through RequestWindowHide.
            this.TAndCViewModel.RequestHide += this.TAndCViewModel_RequestClose;
            this.Unloaded += this.Usercontrol_Unloaded;
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ordinary unloads, such as removal from the visual tree, return here and leave the
            // stored values untouched.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            // Every failure in this block, including the lookups that throw
            // InvalidOperationException, ends in the empty catch, so the unload handler never lets
            // an exception escape.
            try
            {
                // The getter is invoked on this control, and a result that is not an Array throws
                // into the catch.
                var valueArray = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (valueArray == null)
                {
                    throw new InvalidOperationException();
                }

                // Each slot from 0 to Length-1 is nulled, so a three-entry array gets
                // SetValue(null, 0), (null, 1) and (null, 2); the array's length stays the same.
                for (var i = 0; i <= valueArray.Length - 1; i++)
                {
                    valueArray.SetValue(null, i);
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
                    var entryType = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => a.GetTypes())
                        .Where(t => t.Name == "EffectiveValueEntry")
                        .FirstOrDefault();
                    if (entryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    var getValueProperty = entryType.GetProperty(
                        "Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (getValueProperty == null)
                    {
                       throw new InvalidOperationException();
                    }

                    this.effectiveValueEntryValueGetMethod = getValueProperty.GetGetMethod(true);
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
                    Type elementType = typeof(DependencyObject);

                    // DeclaredOnly limits the search to members declared on DependencyObject
                    // itself.
                    PropertyInfo effectiveValuesProperty = elementType.GetProperty(
                        "EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // GetGetMethod(true) returns the accessor even though it is non-public;
                    // because a null result throws instead of being cached, the next read repeats
                    // the lookup.
                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValuesGetMethod;
            }
        }

        public event EventHandler RequestWindowHide;

        private void TAndCViewModel_RequestClose(object sender, EventArgs e)
        {
            this.HideWindow();
        }

        private void HideWindow()
        {
            // Copying to a local first keeps a subscriber that unsubscribes between the check and
            // the call from causing a null invocation.
            var handler = this.RequestWindowHide;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute URI is handed to the shell to open, and setting Handled stops the
            // default navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        public void ScrolltoTop()
        {
            this.ScrollTerms.ScrollToTop();
        }

    }
}
