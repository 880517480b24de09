using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Places a new atom of the tool: a click puts one of the tool's size there, a drag one the
    /// size of the dragged rectangle, its corners snapped to the grid. The atom goes into the
    /// container under its top left corner and becomes the selection.
    /// </summary>
    public class UiAtomPlacementOp : UiOp
    {
        /// <summary>
        /// How far (page units) the mouse moves before the drag sizes the atom.
        /// </summary>
        private const int DragThreshold = 3;

        private readonly DesignTool _tool;
        private bool _pressed;
        private Point _downPage;
        private string _name = "Add Atom";

        public UiAtomPlacementOp(DesignMode designMode, DesignTool tool) : base(designMode)
        {
            _tool = tool;
        }

        /// <summary>
        /// "Add" and the kind of atom placed.
        /// </summary>
        public override string Name => _name;

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            if ((e.Button & MouseButtons.Left) == 0)
                return OpResult.Continue;

            _pressed = true;
            _downPage = e.Location;
            return OpResult.Continue;
        }

        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            if (_pressed)
                ShowOutlines(DesignMode.PageToScreen(DragRect(e.Location)));

            return OpResult.Continue;
        }

        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            if (!_pressed)
                return OpResult.Continue;

            _pressed = false;
            ClearOutlines();

            var toolAtoms = new DesignToolAtomToolProvider(_tool, DesignMode.TranslationService).GetToolAtoms(DesignMode.Owner.MainWindow);
            if (toolAtoms.Count == 0)
                return OpResult.Finished;

            var atom = toolAtoms[0].TargetAtom;
            var rect = DragRect(e.Location);
            var corner = rect.Location;

            if (rect.Width >= DragThreshold || rect.Height >= DragThreshold)
            {
                var farCorner = new Point(rect.Right, rect.Bottom);
                DesignMode.SnapToGrid(ref corner);
                DesignMode.SnapToGrid(ref farCorner);
                atom.BoundingBox = new Rectangle(atom.BoundingBox.Location, new Size(Math.Max(1, farCorner.X - corner.X), Math.Max(1, farCorner.Y - corner.Y)));
            }

            // Where no container takes the atom the tool stays, for another try.
            if (!DesignMode.AtomAdd(atom, DesignMode.PageToScreen(corner), true))
            {
                atom.Dispose();
                return OpResult.Continue;
            }

            atom.ValidateName();
            DesignMode.MakeDirty(atom);
            _name = "Add " + atom.FriendlyObjectName;
            DesignMode.AtomAdded?.Invoke(_tool.Type);
            return OpResult.EndOp;
        }

        public override void Cancel(OpCancelReason reason)
        {
            if (_pressed)
                ClearOutlines();
            _pressed = false;
        }

        /// <summary>
        /// The page rectangle from the press to the point.
        /// </summary>
        private Rectangle DragRect(Point pagePoint)
        {
            return Rectangle.FromLTRB(Math.Min(pagePoint.X, _downPage.X), Math.Min(pagePoint.Y, _downPage.Y),
                Math.Max(pagePoint.X, _downPage.X), Math.Max(pagePoint.Y, _downPage.Y));
        }
    }
}
