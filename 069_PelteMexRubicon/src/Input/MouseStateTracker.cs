using System.Drawing;

namespace PelteMex.Rubicon.Input
{
	public class MouseStateTracker : IMouseStateTracker
	{
		/// <summary>
		/// The latest event replaces the position, in window coordinates.
		/// </summary>
		public void Update(MouseEvent mouseEvent)
		{
			Location = new Point(mouseEvent.X, mouseEvent.Y);
		}

		public Point Location { get; private set; }
	}
}
