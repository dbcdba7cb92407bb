/*
 * Code-behind for an attachment item in message composition. Its remove button marks the bound
 * attachment as removed, and when it is unloaded during application shutdown it clears the
 * control's internal property storage through reflection. Two lazily cached getters locate
 * non-public WPF members: one on DependencyObject gives the effective-values array, and one
 * belongs to the first loaded type named EffectiveValueEntry. Each getter throws
 * InvalidOperationException if its member cannot be found.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ComposeAttachmentView.xaml
    /// </summary>
    public sealed partial class ComposeAttachmentView : UserControl
    {
        System.Reflection.MethodInfo effectiveValueEntryValueGetMethod;
        System.Reflection.MethodInfo effectiveValuesGetMethod;
        /// <summary>
        /// Finds the non-public Value getter on the first type named EffectiveValueEntry among all
        /// loaded assemblies and caches it per instance, so the scan runs at most once per control.
        /// A missing type, property or getter throws InvalidOperationException and leaves the cache
        /// null, so the next access scans again.
        /// </summary>
        protected System.Reflection.MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // GetTypes is called on every loaded assembly in turn and only the simple name
                    // is compared, so the first match wins regardless of namespace.
                    Type typeEffectiveValueEntry = (from a in AppDomain.CurrentDomain.GetAssemblies()
                                                    from t in a.GetTypes()
                                                    where t.Name == "EffectiveValueEntry"
                                                    select t).FirstOrDefault();

                    if (typeEffectiveValueEntry == null)
                        throw new InvalidOperationException();

                    var p = typeEffectiveValueEntry.GetProperty("Value",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.DeclaredOnly);

                    if (p == null)
                        throw new InvalidOperationException();

                    // Passing true returns the getter even though it is non-public.
                    this.effectiveValueEntryValueGetMethod = p.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Caches the getter of DependencyObject's non-public EffectiveValues property, declared on
        /// that type itself, with the same throw-on-missing rule.
        /// </summary>
        protected System.Reflection.MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    var t = typeof(DependencyObject);

                    var p = t.GetProperty("EffectiveValues",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.DeclaredOnly);

                    if (p == null)
                        throw new InvalidOperationException();

                    this.effectiveValuesGetMethod = p.GetGetMethod(true);

                    if (this.effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return this.effectiveValuesGetMethod;
            }
        }
        public ComposeAttachmentView()
        {
            InitializeComponent();
            this.Unloaded += Usercontrol_Unloaded;
        }
        /// <summary>
        /// Nulls every slot of this control's effective-values array when it is unloaded during
        /// dispatcher shutdown. Any exception, including one from the reflection lookup, is swallowed.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // The getter is invoked on this control with no arguments. The as-cast yields null
                // for a non-array result, which is turned into an exception and swallowed below.
                Array effectiveArray = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveArray == null)
                    throw new InvalidOperationException();

                for (int i = 0; i <= effectiveArray.Length - 1; i++)
                    effectiveArray.SetValue(null, i);
            }
            catch (Exception ex) { }
        }
        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The type must match exactly, so a subclass of AttachmentViewModel is ignored. A
                // null DataContext throws NullReferenceException, which is logged.
                if (this.DataContext.GetType() == typeof(AttachmentViewModel))
                {
                    AttachmentViewModel attachmentvm = (AttachmentViewModel)this.DataContext;
                    attachmentvm.Command = AttachmentViewModelCommands.Removed;

                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

    }
}
