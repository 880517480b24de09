namespace Snap.Core.Common
{
    /// <summary>
    /// What drawing on a whiteboard does: paint with the pen, or erase.
    /// </summary>
    public enum DoodleTool
    {
        Pen,
        Eraser,
        Thickness
    }
}
