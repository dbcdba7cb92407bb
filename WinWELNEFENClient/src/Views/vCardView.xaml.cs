/*
 * Shows a vCard by giving its inner layout a vCardViewModel built from the control's DataContext,
 * when that is a MediaItem or an AttachmentViewModel. On Unloaded, and only after dispatcher
 * shutdown has begun, it uses reflection to reach DependencyObject's non-public EffectiveValues
 * array and sets every entry to null. Each reflected getter is looked up once per instance and
 * cached in a field. A lookup that cannot find its target throws InvalidOperationException.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.ViewModels;
using System.Reflection;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    public partial class vCardView : UserControl
    {
        public vCardView()
        {
            InitializeComponent();
            // The handler stays subscribed for the control's lifetime and acts only during
            // shutdown.
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }

        MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter of DependencyObject's non-public EffectiveValues property, resolved lazily
        /// by EffectiveValuesGetMethod.
        /// </summary>
        MethodInfo effectiveValuesGetMethod;

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Outside dispatcher shutdown the handler does nothing, so a control unloaded and
            // loaded again during normal use keeps its property values.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            // Any failure in here, from the reflection lookup or from the loop, is swallowed by
            // the empty catch, so unloading never throws.
            try
            {
                // Setting all entries of the effectiveValues array to null
                // to make the user control garbage collectable.
                Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                {
                    // A missing array goes to the empty catch below, the same as a failed
                    // reflection lookup.
                    throw new InvalidOperationException();
                }
                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    // Each slot is overwritten with null while the array keeps its length.
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception)
            { }
        }


        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    //Getting the Type "EffectiveValueEntry" where it is declared as particular implementation of DependencyObjects differ between versions of WPF.
                    Type effectiveValueEntryType = (from assembly in AppDomain.CurrentDomain.GetAssemblies()
                                                    from type in assembly.GetTypes()
                                                    where type.Name == "EffectiveValueEntry"
                                                    select type).FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }
                    //Getting the property info. As this is an internal property DeclaredOnly flag is passed for binding flags.
                    PropertyInfo effectiveValueEntryValuesProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (effectiveValueEntryValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    //Getting the GetGetMethod where useInternal flag is set to true.
                    this.effectiveValueEntryValueGetMethod = effectiveValueEntryValuesProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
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
                // The getter is resolved once per instance, and later reads reuse the cached
                // MethodInfo.
                if (effectiveValuesGetMethod == null)
                {
                    //Getting the Type "DependencyObject" where the property EffectiveValues is declared.
                    Type dependencyObjectType = typeof(System.Windows.DependencyObject);
                    //Getting the property info. As this is an internal property DeclaredOnly flag is passed for binding flags.
                    PropertyInfo effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    // Null means DependencyObject itself declares no non-public instance property
                    // of this name in the loaded WPF.
                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    //Getting the MethodInfo where useInternal flag is set to true.
                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return this.effectiveValuesGetMethod;
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // A null DataContext makes GetType throw, and the catch logs it while LayoutRoot
                // keeps its previous DataContext. Matching is by exact type, so subclasses of
                // MediaItem or AttachmentViewModel are ignored.
                if (DataContext.GetType() == typeof(MediaItem))
                {
                    MediaItem item = (MediaItem)DataContext;
                    if (item != null)
                    {
                        vCardViewModel vCardViewModel = new vCardViewModel(item);
                        // Only LayoutRoot gets the new view model; the control's own DataContext
                        // keeps the source item.
                        LayoutRoot.DataContext = vCardViewModel;
                    }
                }
                else if (DataContext.GetType() == typeof(AttachmentViewModel))
                {
                    AttachmentViewModel item = (AttachmentViewModel)DataContext;
                    if (item != null)
                    {
                        // A new vCardViewModel is built on every matching DataContext change, and
                        // no earlier one is reused.
                        vCardViewModel vCardViewModel = new vCardViewModel(item);
                        LayoutRoot.DataContext = vCardViewModel;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
}
