using System.Collections.Generic;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The scan order tool: each click on a selectable atom of the top page gives it the next
    /// place in the page's custom scan order, counting from 0. The first click clears the order
    /// the page had, so the clicks make a new one; an atom keeps the place it was given. Each
    /// click is an undo point. A right click or Escape ends the tool.
    /// </summary>
    public class ScanOrderOp : UiOp
    {
        private readonly MainWindow _mainWindow;
        private readonly HashSet<Atom.Atom> _ordered = new HashSet<Atom.Atom>();

        public ScanOrderOp(DesignMode designMode, MainWindow mainWindow) : base(designMode)
        {
            _mainWindow = mainWindow;
        }

        public override string Name => "Scan Order";

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            if ((e.Button & MouseButtons.Left) == 0)
                return OpResult.Finished;

            var page = _mainWindow.TopPage;
            var atom = HitTestTopPage(e.Location, Capability.Selectable);
            if (page == null || atom == null || atom is Page || _ordered.Contains(atom))
                return OpResult.Continue;

            if (_ordered.Count == 0)
                ClearScanOrder(page);

            atom.ScanOrder = _ordered.Count;
            _ordered.Add(atom);
            atom.Invalidate();
            DesignMode.SetUndoPoint(Name, atom);
            return OpResult.Continue;
        }

        private static void ClearScanOrder(AtomOpen container)
        {
            foreach (var child in container.Children)
            {
                if (child.ScanOrder != -1)
                {
                    child.ScanOrder = -1;
                    child.Invalidate();
                }

                if (child is AtomOpen open)
                    ClearScanOrder(open);
            }
        }
    }
}
