/*
 * Limits the hot-key base to a single key combination. It seals the keyed handler so subclasses
 * implement only a handler with no parameters.
 */
using Snap.Core.Common;

namespace Snap.Core.Services
{
	public abstract class SingleHotKeyHandler : HotKeyHandler
	{
		protected SingleHotKeyHandler(KeyCode key, KeyModifier modifiers)
			: base(new HotKey(key, modifiers).AsEnumerable())
		{
		}

		protected sealed override void HandleHotKey(HotKey hotKey)
		{
			HandleHotKey();
		}

		protected abstract void HandleHotKey();
	}
}
