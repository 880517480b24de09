namespace Snap.Core
{
    /// <summary>
    /// The mouse click an AccessIt command sends.
    /// </summary>
    public enum AccessItClickType
    {
        Left,
        LeftDouble,
        Middle,
        Right
    }
}
