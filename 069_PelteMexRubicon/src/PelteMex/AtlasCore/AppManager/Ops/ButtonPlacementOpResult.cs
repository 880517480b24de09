namespace PelteMex.AtlasCore.AppManager.Ops
{
    /// <summary>
    /// How a SmartSym dropped on a Button lands: not at all, in place of the button's symbol, added
    /// to the button by the caller, or added to the button already by the op itself.
    /// </summary>
    public enum ButtonPlacementOpResult
    {
        Canceled,
        Replace,
        AddTo,
        AddToHandled
    }
}
