namespace PelteMex.AppManager
{
    /// <summary>
    /// Steps the page forward to the undo state it was undone from. It ends as Finished, as
    /// UndoOp does, so the undo history is kept.
    /// </summary>
    public class RedoOp : Op
    {
        public RedoOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Redo";

        public override OpResult Execute()
        {
            DesignMode.Redo();
            return OpResult.Finished;
        }
    }
}
