using System;
using System.Drawing;
using System.Linq;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.AppManager
{
    /// <summary>
    /// An op that takes the design surface's input, in page coordinates, while it is current.
    /// Each handler reports what DesignMode.HandleOpResult should do next, and may hand over a new
    /// op through newOp; the defaults ignore the input and keep the op running.
    /// </summary>
    public abstract class UiOp : Op
    {
        /// <summary>
        /// The colour of the outlines an op shows while it is dragged (selection rectangle, new
        /// atoms' places).
        /// </summary>
        private static readonly Color OutlineColor = Color.DodgerBlue;

        protected UiOp(DesignMode designMode) : base(designMode)
        {
        }

        /// <summary>
        /// The topmost atom below root under the point (window coordinates) that can take the
        /// child: a container with the capabilities that accepts the child, is neither the child
        /// nor inside it, and that eligibleParent (where given) accepts. Null when there is none.
        /// </summary>
        public static Atom.Atom HitTestForParent(Atom.Atom root, Point point, Capability capabilities, Atom.Atom child, Atom.Atom.AtomCallbackDelegate eligibleParent)
        {
            if (root == null)
                return null;

            Point hitPoint = Point.Empty;
            return root.HitTest(point, ref hitPoint, capabilities, 0, atom =>
                atom is AtomOpen
                && !IsSelfOrInside(atom, child)
                && (child == null || atom.CanAddChild(child))
                && (eligibleParent == null || eligibleParent(atom)));
        }

        private static bool IsSelfOrInside(Atom.Atom atom, Atom.Atom child)
        {
            for (; atom != null; atom = atom.Parent)
            {
                if (atom == child)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The page that takes design input: the top modal page, else the current page.
        /// </summary>
        protected Page TopPage => DesignMode.Owner.MainWindow.TopPage;

        /// <summary>
        /// The topmost atom of the top page under the point (page coordinates) that has the
        /// capabilities: an atom on the page, else the page itself where it has them; null off
        /// the page.
        /// </summary>
        protected Atom.Atom HitTestTopPage(Point pagePoint, Capability capabilities)
        {
            if (TopPage == null)
                return null;

            Point hitPoint = Point.Empty;
            return TopPage.HitTest(DesignMode.PageToScreen(pagePoint), ref hitPoint, capabilities, 0, null);
        }

        /// <summary>
        /// Has the renderer outline the areas (window coordinates) in place of the ones shown before.
        /// </summary>
        protected void ShowOutlines(params Rectangle[] screenRects)
        {
            DesignMode.AtomCommander?.SendCommandAsync(new ArbitraryHighlightsCommand(screenRects.Select(rect => (AtomRect)rect).ToArray(), OutlineColor, true));
        }

        /// <summary>
        /// Takes away the outlines ShowOutlines showed.
        /// </summary>
        protected void ClearOutlines()
        {
            DesignMode.AtomCommander?.SendCommandAsync(new ArbitraryHighlightsCommand(null, OutlineColor, true));
        }

        public override OpResult Execute()
        {
            return OpResult.BeginOp;
        }

        public virtual void Cancel(OpCancelReason reason)
        {
        }

        public virtual bool SupportDragDrop()
        {
            return false;
        }

        public virtual void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
        {
        }

        public virtual OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnMouseDoubleClick(MouseEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnMouseWheel(MouseEventArgs e, ref IOp newOp) => OpResult.Continue;

        /// <summary>
        /// Escape cancels the op and ends it; other keys are ignored.
        /// </summary>
        public virtual OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            if (e.KeyCode != Keys.Escape)
                return OpResult.Continue;

            Cancel(OpCancelReason.EscapePressed);
            return OpResult.Finished;
        }

        public virtual OpResult OnKeyPress(KeyPressEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnSysButtonDown(SysButton eBtn, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnDragEnter(DragEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnDragOver(DragEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnDragDrop(DragEventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnDragLeave(EventArgs e, ref IOp newOp) => OpResult.Continue;

        public virtual OpResult OnLostFocus(ref IOp newOp) => OpResult.Continue;
    }
}
