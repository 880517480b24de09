using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Draws the freeform tool's button: the drag's path is followed, outlined by the rectangle
    /// round it, and on release the button takes that rectangle, its corners snapped to the grid
    /// (this build's FreeformButton keeps no outline of its own), goes into the container under
    /// its top left corner and becomes the selection. A path smaller than MinSize is dropped.
    /// </summary>
    public class UiFreeformCreationOp : UiOp
    {
        /// <summary>
        /// The least width and height (page units) of a button drawn.
        /// </summary>
        private const int MinSize = 4;

        private readonly FreeformButton _button;
        private bool _drawing;
        private Rectangle _pathBounds;

        public UiFreeformCreationOp(DesignMode designMode, FreeformButton button) : base(designMode)
        {
            _button = button;
        }

        public override string Name => "Add " + _button.FriendlyObjectName;

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            if ((e.Button & MouseButtons.Left) == 0)
                return OpResult.Continue;

            _drawing = true;
            _pathBounds = new Rectangle(e.Location, Size.Empty);
            return OpResult.Continue;
        }

        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            if (!_drawing)
                return OpResult.Continue;

            AddToPath(e.Location);
            ShowOutlines(DesignMode.PageToScreen(_pathBounds));
            return OpResult.Continue;
        }

        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            if (!_drawing)
                return OpResult.Continue;

            _drawing = false;
            AddToPath(e.Location);
            ClearOutlines();

            var corner = _pathBounds.Location;
            var farCorner = new Point(_pathBounds.Right, _pathBounds.Bottom);
            DesignMode.SnapToGrid(ref corner);
            DesignMode.SnapToGrid(ref farCorner);
            if (farCorner.X - corner.X < MinSize || farCorner.Y - corner.Y < MinSize)
                return OpResult.Continue;

            _button.BoundingBox = new Rectangle(Point.Empty, new Size(farCorner.X - corner.X, farCorner.Y - corner.Y));
            if (!DesignMode.AtomAdd(_button, DesignMode.PageToScreen(corner), true))
                return OpResult.Continue;

            _button.ValidateName();
            DesignMode.MakeDirty(_button);
            DesignMode.AtomAdded?.Invoke(DesignMode.CurrentTool);
            return OpResult.EndOp;
        }

        public override void Cancel(OpCancelReason reason)
        {
            if (_drawing)
                ClearOutlines();
            _drawing = false;
        }

        private void AddToPath(Point pagePoint)
        {
            _pathBounds = Rectangle.FromLTRB(Math.Min(_pathBounds.Left, pagePoint.X), Math.Min(_pathBounds.Top, pagePoint.Y),
                Math.Max(_pathBounds.Right, pagePoint.X), Math.Max(_pathBounds.Bottom, pagePoint.Y));
        }
    }
}
