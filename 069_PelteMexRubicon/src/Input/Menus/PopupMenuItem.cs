using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Input.Menus
{
    /// <summary>
    /// One entry of a PopupMenu: its text, the action it runs, the shortcut shown beside it and,
    /// for a sub-menu, its own entries. The action is given the point the menu was opened at, which
    /// an entry such as Paste uses.
    /// </summary>
    public class PopupMenuItem
    {
        public PopupMenuItem(PopupMenuItemType type)
            : this(null, null, null, type)
        {
        }

        public PopupMenuItem(string text, PopupMenuItemType type)
            : this(text, null, null, type)
        {
        }

        public PopupMenuItem(string text, Action action, PopupMenuItemType type)
            : this(text, action, null, type)
        {
        }

        public PopupMenuItem(string text, Action<Point> action, PopupMenuItemType type)
        {
            Text = text;
            Action = action;
            Type = type;
        }

        public PopupMenuItem(string text, Action action, string shortcut, PopupMenuItemType type)
        {
            Text = text;
            Action = action == null ? null : _ => action();
            Shortcut = shortcut;
            Type = type;
        }

        public string Text { get; }

        /// <summary>
        /// Run when the entry is picked; null for sub-menus and separators.
        /// </summary>
        public Action<Point> Action { get; }

        /// <summary>
        /// The key combination shown beside the text, e.g. "Ctrl + Shift + G"; null for none.
        /// </summary>
        public string Shortcut { get; }

        public PopupMenuItemType Type { get; }

        public List<PopupMenuItem> Children { get; } = new List<PopupMenuItem>();
    }
}
