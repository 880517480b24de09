namespace PelteMex.AppManager
{
    /// <summary>
    /// How SpacingOp spaces the selected atoms horizontally or vertically: make the gaps equal,
    /// widen, narrow or close them.
    /// </summary>
    public enum SpacingType
    {
        HorzSame,
        HorzInc,
        HorzDec,
        HorzRemove,
        VertSame,
        VertInc,
        VertDec,
        VertRemove
    }
}
