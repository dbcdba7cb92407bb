/*
 * Undo item for a move or resize of selected strokes. It keeps the rectangle before and after the
 * change; Undo maps the strokes from the new rectangle back to the old one, and Redo maps them the
 * other way. Steps with the same editing operation count merge into one item, so a whole drag
 * undoes at once.
 */
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Undo item for selected strokes moved or resized from one rectangle to another; the steps of
    /// one mouse operation merge into one item.
    /// </summary>
    internal class SelectionMovedOrResizedCI : CommandItem
    {
        private readonly StrokeCollection _selection;
        private Rect _newRect;
        private readonly Rect _oldRect;
        private readonly int _editingOperationCount;

        public SelectionMovedOrResizedCI(CommandStack commandStack, StrokeCollection selection, Rect newRect, Rect oldRect, int editingOperationCount)
            : base(commandStack)
        {
            _selection = selection;
            _newRect = newRect;
            _oldRect = oldRect;
            _editingOperationCount = editingOperationCount;
        }

        public override void Undo()
        {
            // False leaves the stylus tip shape untransformed.
            _selection.Transform(GetTransform(_newRect, _oldRect), false);
        }

        public override void Redo()
        {
            _selection.Transform(GetTransform(_oldRect, _newRect), false);
        }

        public override bool Merge(CommandItem newitem)
        {
            SelectionMovedOrResizedCI item = newitem as SelectionMovedOrResizedCI;
            if (item == null || item._editingOperationCount != _editingOperationCount)
            {
                return false;
            }
            // The start rectangle stays the first step's, so Undo returns to where the operation
            // began.
            _newRect = item._newRect;
            return true;
        }

        /// <summary>
        /// Maps the from rectangle onto the to rectangle.
        /// </summary>
        private static Matrix GetTransform(Rect from, Rect to)
        {
            Matrix matrix = new Matrix();
            matrix.Translate(-from.X, -from.Y);
            // Example: from (10,10, 10x10) to (20,30, 20x20) maps corner (20,20) to (10,10), then
            // (20,20), then (40,50).
            matrix.Scale(to.Width / from.Width, to.Height / from.Height);
            matrix.Translate(to.X, to.Y);
            return matrix;
        }
    }
}
