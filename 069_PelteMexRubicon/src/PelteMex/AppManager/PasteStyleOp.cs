namespace PelteMex.AppManager
{
    /// <summary>
    /// Gives every selected atom the style kept by Copy Style.
    /// </summary>
    public class PasteStyleOp : Op
    {
        public PasteStyleOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Paste Style";

        public override OpResult Execute()
        {
            if (!DesignMode.ClipboardCanPasteStyle())
            {
                return OpResult.Finished;
            }

            DesignMode.ClipboardPasteStyle();
            return OpResult.EndOp;
        }
    }
}
