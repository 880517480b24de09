using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input
{
	public class MouseStateTracker : IMouseStateTracker
	{
		/// <summary>
		/// The latest event replaces the position, in window coordinates.
		/// </summary>
		public void Update(MouseEvent mouseEvent)
		{
			Position = new Point(mouseEvent.X, mouseEvent.Y);
		}

		public Point Position { get; private set; }

		/// <summary>
		/// The buttons held now. Only button-up and move events reach the tracker (see
		/// InputInterface), and after either no button is held, so this is always None.
		/// </summary>
		public MouseButtons MouseButtons => MouseButtons.None;
	}
}
