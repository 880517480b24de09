namespace PelteMex.Rubicon.Input.DragHandlers
{
	/// <summary>
	/// Turns a dragged asset into the data the window is handed with the drag.
	/// </summary>
	public interface IDragItemHandler
	{
		/// <summary>
		/// Adds what the handler makes of the item to dataObject; false when it does not take the
		/// item.
		/// </summary>
		bool ProcessDragItem(DragItem dragItem, DragEventType type, DataObjectHelper dataObject);
	}
}
