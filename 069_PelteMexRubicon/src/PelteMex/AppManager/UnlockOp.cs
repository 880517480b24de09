/*
 * Clears the Locked flag on each selected atom that has it and marks that atom dirty, so the
 * change is redrawn and saved.
 */
namespace PelteMex.AppManager
{
    /// <summary>
    /// Unlocks the selected atoms, so design mode's clicks hit them again.
    /// </summary>
    public class UnlockOp : Op
    {
        public UnlockOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Unlock";

        public override OpResult Execute()
        {
            bool changed = false;

            foreach (var selection in DesignMode.SelectionList)
            {
                if (selection.Atom.Locked)
                {
                    selection.Atom.Locked = false;
                    DesignMode.MakeDirty(selection.Atom);
                    changed = true;
                }
            }

            // EndOp when at least one atom was unlocked; Finished when none was, as with an empty
            // selection or one without locked atoms.
            return changed ? OpResult.EndOp : OpResult.Finished;
        }
    }
}
