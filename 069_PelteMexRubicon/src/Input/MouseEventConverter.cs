using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Turns the script side's mouse events into the engine's mouse arguments.
	/// </summary>
	public static class MouseEventConverter
	{
		/// <summary>
		/// The script side reports one button, so a button event (down, up, double click) is a
		/// single click of the left button, and any other event (move, wheel) has no button. A
		/// wheel event carries its delta.
		/// </summary>
		public static MouseEventArgs ToEventArgs(MouseEvent e, bool isButtonEvent)
		{
			var delta = (e as MouseWheelEvent)?.Delta ?? 0;
			return isButtonEvent
				? new MouseEventArgs(MouseButtons.Left, 1, e.X, e.Y, delta)
				: new MouseEventArgs(MouseButtons.None, 0, e.X, e.Y, delta);
		}
	}
}
