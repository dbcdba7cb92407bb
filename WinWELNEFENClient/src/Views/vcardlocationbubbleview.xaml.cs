/*
 * Shows an attachment as a vCard location bubble and opens its location in the default handler
 * when clicked. When the data context changes, the attachment view model is wrapped in a
 * vCardViewModel for the inner layout. During dispatcher shutdown, the Unloaded handler uses
 * cached reflection getters to clear the control's internal array of stored dependency property
 * values.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    public partial class vCardLocationBubbleView
    {
        /// <summary>
        /// The Unloaded subscription is what triggers the shutdown-time clearing below.
        /// </summary>
        public vCardLocationBubbleView()
        {
            InitializeComponent();
            Unloaded += Usercontrol_Unloaded;
        }

        /// <summary>
        /// When the control unloads during dispatcher shutdown, sets every slot of DependencyObject's
        /// non-public EffectiveValues array to null, so the array no longer refers to the stored property
        /// values. Any failure is swallowed silently, including the property not existing in the
        /// running framework.
        /// </summary>
        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ordinary unloads, such as removing the bubble from a list, return here and leave the
            // values intact.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // A null or non-array result is turned into an exception, so it ends in the same
                // silent catch as a missing property.
                var effectiveValuesArray = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValuesArray == null)
                    throw new InvalidOperationException();

                // Sets each slot to null in turn; the array keeps its length.
                for (int i = 0; i <= effectiveValuesArray.Length - 1; i++)
                {
                    effectiveValuesArray.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lazily finds the first loaded type whose short name is EffectiveValueEntry and caches
        /// the getter of its non-public Value property. It throws InvalidOperationException if the
        /// type, the property or the getter is not found.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type of every loaded assembly and matches by short name only, so
                    // the first match in load order wins.
                    Type effectiveValueEntryType = (AppDomain.CurrentDomain.GetAssemblies()
                                                             .SelectMany(a => a.GetTypes())
                                                             .Where(t => t.Name == "EffectiveValueEntry")
                                                             .FirstOrDefault());

                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    PropertyInfo valueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (valueProperty == null)
                        throw new InvalidOperationException();

                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Reflection runs on first access only; after that the cached getter is returned. A
        /// missing property or getter throws InvalidOperationException, which Usercontrol_Unloaded
        /// swallows.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);

                    PropertyInfo effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();

                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        }

        /// <summary>
        /// Both caches stay null until their property is first read, and each control instance has
        /// its own pair.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Matches only the exact type AttachmentViewModel, not subclasses. A null
                // DataContext makes GetType throw, and the catch logs it.
                if (DataContext.GetType() == typeof(AttachmentViewModel))
                {
                    var currentAttachmentViewModel = (AttachmentViewModel)DataContext;
                    if (currentAttachmentViewModel != null)
                    {
                        var vCardViewModel = new vCardViewModel(currentAttachmentViewModel);
                        // Only LayoutRoot gets the vCard wrapper; the control itself keeps the
                        // attachment as its DataContext, which the click handler relies on.
                        LayoutRoot.DataContext = vCardViewModel;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(new LogEntry(exc.Message + "StackTrace :  " + exc.StackTrace));
            }
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Builds a fresh vCardViewModel from the control's DataContext instead of reading
                // LayoutRoot's. A DataContext of another type makes the cast throw, and the error
                // is logged.
                var currentAttachmentViewModel = (AttachmentViewModel)DataContext;
                if (currentAttachmentViewModel != null)
                {
                    var vCardViewModel = new vCardViewModel(currentAttachmentViewModel);
                    if (!string.IsNullOrWhiteSpace(vCardViewModel.LocationUrl))
                    {
                        Uri locationUri;
                        // Only absolute http or https addresses are started. Relative paths, file
                        // URIs and other schemes are ignored without any message.
                        if (Uri.TryCreate(vCardViewModel.LocationUrl, UriKind.Absolute, out locationUri) &&
                            (locationUri.Scheme == Uri.UriSchemeHttp || locationUri.Scheme == Uri.UriSchemeHttps))
                        {
                            Process.Start(new ProcessStartInfo(vCardViewModel.LocationUrl));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(new LogEntry(exc.Message + "StackTrace :  " + exc.StackTrace));
            }
        }
    }
}
