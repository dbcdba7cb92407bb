/*
 * Keeps a message list scrolled to its newest item. Whenever the list's item container generator
 * reports that its containers are generated, a scroll to the end is queued on the application
 * dispatcher. The list's ScrollViewer is found by a depth-first search of the visual tree. On an
 * unload during dispatcher shutdown, the control drops the generator subscription and resets its
 * effective-value array through reflection.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    public partial class ConverstionPreviewView : UserControl
    {
        /// <summary>
        /// Caches for the reflected getters, each filled on the first read of the matching property
        /// below.
        /// </summary>
        MethodInfo effectiveValueEntryValueGetMethod = null;
        MethodInfo effectiveValuesGetMethod = null;

        public ConverstionPreviewView()
        {
            InitializeComponent();
            // The subscription is made here and removed only in the shutdown path of the unload
            // handler.
            this.lstMessages.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            this.Unloaded += new RoutedEventHandler(ConversationListItemView_Unloaded);


        }

        void ConversationListItemView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleanup runs only once the dispatcher has begun shutting down; on an ordinary unload
            // the method returns here and the StatusChanged subscription stays in place.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // Removing with a new delegate instance works because removal matches on target
                // and method, not on the delegate object.
                this.lstMessages.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);

                // Use reflection to clear the EffectiveValueEntry[] array of all dependency properties.
                Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                    throw new InvalidOperationException();
                // SetValue with null stores each element type's default value.
                for (int i = 0; i < effectiveValues.Length; i++)
                    effectiveValues.SetValue(null, i);
            }
            catch (Exception exc)
            {
                // It's possible that .NET will break this. For cleanliness we ignore it.
            }
        }

        /// <summary>
        /// Works the same way as the window's lookup: the first read scans every loaded assembly
        /// for a type named EffectiveValueEntry, and any failure throws InvalidOperationException
        /// and leaves the cache empty.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Get the type of the internal EffectiveValueEntry struct

                    Type entryType = (from domainAssembly in AppDomain.CurrentDomain.GetAssemblies()
                                      from assemblyType in domainAssembly.GetTypes()
                                      where assemblyType.Name == "EffectiveValueEntry"
                                      select assemblyType).FirstOrDefault();

                    if (entryType == null)
                        throw new InvalidOperationException();
                    // Get the EffectiveValueEntry.Value property

                    PropertyInfo valueProperty = entryType.GetProperty("Value", BindingFlags.NonPublic |
                                                                                BindingFlags.Instance |
                                                                                BindingFlags.DeclaredOnly);
                    // Get the EffectiveValueEntry.Value property "get" method

                    if (valueProperty == null)
                        throw new InvalidOperationException();
                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValueEntryValueGetMethod;
            }
        } // EffectiveValueEntryValueGetMethod


        /// <summary>
        /// Caches the getter of DependencyObject's non-public EffectiveValues property;
        /// GetGetMethod(true) is needed to reach a non-public accessor.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    // Get the DependencyObject.EffectiveValues property

                    Type doType = typeof(DependencyObject);

                    PropertyInfo effectiveValues = doType.GetProperty("EffectiveValues", BindingFlags.NonPublic |
                                                                                         BindingFlags.Instance |
                                                                                         BindingFlags.DeclaredOnly);
                    // Get the DependencyObject.EffectiveValues property "get" method

                    if (effectiveValues == null)
                        throw new InvalidOperationException();
                    effectiveValuesGetMethod = effectiveValues.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        } // EffectiveValuesGetMethod

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                // ContainersGenerated can be reported again whenever the items change, so each new
                // batch of messages triggers another scroll.
                if (this.lstMessages.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    // Input priority is below Render and Loaded, so queued layout work for the new
                    // containers runs before the scroll. The inner try keeps a failure in the
                    // queued call from escaping into the dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {
                            ScrollToLastMessage();
                        }
                        catch (Exception exception)
                        {
                            Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exception.Message + exception.StackTrace));
                        }
                    }));
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry( exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        /// <summary>
        /// Depth-first, pre-order search: returns o itself if it is a ScrollViewer, otherwise the
        /// first ScrollViewer among its descendants in child order. Returns null if there is none,
        /// for example before the list's template has been applied.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer) { return o; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(o, i);
                DependencyObject result = GetScrollViewer(child);
                if (result != null) { return result; }
            }
            return null;
        }

        public void ScrollToLastMessage()
        {
            try
            {
                // A null result, such as from a list with no ScrollViewer in its visual tree yet,
                // skips the scroll.
                ScrollViewer listScrollViewer = GetScrollViewer(this.lstMessages) as ScrollViewer;
                if (listScrollViewer != null)
                {
                    listScrollViewer.ScrollToEnd();
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry( exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }
 
    }
}
