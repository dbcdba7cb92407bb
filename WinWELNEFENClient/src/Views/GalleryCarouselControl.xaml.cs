/*
 * Shows a thumbnail list with previous and next buttons that step the selection, and keeps the
 * selected thumbnail scrolled into view. Each time the list finishes generating item containers,
 * it moves keyboard focus to the selected container, or to the first one when nothing is selected.
 * On unload it reads, through reflection, the non-public EffectiveValues array that
 * DependencyObject holds for this control and sets every slot to null. The two reflection
 * properties resolve their getter on first use and cache it in a field per instance.
 */
namespace WinWELNEFENClient.Views
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using WinWELNEFENClient.ViewModels;
    using WinWELNEFENClient.Views.ImageEditor;
    public partial class GalleryCarouselControl : UserControl
    {
        /// <summary>
        /// Cached getter for the non-public Value property of a type named EffectiveValueEntry,
        /// filled on the first read of EffectiveValueEntryValueGetMethod.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter for DependencyObject's non-public EffectiveValues property, filled on the
        /// first read of EffectiveValuesGetMethod and used by the unload handler.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;


        public GalleryCarouselControl()
        {
            // Must run before the subscriptions below, because MediaThumbnailList is a XAML-named
            // element that is only assigned here.
            this.InitializeComponent();
            this.Unloaded += new RoutedEventHandler(this.Usercontrol_Unloaded);
            this.MediaThumbnailList.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
        }
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                // StatusChanged fires on every generator state change, and focus is only moved
                // once containers exist, since ContainerFromIndex and ContainerFromItem return
                // null before then.
                if (MediaThumbnailList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    if (MediaThumbnailList.SelectedItem == null)
                    {
                        // Index 0 is the first thumbnail; with an empty list, or when that
                        // container is not realized, the cast yields null and nothing gets focus.
                        ListBoxItem lbi = MediaThumbnailList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                        if (lbi != null)
                        {
                            lbi.Focus();
                        }
                    }
                    else
                    {
                        ListBoxItem lbi = MediaThumbnailList.ItemContainerGenerator.ContainerFromItem(MediaThumbnailList.SelectedItem) as ListBoxItem;
                        if (lbi != null)
                        {
                            lbi.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, without a stack trace, and the exception goes no
                // further.
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString()));
            }
        }
        private void MediaThumbnailList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MediaThumbnailList.ScrollIntoView(MediaThumbnailList.SelectedItem);
        }
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invokes the cached getter on this control; null means the getter returned
                // something that is not an Array.
                Array values = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (values == null)
                {
                    throw new InvalidOperationException();
                }
                // For a 3-entry array, slots 0, 1 and 2 are cleared; any exception, including a
                // failed lookup in EffectiveValuesGetMethod, is swallowed by the empty catch.
                for (int i = 0; i < values.Length; i++)
                {
                    values.SetValue(null, i);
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
                    // Scans every type in every loaded assembly and takes the first one whose
                    // simple name matches, so the cost grows with the number of loaded types and
                    // is paid once per control instance.
                    Type effectiveValueEntryType = AppDomain.CurrentDomain
                                                            .GetAssemblies()
                                                            .SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // DeclaredOnly limits the search to a Value property declared on that type
                    // itself. Each failed step throws InvalidOperationException and leaves the
                    // cache null, so the next read tries again.
                    var effectiveValueEntryValueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (effectiveValueEntryValueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    this.effectiveValueEntryValueGetMethod = effectiveValueEntryValueProperty.GetGetMethod(true);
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
                    Type dependencyObjectType = typeof(DependencyObject);
                    // Looks only on DependencyObject itself; a missing property or getter throws
                    // InvalidOperationException, which the unload handler catches.
                    PropertyInfo effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return this.effectiveValuesGetMethod;
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ThumbnailScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so Previous then does nothing, and at
            // index 0 the selection stays put.
            if (MediaThumbnailList.SelectedIndex > 0)
            {
                MediaThumbnailList.SelectedIndex = MediaThumbnailList.SelectedIndex - 1;
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // With 5 items the last index is 4: from 3 this moves to 4, and from 4 nothing
            // happens; from -1 with at least one item it selects index 0.
            if (MediaThumbnailList.SelectedIndex < MediaThumbnailList.Items.Count - 1)
            {
                MediaThumbnailList.SelectedIndex = MediaThumbnailList.SelectedIndex + 1;
            }
        }
    }
}
