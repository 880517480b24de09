using System;
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Atom
{
    /// <summary>
    /// One link of the input chain: receives the window's mouse, key, drag and system-button
    /// events and hands them on to its target.
    /// </summary>
    public interface IInputHandler
    {
        void SetTarget(IInputHandler targetHandler, Atom targetAtom);
        void OnMouseDown(MouseEventArgs e);
        void OnMouseMove(MouseEventArgs e);
        void OnMouseUp(MouseEventArgs e);
        void OnMouseDoubleClick(MouseEventArgs e);
        void OnMouseWheel(MouseEventArgs e);
        void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e);
        void OnKeyDown(KeyEventArgs e);
        void OnKeyUp(KeyEventArgs e);
        void OnKeyPress(KeyPressEventArgs e);
        void OnDragEnter(DragEventArgs e);
        void OnDragOver(DragEventArgs e);
        void OnDragDrop(DragEventArgs e);
        void OnDragLeave(EventArgs e);
        void OnSysButtonDown(SysButton eBtn);
        void OnSysButtonUp(SysButton eBtn);
    }
}
