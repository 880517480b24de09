namespace PelteMex.AppManager
{
    /// <summary>
    /// How RepositionOp moves, sizes or reorders the selected atoms.
    /// </summary>
    public enum RepositionType
    {
        BringToFront,
        BringForward,
        SendToBack,
        SendBackward,
        Width,
        Height,
        Size,
        FillInParent,
        Gridify,
        GridifyInParent,
        HCenter,
        VCenter,
        Center,
        SwapPositions,
        AlphabetizePositions,
        ShufflePositions
    }
}
