namespace Snap.Core.EntityModel
{
    public enum PageType
    {
        None,
        Grid,
        Base,
        /// <summary>
        /// ToolBar is pinned at 3, so MessageBar, AtlasFolder and AtlasActivity are 4, 5 and 6.
        /// </summary>
        ToolBar = 3,
        MessageBar,
        AtlasFolder,
        AtlasActivity,
        Dialog,
        Symbol,
        PageSetPage,
        Meta,
        PageSet,
        Setup
    }
}
