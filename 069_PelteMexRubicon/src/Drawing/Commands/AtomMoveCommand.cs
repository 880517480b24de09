using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Tells the renderer that atoms are dragged (moved, or copied when IsCopy is set): where each
    /// stands now and how far the move has come. The renderer draws them at their new place until
    /// a command with the End state.
    /// </summary>
    public class AtomMoveCommand : IAtomRendererCommand
    {
        public AtomMoveCommand(IEnumerable<AtomMoveCommandItem> atoms, AtomMoveState moveState, bool isCopy)
        {
            Atoms = atoms.ToList();
            MoveState = moveState;
            IsCopy = isCopy;
        }

        public IReadOnlyList<AtomMoveCommandItem> Atoms { get; }
        public AtomMoveState MoveState { get; }
        public bool IsCopy { get; }
    }
}
