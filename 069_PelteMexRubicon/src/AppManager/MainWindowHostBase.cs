using System;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The common part of the hosts of a main window: the window, its mode, the input entering it
    /// and the area waiting to be redrawn. The platform hands its input to InputHandler and is
    /// told through the callbacks when to redraw, which pointer to show and when to take focus.
    /// Hosts with an input method override the input-method calls.
    /// </summary>
    public abstract partial class MainWindowHostBase : IMainWindowHost, IDisposable
    {
        protected readonly IAppMngr _appMngr;
        /// <summary>
        /// Where the platform's input enters; the host points it at the input method, the mode
        /// handler or the window.
        /// </summary>
        protected readonly InputHandler _inputHandler = new AppModeInputHandler();
        private Rectangle _invalidateRect;
        private AtomCursor _cursor;

        protected MainWindowHostBase(IAppMngr appMngr)
        {
            _appMngr = appMngr;
        }

        public MainWindow MainWindow { get; protected set; }

        public ProjectSys.MpsManager ProjectManager { get; protected set; }

        public ApplicationMode Mode { get; protected set; }

        public AtomDC MainDC { get; protected set; }

        public IAtomCommander AtomCommandService { get; protected set; }

        public InputHandler InputHandler => _inputHandler;

        /// <summary>
        /// The window's area on the platform's surface.
        /// </summary>
        public Rectangle Bounds { get; protected set; }

        /// <summary>
        /// Called when part of the window waits to be redrawn.
        /// </summary>
        public Action RedrawNeeded { get; set; }

        /// <summary>
        /// Called when the window must be redrawn at once.
        /// </summary>
        public Action RedrawNow { get; set; }

        /// <summary>
        /// Called with the pointer to show when it changes.
        /// </summary>
        public Action<AtomCursor> CursorChangedChanged { get; set; }

        /// <summary>
        /// Called when the window asks for the focus.
        /// </summary>
        public Action Focused { get; set; }

        /// <summary>
        /// Called with the new input method (null for none) when it is replaced.
        /// </summary>
        public Action<InputMethod> InputMethodChanged { get; set; }

        public AtomCursor Cursor
        {
            get => _cursor;
            set
            {
                if (_cursor == value)
                    return;

                _cursor = value;
                CursorChangedChanged?.Invoke(value);
            }
        }

        public virtual InputMethod CurrentInputMethod => null;

        public virtual InputMethodType InputType
        {
            get => InputMethodType.None;
            set { }
        }

        public Rectangle GetInvalidateRect() => _invalidateRect;

        /// <summary>
        /// Adds the area to what waits to be redrawn; AtomDC.InvalidateAll asks for the whole
        /// window.
        /// </summary>
        public virtual void Invalidate(Rectangle rect)
        {
            if (rect == AtomDC.InvalidateAll || _invalidateRect == AtomDC.InvalidateAll)
                _invalidateRect = AtomDC.InvalidateAll;
            else
                _invalidateRect = _invalidateRect.IsEmpty ? rect : Rectangle.Union(_invalidateRect, rect);

            RedrawNeeded?.Invoke();
        }

        /// <summary>
        /// Asks for the window to be redrawn now.
        /// </summary>
        public void Update()
        {
            RedrawNow?.Invoke();
        }

        /// <summary>
        /// Asks for the input method's highlight to be drawn now. Hosts without an input method
        /// draw nothing here.
        /// </summary>
        public virtual void UpdateScreen()
        {
        }

        /// <summary>
        /// Asks the platform for the focus; true when asked.
        /// </summary>
        public bool Focus()
        {
            Focused?.Invoke();
            return true;
        }

        /// <summary>
        /// Told by the platform when the window gains or loses the focus.
        /// </summary>
        public virtual void OnFocus(bool focused)
        {
        }

        /// <summary>
        /// The window takes the size; a window that fits its page sizes the page along.
        /// </summary>
        public virtual void OnSizeChange(Size size)
        {
            var rcSize = new Rectangle(Point.Empty, size);
            Bounds = rcSize;

            if (MainWindow == null || MainWindow.BoundingBox == rcSize)
                return;

            MainWindow.BoundingBox = rcSize;
            if (MainWindow.IsFitPage())
                MainWindow.FitCurrentPage();

            Invalidate(AtomDC.InvalidateAll);
        }

        /// <summary>
        /// The idle tick: true when it changed something.
        /// </summary>
        public virtual bool OnIdle()
        {
            return false;
        }

        /// <summary>
        /// Called before and after a page is edited, with a name for the edit. Hosts that keep an
        /// undo history record the edit here.
        /// </summary>
        public virtual void OnPrePageEdit(Page page, string name)
        {
        }

        public virtual void OnPostPageEdit(Page page, string name)
        {
        }

        /// <summary>
        /// Called when an atom of the window was moved or resized.
        /// </summary>
        public virtual void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
        {
        }

        /// <summary>
        /// Where the page lies and the design aids drawn over it; null when there is no page.
        /// </summary>
        public virtual PageLayout GetPageLayout(DesignManager designManager)
        {
            return null;
        }

        public virtual void CancelLastDragDrop()
        {
        }

        public virtual void ResetInputMethod()
        {
        }

        public virtual void ResetInputMethod(ScreenModelFlags flags)
        {
        }

        public virtual void SuspendInputMethod()
        {
        }

        public virtual void ResumeInputMethod(bool rebuild)
        {
        }

        public virtual bool IsInputMethodSuspended() => false;

        /// <summary>
        /// The window and its pages are disposed with the host.
        /// </summary>
        public virtual void Dispose()
        {
            MainWindow?.Dispose();
        }
    }
}
