namespace PelteMex.Rubicon.Input.DragHandlers
{
	/// <summary>
	/// The stage of a drag over the window, as the input handler's drag calls name them.
	/// </summary>
	public enum DragEventType
	{
		Enter,
		Over,
		Drop,
		Leave
	}
}
