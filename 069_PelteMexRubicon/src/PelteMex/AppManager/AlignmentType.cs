namespace PelteMex.AppManager
{
    /// <summary>
    /// How AlignmentOp lines the selected atoms up: to the first selection's edges or centres, or
    /// to the grid.
    /// </summary>
    public enum AlignmentType
    {
        Left,
        Right,
        HCenter,
        Top,
        Bottom,
        VCenter,
        Center,
        Grid,
        GridSize
    }
}
