/*
 * Base for hot-key handlers. It copies the given keys into a list once and sends interface calls
 * to a protected abstract handler.
 */
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.Services
{
	public abstract class HotKeyHandler : IHotKeyHandler
	{
		private readonly IReadOnlyCollection<HotKey> _hotKeys;

		protected HotKeyHandler(IEnumerable<HotKey> hotKeys)
		{
			_hotKeys = hotKeys.ToList();
		}

		IEnumerable<HotKey> IHotKeyHandler.GetHotKeys()
		{
			return _hotKeys;
		}

		void IHotKeyHandler.HandleHotKey(HotKey hotKey)
		{
			HandleHotKey(hotKey);
		}

		protected abstract void HandleHotKey(HotKey hotKey);
	}
}
