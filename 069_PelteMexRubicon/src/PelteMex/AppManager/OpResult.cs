namespace PelteMex.AppManager
{
    /// <summary>
    /// What an op reports to DesignMode.HandleOpResult after handling input or running: keep going,
    /// done, hand over to a new op, started, or ended with an edit to record for undo.
    /// </summary>
    public enum OpResult
    {
        Continue,
        Finished,
        Escalate,
        BeginOp,
        EndOp
    }
}
