namespace PelteMex.AppManager
{
    /// <summary>
    /// A design operation. DesignMode runs one with Execute when it is escalated, and records an
    /// undo point under its Name when it ends with OpResult.EndOp.
    /// </summary>
    public interface IOp
    {
        /// <summary>
        /// The name of the edit, used as the name of its undo point.
        /// </summary>
        string Name { get; }

        OpResult Execute();
    }
}
