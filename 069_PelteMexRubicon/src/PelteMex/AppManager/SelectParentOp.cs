using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Selects the parent of the first selected atom in place of the selection. A page has no
    /// parent to select. Only the selection changes, not the page.
    /// </summary>
    public class SelectParentOp : Op
    {
        public SelectParentOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Select Parent";

        public override OpResult Execute()
        {
            var selections = DesignMode.SelectionList;

            if (selections.Count == 0 || selections[0].Atom is Page || selections[0].Atom.Parent == null)
            {
                return OpResult.Finished;
            }

            DesignMode.SelectionAdd(selections[0].Atom.Parent, false, true);
            return OpResult.Finished;
        }
    }
}
