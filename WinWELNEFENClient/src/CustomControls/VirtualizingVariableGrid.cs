/*
 * Lays out item containers in lines of three columns, creating containers only for the lines near
 * the vertical scroll position and recycling the rest, and acts as its own scroll handler for a
 * ScrollViewer. Each measure pass clamps the stored offset to the extent from GetExtentInfo and
 * asks GetLayoutInfo for the first and last item index to realize. It then recycles containers
 * outside that range, generates the range in order, and records a Rect per container that
 * ArrangeOverride later applies. The range is found from the ItemsSource data rows, while
 * placement follows each container's Grid.ColumnSpan, so the two must agree. Offset setters store
 * the new value and invalidate measure. The panel does nothing until a dispatcher callback after
 * construction finds its owning ItemsControl.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using WinWELNEFENCommon.Utilities;
namespace WinWELNEFENClient.CustomControls
{
    /// <summary>
    /// Scrolling is vertical only in effect: the extent width always equals the viewport width, so
    /// the horizontal offset is held at 0 and layout never reads it.
    /// </summary>
    public class VirtualizingVariableGrid : VirtualizingPanel, IScrollInfo
    {
        private const double ScrollLineAmount = 16.0;

        /// <summary>
        /// Default 1.0 for both; a change re-runs measure through HandleItemDimensionChanged.
        /// ItemWidth is the measure width of single-column items and the horizontal step after
        /// them; ItemHeight is the line height used for offsets, the extent and the range search.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth", typeof(double), typeof(VirtualizingVariableGrid), new PropertyMetadata(1.0, new PropertyChangedCallback(HandleItemDimensionChanged)));
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(VirtualizingVariableGrid), new PropertyMetadata(1.0, new PropertyChangedCallback(HandleItemDimensionChanged)));
        /// <summary>
        /// Item index a container was generated for in the current pass; -1 means no pass has
        /// claimed it, which is how RemoveRedundantChildren picks what to drop.
        /// </summary>
        private static readonly DependencyProperty VirtualItemIndexProperty = DependencyProperty.RegisterAttached("VirtualItemIndex", typeof(int), typeof(VirtualizingVariableGrid), new PropertyMetadata(-1));

        /// <summary>
        /// Total line count: it sets the extent height and decides when the realized range simply
        /// runs to the last item. The metadata re-runs measure and arrange on change.
        /// </summary>
        public static readonly DependencyProperty RowCountProperty = DependencyProperty.RegisterAttached("RowCount",
                                               typeof(int),
                                               typeof(VirtualizingVariableGrid),
                                               new FrameworkPropertyMetadata(
                                                   default(int), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Measure height for items spanning more than one column. lineTop still advances by one
        /// ItemHeight, so a taller value makes the item reach into the lines below.
        /// </summary>
        public static readonly DependencyProperty MaxItemHeightProperty = DependencyProperty.RegisterAttached("MaxItemHeight",
                                               typeof(double),
                                               typeof(VirtualizingVariableGrid),
                                               new FrameworkPropertyMetadata(
                                                   default(double), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Measure width for spanning items, and the horizontal step after a spanning item that
        /// does not close its line.
        /// </summary>
        public static readonly DependencyProperty MaxItemWidthProperty = DependencyProperty.RegisterAttached("MaxItemWidth",
                                       typeof(double),
                                       typeof(VirtualizingVariableGrid),
                                       new FrameworkPropertyMetadata(
                                           default(double), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        private static int GetVirtualItemIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(VirtualItemIndexProperty);
        }

        private static void SetVirtualItemIndex(DependencyObject obj, int value)
        {
            obj.SetValue(VirtualItemIndexProperty, value);
        }

        public double ItemHeight
        {
            get
            {
                return (double)GetValue(ItemHeightProperty);
            }
            set
            {
                SetValue(ItemHeightProperty, value);
            }
        }
        public double ItemWidth
        {
            get
            {
                return (double)GetValue(ItemWidthProperty);
            }
            set
            {
                SetValue(ItemWidthProperty, value);
            }
        }

        public double MaxItemHeight
        {
            get
            {
                return (double)GetValue(MaxItemHeightProperty);
            }
            set
            {
                SetValue(MaxItemHeightProperty, value);
            }
        }

        public double MaxItemWidth
        {
            get
            {
                return (double)GetValue(MaxItemWidthProperty);
            }
            set
            {
                SetValue(MaxItemWidthProperty, value);
            }
        }

        public int RowCount
        {
            get
            {
                return (int)GetValue(RowCountProperty);
            }
            set
            {
                SetValue(RowCountProperty, value);
            }
        }

        /// <summary>
        /// Width mirrors the viewport width; height comes from ExtentInfo.ExtentHeight at the last
        /// measure.
        /// </summary>
        private Size _extentSize;
        private Size _viewportSize;
        /// <summary>
        /// Y is the vertical scroll position read by GetLayoutInfo; X stays 0 because its clamp
        /// range is empty.
        /// </summary>
        private Point _offset;
        private ItemsControl _itemsControl;
        private IRecyclingItemContainerGenerator _itemsGenerator;
        /// <summary>
        /// Rect per realized container, rebuilt on each measure and consumed by ArrangeOverride.
        /// </summary>
        private readonly Dictionary<UIElement, Rect> _childLayouts = new Dictionary<UIElement, Rect>();
        /// <summary>
        /// True for the whole measure pass; both offset setters return early while it is set.
        /// </summary>
        private bool _isInMeasure;
        /// <summary>
        /// Initialize is queued on the application dispatcher so the owner lookup runs after
        /// construction. In design mode it is never queued, so _itemsControl stays null and measure
        /// keeps returning availableSize. Exceptions from either step are logged and not rethrown.
        /// </summary>
        public VirtualizingVariableGrid()
        {
            try
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return;
                System.Windows.Threading.Dispatcher dispatchObj = Application.Current.Dispatcher;
                dispatchObj.BeginInvoke(new System.Action(() =>
                {
                    try
                    {
                        this.Initialize();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + " Stack trace : " + ex.StackTrace));
            }
        }
       

        /// <summary>
        /// Stores the ItemsControl this panel hosts items for and its generator as a recycling
        /// generator (the explicit cast throws if it is not one), then asks for a measure now that
        /// layout can run.
        /// </summary>
        private void Initialize()
        {
            _itemsControl = ItemsControl.GetItemsOwner(this);
            _itemsGenerator = (IRecyclingItemContainerGenerator)ItemContainerGenerator;
            InvalidateMeasure();
        }

        /// <summary>
        /// Any item change invalidates measure, which recomputes extent, range and containers from
        /// the start.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            base.OnItemsChanged(sender, args);
            InvalidateMeasure();
        }

        /// <summary>
        /// Until Initialize has run this returns availableSize unchanged. Otherwise it rebuilds
        /// _childLayouts and the child list for the current offset, keeping _isInMeasure set so
        /// offset changes requested during the pass are ignored.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (this._itemsControl == null)
                return availableSize;
            this._isInMeasure = true;
            // Cleared first because every realized container is added again below, and
            // Dictionary.Add would throw on a key left from the last pass.
            this._childLayouts.Clear();
            VirtualizingVariableGrid.ExtentInfo extentInfo = this.GetExtentInfo(availableSize, this.ItemHeight);
            // Done before the range is computed, so a smaller RowCount or taller viewport pulls
            // the offset back inside the new extent. Example: extent 1000, viewport 400, stored
            // offset 900 becomes 600.
            this.EnsureScrollOffsetIsWithinConstrains(extentInfo);
            ItemLayoutInfo layoutInfo = this.GetLayoutInfo(availableSize, this.ItemHeight, extentInfo);
            // Every current child is marked -1 here. The loop re-marks the ones it generates, and
            // RemoveRedundantChildren then drops whatever is still -1.
            this.RecycleItems(layoutInfo);
            // With a null source the range is 0 to -1, so the loop never runs and every child is
            // removed afterwards.
            GeneratorPosition position = this._itemsGenerator.GeneratorPositionFromIndex(layoutInfo.FirstRealizedItemIndex);
            int childIndex = 0;
            double left = layoutInfo.FirstRealizedItemLeft;
            double lineTop = layoutInfo.FirstRealizedLineTop;
            bool spanFillsLine = false;
            bool spanLeavesColumn = false;
            int columnsUsed = 0;
            bool newlyRealized;
            // allowStartAtRealizedItem is true so generation may begin on an already realized
            // container; disposing the returned object ends the generation batch.
            using (IDisposable disposable = (this._itemsGenerator as IItemContainerGenerator).StartAt(position, GeneratorDirection.Forward, true))
            {
                int itemIndex = layoutInfo.FirstRealizedItemIndex;
                while (itemIndex <= layoutInfo.LastRealizedItemIndex)
                {
                    UIElement child = this._itemsGenerator.GenerateNext(out newlyRealized) as UIElement;
                    if (child != null)
                    {
                        VirtualizingVariableGrid.SetVirtualItemIndex(child, itemIndex);
                        // A new container is inserted at childIndex. A reused one is moved to
                        // childIndex if a different element sits there, keeping Children in item
                        // order. Past the end of Children it is appended.
                        if (newlyRealized)
                        {
                            this.InsertInternalChild(childIndex, child);
                        }
                        else if (childIndex < this.Children.Count)
                        {
                            if (!object.ReferenceEquals(this.Children[childIndex], child))
                            {
                                int index = this.Children.IndexOf(child);
                                if (index >= 0)
                                    this.RemoveInternalChildRange(index, 1);
                                this.InsertInternalChild(childIndex, child);
                            }
                        }
                        else
                            this.AddInternalChild(child);
                        (this._itemsGenerator as IItemContainerGenerator).PrepareItemContainer(child);
                        // columnsUsed counts the columns used on the current line. Three means the line
                        // is full.
                        int columnSpan = (int)child.GetValue(System.Windows.Controls.Grid.ColumnSpanProperty);
                        columnsUsed += columnSpan;
                        if (columnSpan > 1)
                        {
                            // spanFillsLine marks a spanning item that completes the line. spanLeavesColumn marks one
                            // that leaves a column free after it.
                            if (columnsUsed % 3 == 0)
                                spanFillsLine = true;
                            else
                                spanLeavesColumn = true;

                            // Its Rect takes the DesiredSize from this larger constraint, so how
                            // far it extends below its line depends on MaxItemHeight.
                            child.Measure(new Size(MaxItemWidth, MaxItemHeight));
                        }
                        else
                        {
                            child.Measure(new Size(ItemWidth, ItemHeight));
                        }
                        
                        
                        
                        Size desiredSize = child.DesiredSize;
                        // The Rect uses the DesiredSize the container reported for the constraint
                        // just given, not a fixed cell size.
                        Rect layout = new Rect(new Point(left, lineTop), desiredSize);
                        this._childLayouts.Add(child, layout);
                        // left moves by MaxItemWidth after a spanning item that leaves its line
                        // open and by ItemWidth after a single item. It is not moved after the
                        // item that fills the line, because the branch below sets it.
                        if ((spanLeavesColumn|| spanFillsLine) && columnsUsed < 3)
                            left += MaxItemWidth;
                        else if(columnsUsed!=3)
                            left += ItemWidth;

                        // When a line fills, the top moves down one ItemHeight. After a spanning
                        // item, columnsUsed restarts at 2, so the spanning item also takes two columns of
                        // the next line. In the spanLeavesColumn case left is kept: with spans [2,1], the
                        // next line starts at MaxItemWidth, beside the spanning item.
                        if (columnsUsed == 3)
                        {
                            if (spanLeavesColumn)
                            {
                                lineTop += ItemHeight;
                                columnsUsed = 2;
                            }
                            else if (spanFillsLine)
                            {
                                // Trace with spans [1,2,1]: the spanning item is placed at left
                                // ItemWidth. Then left resets to 0 and columnsUsed to 2, so the
                                // third item lands at left 0 one line lower, under the first item
                                // and beside the span.
                                left = 0;
                                lineTop += ItemHeight;
                                columnsUsed = 2;
                            }
                            else
                            {
                                // Plain full line: with spans [1,1,1] left went 0, ItemWidth,
                                // 2*ItemWidth, and the next line starts again at column 0 with
                                // nothing taken.
                                left = 0;
                                lineTop += ItemHeight;
                                columnsUsed = 0;
                            }
                            // Cleared so that a span on this line does not change the horizontal
                            // steps of the next one.
                            spanLeavesColumn = false;
                            spanFillsLine = false;
                        }
                    }
                    // childIndex advances even when the generator returns no UIElement, so it
                    // always equals itemIndex minus FirstRealizedItemIndex.
                    ++itemIndex;
                    ++childIndex;
                }
            }
            // Removes containers still marked -1 by RecycleItems, that is, those the loop did not
            // claim this pass.
            this.RemoveRedundantChildren();
            // Run after layout so ScrollOwner sees the viewport and extent this pass used.
            this.UpdateScrollInfo(availableSize, extentInfo);
            // WPF rejects an infinite desired size, so an unbounded dimension reports 0. Otherwise
            // the panel claims all the space it is offered.
            Size size = new Size(double.IsInfinity(availableSize.Width) ? 0.0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0.0 : availableSize.Height);
            this._isInMeasure = false;
            return size;
        }

        /// <summary>
        /// X needs no clamp here because SetHorizontalOffset already holds it at 0.
        /// </summary>
        private void EnsureScrollOffsetIsWithinConstrains(VirtualizingVariableGrid.ExtentInfo extentInfo)
        {
            this._offset.Y = this.Clamp(this._offset.Y, 0.0, extentInfo.MaxVerticalOffset);
        }

        /// <summary>
        /// Children outside the new range go back to the generator for reuse but stay in Children
        /// until RemoveRedundantChildren runs. A GeneratorPosition with negative Index means the
        /// generator has no realized container for that item, so nothing is recycled. Every child,
        /// in range or not, is reset to -1.
        /// </summary>
        private void RecycleItems(ItemLayoutInfo layoutInfo)
        {
            foreach (UIElement child in Children)
            {
                int virtualItemIndex = GetVirtualItemIndex(child);
                if (virtualItemIndex < layoutInfo.FirstRealizedItemIndex || virtualItemIndex > layoutInfo.LastRealizedItemIndex)
                {
                    GeneratorPosition position = this._itemsGenerator.GeneratorPositionFromIndex(virtualItemIndex);
                    if (position.Index >= 0)
                        this._itemsGenerator.Recycle(position, 1);
                }
                SetVirtualItemIndex(child, -1);
            }
        }

        /// <summary>
        /// Places each child at the Rect recorded during measure. The Dictionary indexer throws for
        /// a child with no entry, so this depends on the preceding measure having recorded every
        /// child.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.Children)
                child.Arrange(this._childLayouts[child]);
            return finalSize;
        }

        /// <summary>
        /// Extent width is set equal to the viewport width, which gives SetHorizontalOffset a clamp
        /// range of 0 to 0.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize, VirtualizingVariableGrid.ExtentInfo extentInfo)
        {
            this._viewportSize = availableSize;
            this._extentSize = new Size(availableSize.Width, extentInfo.ExtentHeight);
            this.InvalidateScrollInfo();
        }

        /// <summary>
        /// Walks backwards so that removing one child does not shift the ones still to be checked.
        /// </summary>
        private void RemoveRedundantChildren()
        {
            for (int index = this.Children.Count - 1; index >= 0; --index)
            {
                if (VirtualizingVariableGrid.GetVirtualItemIndex(this.Children[index]) == -1)
                    this.RemoveInternalChildRange(index, 1);
            }
        }

        /// <summary>
        /// The range comes from the data, not from containers. ItemsSource must be a List of
        /// MediaItem (the cast throws otherwise), each item's GridRow gives its line, and items
        /// must be stored in line order. A null source gives range 0 to -1.
        /// </summary>
        private ItemLayoutInfo GetLayoutInfo(Size availableSize, double itemHeight,
                                              VirtualizingVariableGrid.ExtentInfo extentInfo)
        {
            if (this._itemsControl == null)
                return new ItemLayoutInfo();
            List<WinWELNEFENDataLibrary.Models.MediaItem> source = (List<WinWELNEFENDataLibrary.Models.MediaItem>)this._itemsControl.ItemsSource;
            if (source != null)
            {
                WinWELNEFENDataLibrary.Models.MediaItem mediaItem;
                int firstVisibleLine = (int)System.Math.Floor(this.VerticalOffset / itemHeight);
                // move firstVisibleLine to prev line if there is spanning item
                if(firstVisibleLine>0)
                {
                    var prevSpannedItem = source.Where(x => x.GridRow == firstVisibleLine - 1 && x.ColSpan == 2).FirstOrDefault();
                    if (prevSpannedItem != null)
                        firstVisibleLine--;
                }
                mediaItem = source.Where(x => x.GridRow == firstVisibleLine).FirstOrDefault();
                // Index of the first item on the starting line; generation in MeasureOverride
                // begins here.
                int firstRealizedItemIndex = source.IndexOf(mediaItem);
                int firstRealizedItemLeft = 0;
                double firstRealizedLineTop = (firstVisibleLine * itemHeight) - VerticalOffset;
                double firstCountedLineTop = (firstVisibleLine == 0) ? firstRealizedLineTop : (firstRealizedLineTop + ItemHeight);
                int completeRealizedLines = (int)System.Math.Ceiling((availableSize.Height - firstCountedLineTop) / itemHeight);
                
                int lastRealizedItemIndex = 0;
                // Once the counted lines reach RowCount, the range runs to the last item.
                // Otherwise it ends at the last item of line firstVisibleLine +
                // completeRealizedLines (6 in the example), or of the line before it if that line
                // has no items.
                if ((firstVisibleLine + completeRealizedLines) >= RowCount)
                    lastRealizedItemIndex = source.Count - 1;
                else
                {
                
                    mediaItem = source.Where(x => x.GridRow == firstVisibleLine + completeRealizedLines).LastOrDefault();
                    if (mediaItem == null)
                        mediaItem = source.Where(x => x.GridRow == firstVisibleLine + completeRealizedLines-1).LastOrDefault();
                    lastRealizedItemIndex = source.IndexOf(mediaItem);
                }
                return new ItemLayoutInfo()
                {
                    FirstRealizedItemIndex = firstRealizedItemIndex,
                    FirstRealizedItemLeft = firstRealizedItemLeft,
                    FirstRealizedLineTop = firstRealizedLineTop,
                    LastRealizedItemIndex = lastRealizedItemIndex
                };
            }
            else
            {
                return new ItemLayoutInfo()
                {
                    FirstRealizedItemIndex = 0,
                    FirstRealizedItemLeft = 0.0,
                    FirstRealizedLineTop = 0.0,
                    LastRealizedItemIndex = -1
                };
            }
        }

        /// <summary>
        /// Extent height is RowCount lines of ItemHeight but never less than the viewport height.
        /// Example: RowCount 10, ItemHeight 100, viewport 400 gives extent 1000 and
        /// MaxVerticalOffset 600; RowCount 3 gives extent 400 and offset 0. ItemsPerLine is fixed
        /// at 3, matching the three-column rule in MeasureOverride.
        /// </summary>
        private VirtualizingVariableGrid.ExtentInfo GetExtentInfo(
                                                    Size viewPortSize, double itemHeight)
        {
            if (this._itemsControl == null)
                return new VirtualizingVariableGrid.ExtentInfo();
            int itemsPerLine = 3;
            int totalLines = this.RowCount;
            double num1 = System.Math.Max(totalLines * this.ItemHeight, viewPortSize.Height);
            return new VirtualizingVariableGrid.ExtentInfo()
            {
                ItemsPerLine = itemsPerLine,
                TotalLines = totalLines,
                ExtentHeight = num1,
                MaxVerticalOffset = (num1 - viewPortSize.Height),
            };
        }

        /// <summary>
        /// Result of GetExtentInfo, shared by the offset clamp, the range search and
        /// UpdateScrollInfo within one measure pass.
        /// </summary>
        internal class ExtentInfo
        {
            public int ItemsPerLine;
            public int TotalLines;
            public double ExtentHeight;
            public double MaxVerticalOffset;
        }

        /// <summary>
        /// Line and wheel steps move by 16 units. Vertical steps go through SetVerticalOffset,
        /// which clamps the offset and schedules a new measure.
        /// </summary>
        public void LineUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 16.0);
        }
        public void LineDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 16.0);
        }
        /// <summary>
        /// Horizontal steps go through SetHorizontalOffset, whose clamp keeps the offset at 0 while
        /// ExtentWidth equals ViewportWidth.
        /// </summary>
        public void LineLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + 16.0);
        }
        public void LineRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - 16.0);
        }
        /// <summary>
        /// A page is one viewport height from the last measure.
        /// </summary>
        public void PageUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - this.ViewportHeight);
        }
        public void PageDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + this.ViewportHeight);
        }
        /// <summary>
        /// Horizontal paging moves by one ItemWidth.
        /// </summary>
        public void PageLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + this.ItemWidth);
        }
        public void PageRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - this.ItemWidth);
        }
        /// <summary>
        /// The 16-unit step is scaled by the system lines-per-notch setting; when that is 3, one
        /// notch moves 48.
        /// </summary>
        public void MouseWheelUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 16.0 * SystemParameters.WheelScrollLines);
        }
        public void MouseWheelDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 16.0 * SystemParameters.WheelScrollLines);
        }
        public void MouseWheelLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - 16.0 * SystemParameters.WheelScrollLines);
        }
        public void MouseWheelRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + 16.0 * SystemParameters.WheelScrollLines);
        }

        /// <summary>
        /// Ignored during measure. The clamp range is ExtentWidth minus ViewportWidth, which
        /// UpdateScrollInfo makes 0.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (this._isInMeasure)
                return;
            offset = this.Clamp(offset, 0.0, this.ExtentWidth - this.ViewportWidth);
            this._offset = new Point(offset, this._offset.Y);
            this.InvalidateScrollInfo();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Ignored during measure. The clamp uses ExtentHeight and ViewportHeight from the last
        /// measure, so before the first measure every offset becomes 0. The new value is used only
        /// in the next measure, which recomputes the realized range.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            if (this._isInMeasure)
                return;
            offset = this.Clamp(offset, 0.0, this.ExtentHeight - this.ViewportHeight);
            this._offset = new Point(this._offset.X, offset);
            this.InvalidateScrollInfo();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Returns an empty Rect and leaves the offset unchanged, so bring-into-view requests do
        /// not scroll this panel.
        /// </summary>
        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
        {
            return new Rect();
        }
        /// <summary>
        /// Recomputes the range from the viewport stored at the last measure and the current
        /// offset, so it includes the same stepped-back and extra trailing lines that measure
        /// realizes.
        /// </summary>
        public ItemLayoutInfo GetVisibleItemsRange()
        {
            return this.GetLayoutInfo(this._viewportSize, this.ItemHeight,this.GetExtentInfo(this._viewportSize, this.ItemHeight));
        }
        /// <summary>
        /// Stored for the ScrollViewer; layout here does not consult them.
        /// </summary>
        public bool CanVerticallyScroll { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        public double ExtentWidth
        {
            get
            {
                return this._extentSize.Width;
            }
        }
        public double ExtentHeight
        {
            get
            {
                return this._extentSize.Height;
            }
        }
        public double ViewportWidth
        {
            get
            {
                return this._viewportSize.Width;
            }
        }
        public double ViewportHeight
        {
            get
            {
                return this._viewportSize.Height;
            }
        }
        public double HorizontalOffset
        {
            get
            {
                return this._offset.X;
            }
        }
        public double VerticalOffset
        {
            get
            {
                return this._offset.Y;
            }
        }
        /// <summary>
        /// Assigned by the owning ScrollViewer; while it is null, InvalidateScrollInfo does
        /// nothing.
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }
        private void InvalidateScrollInfo()
        {
            if (this.ScrollOwner == null)
                return;
            this.ScrollOwner.InvalidateScrollInfo();
        }

        /// <summary>
        /// Shared by ItemWidth and ItemHeight, which both feed measure constraints, steps and line
        /// height, so either change re-runs measure.
        /// </summary>
        private static void HandleItemDimensionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VirtualizingVariableGrid virtualizingWrapPanel = d as VirtualizingVariableGrid;
            virtualizingWrapPanel.InvalidateMeasure();
        }

        /// <summary>
        /// Max is applied last, so when max is below min the result is max.
        /// </summary>
        private double Clamp(double value, double min, double max)
        {
            return System.Math.Min(System.Math.Max(value, min), max);
        }
    }
}
