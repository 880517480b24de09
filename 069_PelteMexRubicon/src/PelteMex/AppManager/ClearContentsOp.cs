/*
 * Execute walks the selection and skips each atom that lacks CanHaveChildren or is not an
 * AtomOpen. It removes the copyable children one by one and returns EndOp only when some container
 * lost a child.
 */
using System.Linq;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Deletes the children of every selected atom that can have children, as SelectionsDelete
    /// deletes atoms: NotCopyable children stay. The containers stay selected.
    /// </summary>
    public class ClearContentsOp : Op
    {
        public ClearContentsOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Clear Contents";

        public override OpResult Execute()
        {
            bool changed = false;

            foreach (var selection in DesignMode.SelectionList)
            {
                if (!selection.Atom.HasCapability(Capability.CanHaveChildren) || !(selection.Atom is AtomOpen container))
                {
                    continue;
                }

                // ToList takes a copy, so the loop never walks Children while the children are
                // being detached from it.
                var children = container.Children.Where(child => !child.HasCapability(Capability.NotCopyable)).ToList();

                foreach (var child in children)
                {
                    // The child is marked dirty and told of its deletion while still attached,
                    // before it is detached and disposed.
                    DesignMode.MakeDirty(child);
                    child.BeforeDelete();
                    child.Parent = null;
                    child.Dispose();
                }

                if (children.Count > 0)
                {
                    container.Invalidate();
                    changed = true;
                }
            }

            return changed ? OpResult.EndOp : OpResult.Finished;
        }
    }
}
