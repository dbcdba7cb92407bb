/*
 * Keeps a grid layout in step with a bindable media collection. Setting MediaItems moves the
 * change handler from the old collection to the new one and lays the items out again; every later
 * add, remove or reset in an observable collection repeats that layout. The layout copies the
 * items into a new list, gives each a row and column in reading order, then sets RowCount and
 * ItemsSource. As each container is generated, it receives its item's column span.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.CustomControls
{
    /// <summary>
    /// The gallery grid. VirtualizingVariableGrid, its items panel, reads a List of MediaItem as
    /// ItemsSource, each item's GridRow and ColSpan, and RowCount; this control builds them from
    /// MediaItems, three items to a line, again whenever that collection changes.
    /// </summary>
    public class MediaItemsControl : ItemsControl
    {
        /// <summary>
        /// The change callback runs for every new value, null included; a null collection leaves
        /// RowCount at 0 and an empty ItemsSource.
        /// </summary>
        public static readonly DependencyProperty MediaItemsProperty = DependencyProperty.Register("MediaItems", typeof(IEnumerable<MediaItem>), typeof(MediaItemsControl), new PropertyMetadata(null, OnMediaItemsChanged));

        public static readonly DependencyProperty RowCountProperty = DependencyProperty.Register("RowCount", typeof(int), typeof(MediaItemsControl), new PropertyMetadata(0));

        public IEnumerable<MediaItem> MediaItems
        {
            get { return (IEnumerable<MediaItem>)GetValue(MediaItemsProperty); }
            set { SetValue(MediaItemsProperty, value); }
        }

        public int RowCount
        {
            get { return (int)GetValue(RowCountProperty); }
            set { SetValue(RowCountProperty, value); }
        }

        private static void OnMediaItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaItemsControl control = (MediaItemsControl)d;
            // Unhooking the old collection stops a replaced collection from re-running this
            // control's layout when it changes later.
            if (e.OldValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= control.MediaItems_CollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += control.MediaItems_CollectionChanged;
            }
            control.LayoutItems();
        }

        private void MediaItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LayoutItems();
        }

        private void LayoutItems()
        {
            // ToList builds a new list on every call, so ItemsSource always gets a fresh
            // reference.
            List<MediaItem> items = MediaItems == null ? null : MediaItems.ToList();
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].ColSpan = 1;
                    // Items fill rows left to right, three per row: index 7 gives row 7/3 = 2 and
                    // column 7%3 = 1.
                    items[i].GridRow = i / 3;
                    items[i].GridCol = i % 3;
                }
            }
            // Adding 2 before dividing rounds up: 7 items give 9/3 = 3 rows, 6 give 2, and 0 give
            // 0.
            RowCount = items == null ? 0 : (items.Count + 2) / 3;
            ItemsSource = items;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // The cast requires every item to be a MediaItem, which holds for the lists
            // LayoutItems supplies.
            Grid.SetColumnSpan((UIElement)element, ((MediaItem)item).ColSpan);
        }

        /// <summary>
        /// Scrolls the grid back to its first line (the template's ScrollViewer is named
        /// PART_ScrollViewer).
        /// </summary>
        public void ScrollToTop()
        {
            // Before a template is applied, Template is null and the call does nothing.
            ScrollViewer scrollViewer = Template == null ? null : Template.FindName("PART_ScrollViewer", this) as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToTop();
            }
        }
    }
}
