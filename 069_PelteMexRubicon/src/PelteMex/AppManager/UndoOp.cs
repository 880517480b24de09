namespace PelteMex.AppManager
{
    /// <summary>
    /// Steps the page back to its previous undo state. It ends as Finished: an undo point made
    /// here would drop the states that Redo goes forward to.
    /// </summary>
    public class UndoOp : Op
    {
        public UndoOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Undo";

        public override OpResult Execute()
        {
            DesignMode.Undo();
            return OpResult.Finished;
        }
    }
}
