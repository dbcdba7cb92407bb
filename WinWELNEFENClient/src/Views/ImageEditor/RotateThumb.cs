/*
 * Turns the item named by the thumb's DataContext about its RenderTransformOrigin while the thumb
 * is dragged. DragStarted finds the item's parent Canvas, the pivot and the pivot-to-mouse vector
 * on that canvas, and the RotateTransform to change, recording its start angle. Each DragDelta
 * sets the angle to that start plus the signed angle from the first vector to the current one, so
 * the item follows the mouse without summing deltas. Without a Canvas parent both handlers do
 * nothing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Rotate handle of the ResizeRotateChrome, whose DataContext is the adorned item (the caption
    /// panel on its canvas): dragging it turns the item about its RenderTransformOrigin, through
    /// the RotateTransform that CaptionEditor.ResetUI puts back to 0.
    /// </summary>
    public class RotateThumb : Thumb
    {
        private ContentControl _designerItem;
        private Canvas _canvas;
        private RotateTransform _rotateTransform;
        private Point _centerPoint;
        private Vector _startVector;
        private double _initialAngle;

        public RotateThumb()
        {
            DragStarted += RotateThumb_DragStarted;
            DragDelta += RotateThumb_DragDelta;
        }

        private void RotateThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            _designerItem = DataContext as ContentControl;
            _canvas = _designerItem == null ? null : VisualTreeHelper.GetParent(_designerItem) as Canvas;
            if (_canvas == null)
            {
                return;
            }
            // Pivot is the origin fraction times the actual size, converted to canvas coordinates;
            // origin (0.5,0.5) on a 200 by 100 item is its own point (100,50).
            _centerPoint = _designerItem.TranslatePoint(new Point(_designerItem.ActualWidth * _designerItem.RenderTransformOrigin.X, _designerItem.ActualHeight * _designerItem.RenderTransformOrigin.Y), _canvas);
            _startVector = Point.Subtract(Mouse.GetPosition(_canvas), _centerPoint);
            TransformGroup group = _designerItem.RenderTransform as TransformGroup;
            _rotateTransform = group != null ? group.Children.OfType<RotateTransform>().FirstOrDefault() : _designerItem.RenderTransform as RotateTransform;
            if (_rotateTransform == null)
            {
                // A new transform replaces whatever RenderTransform the item had.
                _rotateTransform = new RotateTransform();
                _designerItem.RenderTransform = _rotateTransform;
            }
            _initialAngle = _rotateTransform.Angle;
        }

        private void RotateThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_canvas == null)
            {
                return;
            }
            Vector deltaVector = Point.Subtract(Mouse.GetPosition(_canvas), _centerPoint);
            // Signed degrees in -180..180; from (10,0) to (0,10) gives 90.
            _rotateTransform.Angle = _initialAngle + Vector.AngleBetween(_startVector, deltaVector);
        }
    }
}
