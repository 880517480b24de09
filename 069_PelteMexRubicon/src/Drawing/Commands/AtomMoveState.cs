namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Where a moved atom stands: not moving, being moved, or at the end of its move.
    /// </summary>
    public enum AtomMoveState
    {
        None,
        Normal,
        End
    }
}
