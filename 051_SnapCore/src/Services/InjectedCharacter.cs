/*
 * Settable character event for injected input. Printable is always true and Repeat always false.
 */
using Snap.Core.Common;

namespace Snap.Core.Services
{
	public class InjectedCharacter : ICharacterEvent
	{
		public string Character { get; set; }
		public KeyModifier Modifiers { get; set; }
		public bool Repeat { get; }
		public bool Printable { get; } = true;
	}
}
