/*
 * Hosts the attachment-mode audio view. It passes an AttachmentViewModel from the control's
 * DataContext down to LayoutRoot. On unload it uses reflection to reach the non-public
 * EffectiveValues storage of WPF's DependencyObject and nulls out every entry. Reflection lookups
 * are cached in fields on first use and retried on the next access if they failed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;
using System.Reflection;

namespace WinWELNEFENClient.Views
{
    public partial class AudioView_AttachmentMode : UserControl
    {
        /// <summary>
        /// Cached getter of the non-public Value property on a type named EffectiveValueEntry; null
        /// until EffectiveValueEntryValueGetMethod first resolves it.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter of DependencyObject's non-public EffectiveValues property; filled on first
        /// access to EffectiveValuesGetMethod.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public AudioView_AttachmentMode()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                AttachmentViewModel vm = null;
                // Exact type comparison: a subclass of AttachmentViewModel or a null DataContext
                // fails it, leaving LayoutRoot's DataContext as it was.
                if (this.DataContext != null && this.DataContext.GetType() == typeof(AttachmentViewModel))
                {
                    vm = (AttachmentViewModel)this.DataContext;

                    this.LayoutRoot.DataContext = vm;
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so a failure here does not escape the event handler.
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invoked on this control, so the array holds this UserControl's own stored
                // property values.
                var effectiveValues = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                // The check catches both a null result and one that is not an Array; the throw
                // lands in the empty catch, so unload continues silently.
                if (effectiveValues is null)
                    throw new InvalidOperationException();

                // Visits every index, e.g. a length of 3 clears 0, 1 and 2; an empty array does
                // nothing.
                for (var i = 0; i <= effectiveValues.Length - 1; i++)
                    effectiveValues.SetValue(null, i);
            }
            catch (Exception)
            { }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod is null)
                {
                    // Takes the first type in any loaded assembly whose simple name matches,
                    // without checking namespace or assembly.
                    Type effectiveValueEntryValueType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (effectiveValueEntryValueType is null)
                        throw new InvalidOperationException();
                    // DeclaredOnly restricts the lookup to members declared on that type itself,
                    // not inherited ones.
                    PropertyInfo effectiveValueEntryValueProperty = effectiveValueEntryValueType.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (effectiveValueEntryValueProperty is null)
                        throw new InvalidOperationException();
                    // Passing true lets a non-public getter be returned.
                    effectiveValueEntryValueGetMethod = effectiveValueEntryValueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod is null)
                        throw new InvalidOperationException();
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod is null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);
                    // A failed lookup throws before the field is set, so the next access tries
                    // again.
                    PropertyInfo effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty is null)
                        throw new InvalidOperationException();
                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod is null)
                        throw new InvalidOperationException();
                }
                return effectiveValuesGetMethod;
            }
        }
    }
}
