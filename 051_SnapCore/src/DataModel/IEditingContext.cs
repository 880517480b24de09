/*
 * Defines undo and redo stacks of IEditOperation entries, with their counts and the description
 * key of the next undo or redo.
 */
namespace Snap.Core.DataModel
{
    public interface IEditingContext
    {
        bool UndoRedoEnabled { get; set; }

        bool CanUndo { get; }
        string UndoOperationDescriptionKey { get; }

        bool CanRedo { get; }
        string RedoOperationDescriptionKey { get; }

        int UndoStackCount { get; }

        int RedoStackCount { get; }

        void Clear();

        /// <summary>
        /// contextKey is any object, and executeAndPersist defaults to true.
        /// </summary>
        void AddOperation(
            IEditOperation editOperation,
            object contextKey,
            bool executeAndPersist = true);

        void Undo();

        void Redo();
    }
}
