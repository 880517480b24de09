namespace PelteMex.AppManager
{
    /// <summary>
    /// How a dragged selection rectangle picks atoms: Window takes the atoms wholly inside it,
    /// Crossing also those it touches.
    /// </summary>
    public enum SelectionType
    {
        Window,
        Crossing
    }
}
