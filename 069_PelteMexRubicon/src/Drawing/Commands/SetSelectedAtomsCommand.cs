using System.Collections.Generic;
using System.Linq;
using PelteMex.AppManager;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Hands the renderer the design selections to frame, as they stand when the command is made.
    /// </summary>
    public class SetSelectedAtomsCommand : IAtomRendererCommand
    {
        public SetSelectedAtomsCommand(DesignSelectionList selections)
        {
            Selections = selections.ToList();
        }

        public IReadOnlyList<DesignSelection> Selections { get; }
    }
}
