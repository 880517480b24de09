/*
 * Settable key event for injected input. Repeat is always false.
 */
using Snap.Core.Common;

namespace Snap.Core.Services
{
	public class InjectedKey : IKeyEvent
	{
		public KeyCode Key { get; set; }

		public KeyModifier Modifiers { get; set; }

		public bool Repeat { get; }
	}
}
