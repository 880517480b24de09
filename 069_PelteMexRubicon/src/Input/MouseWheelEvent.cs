namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// A mouse wheel turn from the script side, at the pointer's position.
	/// </summary>
	public class MouseWheelEvent : MouseEvent
	{
		/// <summary>
		/// How far the wheel turned, in the engine's mouse-argument Delta units.
		/// </summary>
		public int Delta { get; set; }
	}
}
