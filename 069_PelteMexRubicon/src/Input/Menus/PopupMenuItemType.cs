namespace PelteMex.Rubicon.Input.Menus
{
    /// <summary>
    /// A menu entry runs an action (Normal), opens its children (SubMenu) or is a dividing line
    /// (Separator).
    /// </summary>
    public enum PopupMenuItemType
    {
        Normal,
        SubMenu,
        Separator
    }
}
