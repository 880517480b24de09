namespace PelteMex.AppManager
{
    /// <summary>
    /// Puts clones of the selected copyable atoms on the design clipboard. The page is not
    /// changed, so no undo point is made.
    /// </summary>
    public class CopyOp : Op
    {
        public CopyOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Copy";

        public override OpResult Execute()
        {
            DesignMode.ClipboardCopySelections();
            return OpResult.Finished;
        }
    }
}
