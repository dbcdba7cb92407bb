using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WinWELNEFENClient.CustomControls
{
    /// <summary>
    /// The adorner BusyIndicatorControl lays over itself: it hosts the indicator content as its
    /// only visual child, centred over the control and moved by the offsets.
    /// </summary>
    internal class BusyIndicatorElement : Adorner
    {
        private FrameworkElement _child;
        private double _offsetX;
        private double _offsetY;

        public BusyIndicatorElement(FrameworkElement child, UIElement adornedElement, BusyIndicatorPlacement horizontalPlacement,
                                    BusyIndicatorPlacement verticalPlacement, double offsetX, double offsetY)
            : base(adornedElement)
        {
            _child = child;
            _offsetX = offsetX;
            _offsetY = offsetY;
            AddVisualChild(child);
        }

        /// <summary>
        /// Frees the content, so it can be shown again by another indicator.
        /// </summary>
        public void DisconnectChild()
        {
            RemoveVisualChild(_child);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = _child.DesiredSize;
            _child.Arrange(new Rect(new Point((finalSize.Width - size.Width) / 2 + _offsetX, (finalSize.Height - size.Height) / 2 + _offsetY), size));
            return finalSize;
        }
    }
}
