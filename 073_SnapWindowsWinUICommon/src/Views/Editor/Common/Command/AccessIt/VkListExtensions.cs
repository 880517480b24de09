/*
 * Gives VirtualKey lists a duplicate-free add: TryAdd appends a key only if it is absent and
 * reports whether it did.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.System;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt
{
    public static class VkListExtensions
    {
        public static bool TryAdd(this List<VirtualKey> vkList, VirtualKey vk)
        {
            if (vkList.Contains(vk))
            {
                return false;
            }

            vkList.Add(vk);
            return true;
        }
    }
}
