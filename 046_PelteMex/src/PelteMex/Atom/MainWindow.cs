using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Atom
{
    /// <summary>
    /// The top atom of a window: the pages of the open project are shown in it. The current page
    /// lies at the bottom; modal pages are stacked above it, and only the top of the stack takes
    /// input. As the last link of the input chain it turns presses into selections.
    /// </summary>
    public partial class MainWindow : AtomOpen, IInputHandler
    {
        private readonly Stack<Page> _modalStack = new Stack<Page>();
        private bool _fitPage;
        private Atom _pressedAtom;

        protected MainWindow() : base(null)
        {
        }

        public MainWindow(IAppMngr appMngr, IMainWindowHost mainWindowHost) : base(null)
        {
            AppMngr = appMngr;
            MainWindowHost = mainWindowHost;
        }

        /// <summary>
        /// A window showing the project of the context, drawn through the device context.
        /// </summary>
        public MainWindow(IAppMngr appMngr, ProjectSys.MpsContext projectContext, IMainWindowHost mainWindowHost, IAtomDC dc)
            : this(appMngr, mainWindowHost)
        {
            ProjectContext = projectContext;
            DC = dc;
        }

        public new IAppMngr AppMngr { get; }

        public new IMainWindowHost MainWindowHost { get; }

        public IAtomDC DC { get; }

        /// <summary>
        /// The mouse pointer shown over the window; the host shows it.
        /// </summary>
        public AtomCursor Cursor
        {
            get => MainWindowHost?.Cursor;
            set
            {
                if (MainWindowHost != null)
                    MainWindowHost.Cursor = value;
            }
        }

        /// <summary>
        /// How far the pages are scrolled, in window coordinates.
        /// </summary>
        public Point Scroll { get; set; }

        /// <summary>
        /// The project shown in the window; null until the host sets one.
        /// </summary>
        public ProjectSys.MpsContext ProjectContext { get; set; }

        /// <summary>
        /// The media of the project shown in the window.
        /// </summary>
        public ProjectSys.MpsMediaCacheManager MediaManager => ProjectContext?.MediaManager;

        /// <summary>
        /// The page shown now, or null when no page is open.
        /// </summary>
        public Page CurrentPage { get; protected set; }

        /// <summary>
        /// The modal page on top, or null when none is open.
        /// </summary>
        public Atom TopOfModalStack => _modalStack.Count > 0 ? _modalStack.Peek() : null;

        /// <summary>
        /// The page that takes input: the top modal page, else the current page.
        /// </summary>
        public Page TopPage => _modalStack.Count > 0 ? _modalStack.Peek() : CurrentPage;

        /// <summary>
        /// The mode the window runs in; None until its host first sets one.
        /// </summary>
        public ApplicationMode Mode { get; private set; }

        /// <summary>
        /// Raised with the page about to be left, then with the page shown.
        /// </summary>
        public event Action<Page> PrePageChanged;
        public event Action<Page> PostPageChanged;

        /// <summary>
        /// Raised when a modal page is opened (true) or closed (false).
        /// </summary>
        public event Action<Page, bool> PopupChanged;

        /// <summary>
        /// Raised when a selection completes; the sender is the selected atom.
        /// </summary>
        public event EventHandler OnExecuteSelectionEvent;

        /// <summary>
        /// Called by the host when it switches the window to another mode.
        /// </summary>
        public override void OnModeChanged(ApplicationMode prevMode, ApplicationMode newMode)
        {
            Mode = newMode;
            base.OnModeChanged(prevMode, newMode);
        }

        /// <summary>
        /// Called by the host when its input method changes type.
        /// </summary>
        public void OnInputMethodChanged(InputMethodType prevType, InputMethodType newType)
        {
            Invalidate();
        }

        /// <summary>
        /// The host's idle tick (tickCount in milliseconds). No atom of this build does timed work
        /// yet, so the tick changes nothing.
        /// </summary>
        public void Update(int tickCount)
        {
        }

        /// <summary>
        /// Shows the page in place of the current one (null leaves no page). Changing to the page
        /// already shown does nothing unless force is set.
        /// </summary>
        public void ChangePage(Page page, bool force = false)
        {
            if (page == CurrentPage && !force)
                return;

            PrePageChanged?.Invoke(CurrentPage);

            if (CurrentPage != null)
            {
                Children.Remove(CurrentPage);
                CurrentPage.Parent = null;
            }

            CurrentPage = page;
            if (page != null)
            {
                page.Parent?.Children.Remove(page);
                Children.Insert(0, page);
                page.Parent = this;
                if (_fitPage)
                    page.BoundingBox = new Rectangle(Point.Empty, Size);
            }

            PostPageChanged?.Invoke(page);
            Invalidate();
        }

        /// <summary>
        /// Closes the current page; modal pages stay open.
        /// </summary>
        public void PageClose()
        {
            ChangePage(null);
        }

        /// <summary>
        /// Closes every modal page and the current page.
        /// </summary>
        public void PageCloseAll()
        {
            CloseAllModals();
            PageClose();
        }

        /// <summary>
        /// Opens the page modally, above the current page and any modal page already open.
        /// </summary>
        public void OpenModal(Page page)
        {
            AddChild(page);
            _modalStack.Push(page);
            PopupChanged?.Invoke(page, true);
        }

        /// <summary>
        /// Closes the top modal page; false when none is open.
        /// </summary>
        public bool CloseModal()
        {
            if (_modalStack.Count == 0)
                return false;

            var page = _modalStack.Pop();
            page.Invalidate();
            Children.Remove(page);
            page.Parent = null;
            PopupChanged?.Invoke(page, false);
            return true;
        }

        public void CloseAllModals()
        {
            while (CloseModal())
            {
            }
        }

        /// <summary>
        /// Sizes the current page to the window, and keeps fitting pages shown later.
        /// </summary>
        public void FitCurrentPage()
        {
            _fitPage = true;
            if (CurrentPage != null)
                CurrentPage.BoundingBox = new Rectangle(Point.Empty, Size);
            Invalidate();
        }

        public bool IsFitPage() => _fitPage;

        /// <summary>
        /// Hands the area (window coordinates) to the host to redraw.
        /// </summary>
        public void Invalidate(Rectangle rect)
        {
            MainWindowHost?.Invalidate(rect);
        }

        /// <summary>
        /// While a modal page is open only that page makes up the window's model.
        /// </summary>
        public override void AddToScreenModel(Atom target, List<IScreenModelItem> screenModel, List<Atom> selectAll, Capability capabilities,
            ScreenModelFlags flags, Atom dragAtom)
        {
            if (target == this && TopOfModalStack != null)
                TopOfModalStack.AddToScreenModel(TopOfModalStack, screenModel, selectAll, capabilities, flags, dragAtom);
            else
                base.AddToScreenModel(target, screenModel, selectAll, capabilities, flags, dragAtom);
        }

        /// <summary>
        /// The atom that takes the window's key and system button input; null for none.
        /// </summary>
        public Atom Focus { get; set; }

        /// <summary>
        /// The pages open in the window: the current page, then the modal pages from the top down.
        /// </summary>
        public IEnumerable<Page> GetOpenPages()
        {
            if (CurrentPage != null)
                yield return CurrentPage;
            foreach (var page in _modalStack)
                yield return page;
        }

        /// <summary>
        /// Shows the current page at the scale; the page then no longer fits the window.
        /// </summary>
        public void ScaleCurrentPage(PointF scale)
        {
            if (CurrentPage == null)
                return;

            _fitPage = false;
            CurrentPage.Scale = scale;
            MainWindowHost?.OnChildTransformChanged(CurrentPage, AtomTransformType.LocalChanged);
            Invalidate();
        }

        #region IInputHandler

        /// <summary>
        /// The window ends the input chain: it has no target of its own.
        /// </summary>
        public void SetTarget(IInputHandler targetHandler, Atom targetAtom)
        {
        }

        public void OnMouseDown(MouseEventArgs e)
        {
            var atom = HitTestSelectable(TopPage, e.Location);
            if (atom != null)
                OnSelect(OnSelectType.Down, atom, 0, e);
        }

        /// <summary>
        /// A press selects only when it is released over the atom it began on.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            if (_pressedAtom == null)
                return;

            if (_pressedAtom.ContainsScreenPoint(e.Location))
                OnSelect(OnSelectType.Up, _pressedAtom, 0, e);
            else
                OnSelect(OnSelectType.Cancel, null, 0, e);
        }

        public void OnMouseMove(MouseEventArgs e)
        {
        }

        public void OnMouseDoubleClick(MouseEventArgs e)
        {
        }

        public void OnMouseWheel(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Down and Started begin a selection of the atom, Up and Ended complete it (raising
        /// OnExecuteSelectionEvent), Cancel drops it.
        /// </summary>
        public void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
        {
            switch (type)
            {
                case OnSelectType.Down:
                case OnSelectType.Started:
                    _pressedAtom = selected;
                    break;
                case OnSelectType.Up:
                case OnSelectType.Ended:
                    _pressedAtom = null;
                    if (selected != null)
                        OnExecuteSelectionEvent?.Invoke(selected, EventArgs.Empty);
                    break;
                case OnSelectType.Cancel:
                    _pressedAtom = null;
                    break;
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            Focus?.OnKeyDown(e);
        }

        public override void OnKeyUp(KeyEventArgs e)
        {
            Focus?.OnKeyUp(e);
        }

        public override void OnKeyPress(KeyPressEventArgs e)
        {
            Focus?.OnKeyPress(e);
        }

        public override void OnDragEnter(DragEventArgs e)
        {
        }

        public void OnDragOver(DragEventArgs e)
        {
        }

        public override void OnDragDrop(DragEventArgs e)
        {
        }

        public void OnDragLeave(EventArgs e)
        {
        }

        public override void OnSysButtonDown(SysButton eBtn)
        {
            Focus?.OnSysButtonDown(eBtn);
        }

        public override void OnSysButtonUp(SysButton eBtn)
        {
            Focus?.OnSysButtonUp(eBtn);
        }

        #endregion IInputHandler

        /// <summary>
        /// The topmost selectable atom under the point, searching the children last-drawn first.
        /// </summary>
        private static Atom HitTestSelectable(Atom atom, Point pt)
        {
            if (atom == null || !atom.ContainsScreenPoint(pt))
                return null;

            if (atom is AtomOpen open)
            {
                for (int i = open.Children.Count - 1; i >= 0; i--)
                {
                    var hit = HitTestSelectable(open.Children[i], pt);
                    if (hit != null)
                        return hit;
                }
            }

            return atom.HasCapability(Capability.Selectable) ? atom : null;
        }
    }
}
