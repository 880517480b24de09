using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Snap.Core.DataModel.Impl
{
	public class EditingContext : IEditingContext, INotifyPropertyChanged
	{
		private const int DefaultMaxUndoDepth = 100;
		private const int DefaultMaxRedoDepth = 100;

		/// <summary>
		/// Both lists act as stacks with the newest entry at index 0.
		/// </summary>
		protected List<IEditOperation> RedoList = new List<IEditOperation>();

		protected List<IEditOperation> UndoList = new List<IEditOperation>();

		private readonly int _maxRedoDepth;
		private readonly int _maxUndoDepth;

		public EditingContext(int maxUndoDepth = DefaultMaxUndoDepth, int maxRedoDepth = DefaultMaxRedoDepth)
		{
			_maxUndoDepth = maxUndoDepth;
			_maxRedoDepth = maxRedoDepth;
			UndoRedoEnabled = true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool UndoRedoEnabled { get; set; }

		public virtual bool CanUndo { get; protected set; }

		public virtual string UndoOperationDescriptionKey { get; protected set; }

		public virtual bool CanRedo { get; protected set; }

		public virtual string RedoOperationDescriptionKey { get; protected set; }

		public int UndoStackCount
		{
			get { return UndoList.Count; }
		}

		public int RedoStackCount
		{
			get { return RedoList.Count; }
		}

		public virtual void Clear()
		{
			UndoList.Clear();

			UpdateUndoState();


			RedoList.Clear();

			UpdateRedoState();
		}

		public virtual void AddOperation(IEditOperation editOperation, object contextKey, bool executeAndPersist)
		{
			// Null when the undo stack is empty.
			IEditOperation lastOperation = UndoList.FirstOrDefault();

			// Attempt to "stitch" the editOperation with the last operation (eg to avoid a flood of equivalent operations)
			if (!executeAndPersist ||
			    RedoList.Count > 0 ||
			    lastOperation == null ||
			    !lastOperation.TryCombine(editOperation))
			{
				// When false, the change is taken as already applied and saved, and is only
				// recorded.
				if (executeAndPersist)
				{
					editOperation.ExecuteAndInvert();
					editOperation.Persist();
				}

				// With undo disabled the operation is not recorded, and the redo stack is left as
				// it was.
				if (_maxUndoDepth < 1)
				{
					return;
				}

				// Insert this operation at the top of the undo list
				UndoList.Insert(0, editOperation);
			}

			// Refreshed before trimming; trimming drops only the oldest entry, never the top.
			UpdateUndoState();


			// Keep only the latest edits in the undo list
			if (UndoList.Count > _maxUndoDepth)
			{
				UndoList.RemoveAt(UndoList.Count - 1);
			}
			// Runs for combined operations too, so any new edit discards redo history.
			UpdateRedoStackForAddedOperation(editOperation);
		}

		public void Undo()
		{
			// Can we undo?
			if (UndoList.Count > 0)
			{
				// Retrieve and remove the last changed (front of UndoList)
				IEditOperation editOperation = UndoList.First();

				// Undo it by swapping the current value with the old value again
				editOperation.ExecuteAndInvert();
				// Persist this edit operation
				editOperation.Persist();

				UndoList.RemoveAt(0);
				UpdateUndoState();


				// Put the swapped edit operation at the top of the redo-stack
				if (_maxRedoDepth < 1)
				{
					// Redo-stack is disabled
					return;
				}
				RedoList.Insert(0, editOperation);
				UpdateRedoState();

				// Drop old redo entries if we've reached the maximum redo operations
				if (RedoList.Count > _maxRedoDepth)
				{
					RedoList.RemoveAt(RedoList.Count - 1);
				}
			}
		}

		public void Redo()
		{
			// Can we redo?
			if (RedoList.Count > 0)
			{
				// Redo it by swapping the current value with the old value again
				IEditOperation editOperation = RedoList.First();
				// The operation is still in its inverted state from Undo, so this reapplies the
				// original change.
				editOperation.ExecuteAndInvert();
				// Persist this edit operation
				editOperation.Persist();
				// Remove the redo step now that we've redone it
				RedoList.RemoveAt(0);
				UpdateRedoState();

				// Put the value back on the undo-list
				if (_maxUndoDepth < 1)
				{
					// Undo-stack is disabled
					return;
				}
				UndoList.Insert(0, editOperation);
				UpdateUndoState();

				// We don't need to enforce the max-redo-stack size because
				// we should always be making things smaller here.  So we should
				// never add something to the undo-stack that pushes us past the max-stack-size

				// Drop old undo entries if we've reached the maximum undo operations
				if (UndoList.Count > _maxUndoDepth)
				{
					UndoList.RemoveAt(UndoList.Count - 1);
				}
			}
		}

		protected void UpdateUndoState()
		{
			if (UndoList.Count > 0)
			{
				CanUndo = true;
				UndoOperationDescriptionKey = UndoList.First().DescriptionKey;
			}
			else
			{
				CanUndo = false;
				UndoOperationDescriptionKey = null;
			}
		}

		protected void UpdateRedoState()
		{
			if (RedoList.Count > 0)
			{
				CanRedo = true;
				RedoOperationDescriptionKey = RedoList.First().DescriptionKey;
			}
			else
			{
				CanRedo = false;
				RedoOperationDescriptionKey = null;
			}
		}

		/// <summary>
		/// Allows subclasses to override when the Redo stack will be updated in AddOperation()
		/// (but they should make sure to call UpdateRedoState() to ensure that the model doesn't go out of sync
		/// </summary>
		protected virtual void UpdateRedoStackForAddedOperation(IEditOperation addedOperation)
		{
			RedoList.Clear();
			UpdateRedoState();
		}
	}
}
