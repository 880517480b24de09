using System.Collections.Generic;

namespace Snap.Core.Services
{
    /// <summary>
    /// Handles the hot keys it lists, once registered with the hot key service.
    /// </summary>
    public interface IHotKeyHandler
    {
        IEnumerable<HotKey> GetHotKeys();

        void HandleHotKey(HotKey hotKey);
    }
}
