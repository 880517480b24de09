namespace PelteMex.AppManager
{
    /// <summary>
    /// The design tools, as keys of DesignManager.ToolList.
    /// </summary>
    public enum DesignToolType
    {
        Selector,
        DynamicSelector,
        RectArray,
        CircArray,
        Zoom,
        Pan,
        ScanOrder
    }
}
