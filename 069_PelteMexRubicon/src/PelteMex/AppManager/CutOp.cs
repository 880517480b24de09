namespace PelteMex.AppManager
{
    /// <summary>
    /// Moves the selected atoms to the design clipboard and off the page. Nothing is cut unless
    /// the selection holds a copyable atom and no NotCopyable one.
    /// </summary>
    public class CutOp : Op
    {
        public CutOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Cut";

        public override OpResult Execute()
        {
            if (!DesignMode.ClipboardCanCopySelections())
            {
                return OpResult.Finished;
            }

            DesignMode.ClipboardCutSelections();

            // The cut empties the selection; a refused cut leaves it as it was.
            return DesignMode.SelectionList.Count == 0 ? OpResult.EndOp : OpResult.Finished;
        }
    }
}
