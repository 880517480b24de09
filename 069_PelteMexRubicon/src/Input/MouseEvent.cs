using PelteMex.AtlasCore.Base.Utilities;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// A mouse event from the script side, in window coordinates. Being a KeyStateEvent, it also
	/// carries the modifier keys held at the time.
	/// </summary>
	public class MouseEvent : KeyStateEvent
	{
		public int X { get; set; }
		public int Y { get; set; }
	}
}
