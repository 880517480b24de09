using System.Linq;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Deletes the selected atoms, all but the NotCopyable ones, and clears the selection.
    /// </summary>
    public class DeleteOp : Op
    {
        public DeleteOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Delete";

        public override OpResult Execute()
        {
            if (!DesignMode.SelectionList.Any(selection => !selection.Atom.HasCapability(Capability.NotCopyable)))
            {
                return OpResult.Finished;
            }

            DesignMode.SelectionsDelete();
            return OpResult.EndOp;
        }
    }
}
