using System.Drawing;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Keeps the pointer position of the latest mouse event.
	/// </summary>
	public interface IMouseStateTracker
	{
		void Update(MouseEvent mouseEvent);
		Point Position { get; }
	}
}
