/*
 * Which switch changed and whether it is now pressed.
 */
namespace Briteza.Access
{
	public struct SwitchInfo
	{
		public SwitchInfo(int id, bool pressed)
		{
			Id = id;
			Pressed = pressed;
		}

		public int Id { get; private set; }

		public bool Pressed { get; private set; }
	}
}
