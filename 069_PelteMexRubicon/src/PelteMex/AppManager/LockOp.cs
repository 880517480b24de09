namespace PelteMex.AppManager
{
    /// <summary>
    /// Locks the selected atoms, so design mode's clicks no longer hit them. The selection is
    /// kept.
    /// </summary>
    public class LockOp : Op
    {
        public LockOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Lock";

        public override OpResult Execute()
        {
            bool changed = false;

            foreach (var selection in DesignMode.SelectionList)
            {
                if (!selection.Atom.Locked)
                {
                    selection.Atom.Locked = true;
                    DesignMode.MakeDirty(selection.Atom);
                    changed = true;
                }
            }

            return changed ? OpResult.EndOp : OpResult.Finished;
        }
    }
}
