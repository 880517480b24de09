namespace PelteMex.AppManager
{
    /// <summary>
    /// The kind of op a design tool starts (see DesignMode.CreateToolOp).
    /// </summary>
    public enum DesignOpType
    {
        Selection,
        DynamicSelection,
        RectArray,
        CircArray,
        GenericPlacement,
        FreeformCreation,
        Zoom,
        Pan,
        ScanOrder
    }
}
