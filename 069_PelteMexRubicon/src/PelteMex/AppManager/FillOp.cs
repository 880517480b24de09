namespace PelteMex.AppManager
{
    /// <summary>
    /// Has the parent of the first selected atom size that atom to fill it.
    /// </summary>
    public class FillOp : Op
    {
        public FillOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Fill Parent";

        public override OpResult Execute()
        {
            var selections = DesignMode.SelectionList;

            if (selections.Count == 0 || selections[0].Atom.Parent == null)
            {
                return OpResult.Finished;
            }

            DesignMode.SelectionFill();
            return OpResult.EndOp;
        }
    }
}
