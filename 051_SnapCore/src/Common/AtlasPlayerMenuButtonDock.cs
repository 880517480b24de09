namespace Snap.Core.Common
{
    /// <summary>
    /// The corner of the activity player where its menu button sits; stored as a number (the
    /// default, BottomRight, is 2).
    /// </summary>
    public enum AtlasPlayerMenuButtonDock
    {
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }
}
