using System;
using System.Windows;
using System.Windows.Ink;

namespace WinWELNEFENClient.Views.ImageEditor 
{
    /// <summary>
    /// The base class for undo/redo items
    /// </summary>
    internal abstract class CommandItem
    {
        /// <summary>
        /// Generated once per process at type initialisation, so its value differs on every run.
        /// </summary>
        public static Guid STROKE_INDEX_PROPERTY = Guid.NewGuid();
        /// <summary>
        /// The command stack that contains this item
        /// </summary>
        protected CommandStack _commandStack;

        public abstract void Undo();
        public abstract void Redo();

        /// <summary>
        /// Tries to merge a new item with this one, used to compress undo/redo stacks
        /// </summary>
        /// <param name="newitem">The new item (with a reference to this one)</param>
        public abstract bool Merge(CommandItem newitem);

        /// <summary>
        /// Constructs a new CommandItem
        /// </summary>
        protected CommandItem(CommandStack commandStack)
        {
            // Kept so that subclasses can reach the stack that owns them.
            _commandStack = commandStack;
        }
    }
}
