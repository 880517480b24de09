/*
 * Turns a ListView's add/delete item animation on or off by adding or removing an
 * AddDeleteThemeTransition in its ItemContainerTransitions. The action overload chooses the state
 * from the kind of collection change: Add turns the animation off, Remove turns it on, and any
 * other action leaves the transitions untouched.
 */
using System.Collections.Specialized;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;

namespace Snap.Windows.WinUI.Common.Common
{
    public static class ListViewExtensions
    {
        public static void EnableAddDeleteAnimation(this ListView listview, NotifyCollectionChangedAction action)
        {
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    listview.EnableAddDeleteAnimation(false);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    listview.EnableAddDeleteAnimation(true);
                    break;
            }
        }

        public static void EnableAddDeleteAnimation(this ListView listview, bool enable)
        {
            if (listview == null) return;
            if (enable)
            {
                // The Any check keeps at most one AddDeleteThemeTransition in the collection, so
                // repeated enable calls add nothing.
                if (!listview.ItemContainerTransitions.Any(transition => transition is AddDeleteThemeTransition))
                    listview.ItemContainerTransitions.Add(new AddDeleteThemeTransition());
            }
            else
            {
                // Only the first matching transition is removed; the list copy keeps the
                // collection's order, so the index found is valid for RemoveAt.
                int index = listview.ItemContainerTransitions.ToList().FindIndex(transition => transition is AddDeleteThemeTransition);
                if (index >= 0)
                    listview.ItemContainerTransitions.RemoveAt(index);
            }
        }
    }
}
