/*
 * Provides a base input handler that passes every mouse, keyboard, drag and system-button event on
 * to one target handler. Handlers can be stacked into a chain where each link overrides only the
 * events it wants and calls the base to pass the rest along. Each link also keeps a back reference
 * to the handler in front of it, which SetTarget maintains. With no target set, events stop at
 * this handler and are dropped.
 */
using PelteMex.AtlasCore.Base.Input;
using System;

namespace PelteMex.Atom
{
    /// <summary>
    /// This abstract class represents the
    /// WndProc replacement of the AtomOverlay and forwards
    /// the events to the AtomTarget and eventualy other input handlers
    /// forming a chain
    /// </summary>
    public abstract class InputHandler : IInputHandler
    {
        /// <summary>
        /// Next handler in the chain; null means events end here.
        /// </summary>
        protected IInputHandler _targetHandler;
        /// <summary>
        /// Handler that forwards into this one; it is set only by a predecessor's SetTarget, and
        /// only when that predecessor is an InputHandler.
        /// </summary>
        protected IInputHandler _prevHandler;
        /// <summary>
        /// Atom this handler works on; it is stored with the target, but the forwarding here does
        /// not use it.
        /// </summary>
        protected Atom _targetAtom;

        #region IInputHandler
        public virtual void SetTarget(IInputHandler targetHandler, Atom targetAtom)
        {
            // Before switching targets, the old target is given this handler's own predecessor as
            // its back reference, so it no longer points here; a predecessor that is not an
            // InputHandler gives null.
            if (_targetHandler is InputHandler prevTargetHandler)
                prevTargetHandler._prevHandler = _prevHandler as InputHandler;

            _targetHandler = targetHandler;

            // The new target points back to this handler when it is an InputHandler; a target that
            // implements only IInputHandler gets no back reference.
            if (_targetHandler is InputHandler newTargetHandler)
                newTargetHandler._prevHandler = this;

            _targetAtom = targetAtom;
        }

        /// <summary>
        /// Each event method below has the same shape: forward to the target if one is set,
        /// otherwise do nothing. Overrides that call base keep the chain going.
        /// </summary>
        public virtual void OnMouseDown(MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnMouseDown(e);
        }

        public virtual void OnMouseMove(MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnMouseMove(e);
        }

        public virtual void OnMouseUp(MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnMouseUp(e);
        }

        public virtual void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnMouseDoubleClick(e);
        }

        public virtual void OnMouseWheel(MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnMouseWheel(e);
        }

        public virtual void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnSelect(type, selected, id, e);
        }

        public virtual void OnKeyDown(KeyEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnKeyDown(e);
        }

        public virtual void OnKeyUp(KeyEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnKeyUp(e);
        }

        public virtual void OnKeyPress(KeyPressEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnKeyPress(e);
        }

        public virtual void OnDragEnter(DragEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnDragEnter(e);
        }

        public virtual void OnDragOver(DragEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnDragOver(e);
        }

        public virtual void OnDragDrop(DragEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnDragDrop(e);
        }

        public virtual void OnDragLeave(EventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnDragLeave(e);
        }

        public virtual void OnSysButtonDown(SysButton eBtn)
        {
            if (_targetHandler != null)
                _targetHandler.OnSysButtonDown(eBtn);
        }

        public virtual void OnSysButtonUp(SysButton eBtn)
        {
            if (_targetHandler != null)
                _targetHandler.OnSysButtonUp(eBtn);
        }
        #endregion IInputHandler
    }
}
