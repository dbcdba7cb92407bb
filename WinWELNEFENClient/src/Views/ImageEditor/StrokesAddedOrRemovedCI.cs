/*
 * Holds the strokes one InkCanvas change added and removed, so CommandStack can take it back. Undo
 * removes the added strokes from the shared collection and puts removed ones back. Merge appends a
 * later item's strokes only when its editing mode and operation count match, so one item then
 * undoes the whole mouse operation.
 */
using System;
using System.Windows.Controls;
using System.Windows.Ink;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Undo item for strokes drawn or erased; the changes of one mouse operation in one editing
    /// mode merge into one item.
    /// </summary>
    internal class StrokesAddedOrRemovedCI : CommandItem
    {
        private readonly InkCanvasEditingMode _editingMode;
        private readonly StrokeCollection _added;
        private readonly StrokeCollection _removed;
        private readonly int _editingOperationCount;

        public StrokesAddedOrRemovedCI(CommandStack commandStack, InkCanvasEditingMode editingMode, StrokeCollection added, StrokeCollection removed, int editingOperationCount)
            : base(commandStack)
        {
            _editingMode = editingMode;
            _added = added;
            _removed = removed;
            _editingOperationCount = editingOperationCount;
        }

        public override void Undo()
        {
            _commandStack.StrokeCollection.Remove(_added);
            // Erased strokes go back to the position recorded when they were drawn.
            foreach (Stroke stroke in _removed)
            {
                StrokeCollection strokes = _commandStack.StrokeCollection;
                // Uses the index saved as STROKE_INDEX_PROPERTY, else the end; clamped, so a saved
                // index 5 with 3 strokes left inserts at 3.
                int index = stroke.ContainsPropertyData(STROKE_INDEX_PROPERTY) ? (int)stroke.GetPropertyData(STROKE_INDEX_PROPERTY) : strokes.Count;
                strokes.Insert(Math.Min(index, strokes.Count), stroke);
            }
        }

        public override void Redo()
        {
            // Applies the change again: added strokes go on the end, removed ones come out.
            _commandStack.StrokeCollection.Add(_added);
            _commandStack.StrokeCollection.Remove(_removed);
        }

        public override bool Merge(CommandItem newitem)
        {
            StrokesAddedOrRemovedCI item = newitem as StrokesAddedOrRemovedCI;
            if (item == null || item._editingMode != _editingMode || item._editingOperationCount != _editingOperationCount)
            {
                // False makes CommandStack push the new item on its own.
                return false;
            }
            _added.Add(item._added);
            _removed.Add(item._removed);
            return true;
        }
    }
}
