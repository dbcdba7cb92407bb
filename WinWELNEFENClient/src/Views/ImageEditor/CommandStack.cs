using System.Collections.Generic;
using System.Windows.Ink;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Undo stack of a stroke collection: the editor enqueues one item per change, Undo takes back
    /// the latest.
    /// </summary>
    internal class CommandStack
    {
        private readonly Stack<CommandItem> _undoStack = new Stack<CommandItem>();
        private bool _isUndoing;

        public CommandStack(StrokeCollection strokeCollection)
        {
            StrokeCollection = strokeCollection;
        }

        /// <summary>
        /// The strokes the items change
        /// </summary>
        public StrokeCollection StrokeCollection { get; private set; }

        /// <summary>
        /// Adds an item, or merges it into the latest one when both belong to one editing operation.
        /// </summary>
        public void Enqueue(CommandItem item)
        {
            // Undo changes the strokes itself, and those changes come back here through the
            // editor's StrokesChanged handler; they are not new edits.
            if (_isUndoing)
            {
                return;
            }
            if (_undoStack.Count > 0 && _undoStack.Peek().Merge(item))
            {
                return;
            }
            _undoStack.Push(item);
        }

        /// <summary>
        /// Takes back the latest item; throws InvalidOperationException when there is none.
        /// </summary>
        public void Undo()
        {
            CommandItem item = _undoStack.Pop();
            _isUndoing = true;
            try
            {
                item.Undo();
            }
            finally
            {
                _isUndoing = false;
            }
        }
    }
}
