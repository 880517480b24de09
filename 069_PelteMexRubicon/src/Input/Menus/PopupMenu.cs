using System.Collections.Generic;

namespace PelteMex.Rubicon.Input.Menus
{
    /// <summary>
    /// A context menu, built as a list of entries and shown by the UI.
    /// </summary>
    public class PopupMenu
    {
        public List<PopupMenuItem> Items { get; } = new List<PopupMenuItem>();
    }
}
