using System;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// An op that takes the design surface's input, in page coordinates, while it is current.
    /// Each handler reports what DesignMode.HandleOpResult should do next, and may hand over a new
    /// op through newOp; the defaults ignore the input and keep the op running.
    /// </summary>
    public abstract class UiOp : Op
    {
        protected UiOp(DesignMode designMode) : base(designMode)
        {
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

        public virtual OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp) => OpResult.Continue;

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
