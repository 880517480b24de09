namespace PelteMex.AppManager
{
    /// <summary>
    /// Keeps the style of the single selected atom for Paste Style. The page is not changed.
    /// </summary>
    public class CopyStyleOp : Op
    {
        public CopyStyleOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Copy Style";

        public override OpResult Execute()
        {
            DesignMode.ClipboardCopyStyle();
            return OpResult.Finished;
        }
    }
}
