/*
 * Hands out the single shared InputManager, whether called on an instance or statically.
 */
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
	[RubiconObjectProxyable]
	public class InputManagerFactory
	{
		public InputManager Factory()
		{
			return Instance();
		}

		public static InputManager Instance()
		{
			return InputManager.Instance;
		}
	}
}
