// Stand-in for the Xceed WPF toolkit's Zoombox (not served by any registry here): shows its content at
// its own size, scaled and moved; FillToBounds scales it to cover the box, centred; the mouse wheel
// zooms about the pointer and a left-button drag pans.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Zoombox
{
    /// <summary>
    /// Holds the zoom and pan in private fields and applies them to the child as a render transform
    /// when it is arranged; unlike Xceed's Zoombox, which exposes Scale and Position as properties
    /// and keeps zoom between MinScale and MaxScale, this stub's only public member is
    /// FillToBounds, and the wheel zooms without any limit.
    /// </summary>
    public class Zoombox : ContentControl
    {
        private double scale = 1;
        private Vector offset;
        private Point? dragFrom;

        public Zoombox()
        {
            ClipToBounds = true;
        }

        private UIElement Child
        {
            get { return VisualTreeHelper.GetChildrenCount(this) > 0 ? VisualTreeHelper.GetChild(this, 0) as UIElement : null; }
        }

        public void FillToBounds()
        {
            UIElement child = Child;
            if (child == null || child.DesiredSize.Width <= 0 || child.DesiredSize.Height <= 0)
                return;
            Size size = child.DesiredSize;
            scale = Math.Max(ActualWidth / size.Width, ActualHeight / size.Height);
            offset = new Vector((ActualWidth - size.Width * scale) / 2, (ActualHeight - size.Height * scale) / 2);
            InvalidateArrange();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            UIElement child = Child;
            if (child == null)
                return new Size();
            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(double.IsInfinity(constraint.Width) ? child.DesiredSize.Width : constraint.Width,
                            double.IsInfinity(constraint.Height) ? child.DesiredSize.Height : constraint.Height);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElement child = Child;
            if (child != null)
            {
                child.Arrange(new Rect(child.DesiredSize));
                child.RenderTransform = new MatrixTransform(scale, 0, 0, scale, offset.X, offset.Y);
            }
            return arrangeSize;
        }

        // Paints the whole box so the wheel and drags over its empty parts reach it.
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            double factor = e.Delta > 0 ? 1.1 : 1 / 1.1;
            Vector pointer = (Vector)e.GetPosition(this);
            offset = pointer - (pointer - offset) * factor;
            scale *= factor;
            InvalidateArrange();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            dragFrom = e.GetPosition(this);
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragFrom == null)
                return;
            Point at = e.GetPosition(this);
            offset += at - dragFrom.Value;
            dragFrom = at;
            InvalidateArrange();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            dragFrom = null;
        }
    }
}
