using System.Linq;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Replaces the selection with the children of the selected atoms that can have children
    /// (Select All selects the page and then this). Without any such children the selection is
    /// left alone. Only the selection changes, not the page.
    /// </summary>
    public class SelectContentsOp : Op
    {
        public SelectContentsOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Select Contents";

        public override OpResult Execute()
        {
            var contents = DesignMode.SelectionList
                .Select(selection => selection.Atom)
                .Where(atom => atom.HasCapability(Capability.CanHaveChildren))
                .OfType<AtomOpen>()
                .SelectMany(container => container.Children)
                .ToList();

            if (contents.Count == 0)
            {
                return OpResult.Finished;
            }

            DesignMode.SelectionsRemoveAll(false, true);

            foreach (var atom in contents)
            {
                DesignMode.SelectionAdd(atom, true, false, true);
            }

            DesignMode.SelectionChangeNotify();
            return OpResult.Finished;
        }
    }
}
