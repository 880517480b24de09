/*
 * A headless IMainWindowHost for rendering pages outside a visible window. It stores the mode
 * given at construction and the settable window, project and input properties. Focus, input
 * method, invalidation and drag and drop calls do nothing or return fixed values. The class is
 * internal to its assembly.
 */
using System;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.CommandSystem;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using Page = PelteMex.Atom.Page;

namespace PelteMex.Rubicon.Printing
{
    class PrintMainWndHost : IMainWindowHost, IDisposable
    {
        public InputMethodType InputType { get; set; }

        /// <summary>
        /// Fixed at construction; it is the only constructor argument.
        /// </summary>
        public ApplicationMode Mode { get; }

        public bool Capture { get; set; }

        public AtomCursor Cursor { get; set; }

        public MainWindowDialogRetrievalMode DialogMode { get; set; }

        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// Never assigned, so it stays default(Color), which is Color.Empty.
        /// </summary>
        public Color BackgroundColor { get; }

        public MpsManager ProjectManager { get; set; }

        public PrintMainWndHost(ApplicationMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Reports focus as gained without doing anything.
        /// </summary>
        public bool Focus()
        {
            return true;
        }

        public void OnFocus(bool focused)
        {
        }

        public void Update()
        {
        }

        /// <summary>
        /// Returns an empty rectangle, so no area is ever reported as invalidated.
        /// </summary>
        public Rectangle GetInvalidateRect()
        {
            return Rectangle.Empty;
        }

        public void Invalidate(Rectangle rect)
        {
        }

        /// <summary>
        /// Identity mapping, so client and screen coordinates are the same point.
        /// </summary>
        public Point PointToClient(Point p)
        {
            return p;
        }

        public Point PointToScreen(Point p)
        {
            return p;
        }

        public void ResetInputMethod()
        {
        }

        public void SuspendInputMethod()
        {
        }

        public void ResumeInputMethod(bool rebuild)
        {
        }

        /// <summary>
        /// Always reports the input method as suspended.
        /// </summary>
        public bool IsInputMethodSuspended()
        {
            return true;
        }

        public void OnPrePageEdit(Page page, string name)
        {
        }

        public void OnPostPageEdit(Page page, string name)
        {
        }

        public void UpdateScreen()
        {
        }

        public void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
        {
        }

        public void CancelLastDragDrop()
        {
        }

        public void UpdateMousePosition(MouseEventArgs e)
        {
        }

        public void SetDialogReturn(DialogReturn dialogReturn)
        {
        }

        public void CompleteOpenEditInPlace(bool canEdit)
        {
        }

        public void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC)
        {
        }

        /// <summary>
        /// Work cannot be marshaled through this host; any BeginInvoke call throws
        /// NotSupportedException.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method)
        {
            throw new NotSupportedException();
        }

        public void ReloadInputMethod()
        {
        }

        public bool OnIdle()
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
