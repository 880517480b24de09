/*
 * Hosts the project main window and switches it between design and use modes, each handled by an
 * AppModeHandler kept in a dictionary keyed by mode. CreateMainWindow must run after construction:
 * it builds the window, subscribes to its page and popup events and gives every handler the window
 * as its target before starting the initial mode. Input from the shared input handler goes to the
 * active input method, which forwards to the current mode handler, or straight to the mode handler
 * when there is no input method. Undo stacks come per page from the open page manager.
 */
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace PelteMex.Rubicon.AppManager
{
    public class MainWindowHost : MainWindowHostBase
    {
        private readonly OpenPageManager _openPageManager;
        private InputMethod _inputMethod;

        private Atom.Page CurrentPage => MainWindow.CurrentPage;
        /// <summary>
        /// Null when no page is showing; otherwise the open page manager's stack for the current
        /// page's ID.
        /// </summary>
        public UndoRedoStack UndoStack => CurrentPage == null ? null : _openPageManager.GetPageUndoStack(CurrentPage.PageId);

        public Dictionary<ApplicationMode, AppModeHandler> AppModeHandlers { get; private set; }
        /// <summary>
        /// Throws KeyNotFoundException for a mode without a handler, such as None, or Design when
        /// no design manager was supplied.
        /// </summary>
        public AppModeHandler CurrentModeHandler => AppModeHandlers[Mode];

        public MainWindowHost(MpsManager projectManager, IAppMngr appMngr, DesignManager designManager, OpenPageManager openPageManager,
            ITranslationService translationService)
          : base(appMngr)
        {
            ProjectManager = projectManager;
            _openPageManager = openPageManager;
            AppModeHandlers = new Dictionary<ApplicationMode, AppModeHandler>();
            // Design mode is registered only when a design manager is given; use mode is always
            // registered.
            if (designManager != null)
                AppModeHandlers.Add(ApplicationMode.Design, new DesignMode(this, _appMngr.AppUI, designManager, _appMngr.SettingsCache, _openPageManager,
                    translationService));
            AppModeHandlers.Add(ApplicationMode.Use, new UseMode(this));

            // Every undo stack the page manager creates later gets hooked to this host's
            // navigation and change handlers.
            _openPageManager.UndoRedoStackCreated += HandleUndoStackCreated;
        }

        public void CreateMainWindow(MpsContext projectContext, ITextMeasurementService textMeasurementSerivce, IAtomCommander atomCommanderService,
            ApplicationMode mode)
        {
            MainDC = new AtomDC(textMeasurementSerivce);

            MainWindow = new MainWindow(_appMngr, projectContext, this, MainDC);
            AtomCommandService = atomCommanderService;
            MainWindow.PrePageChanged += mainWindow_PrePageChanged;
            MainWindow.PostPageChanged += mainWindow_PostPageChanged;
            MainWindow.PopupChanged += _mainWindow_PopupChanged;
            Mode = mode;

            foreach (var kvp in AppModeHandlers)
            {
                kvp.Value.AtomCommander = atomCommanderService;
                kvp.Value.SetTarget(MainWindow, MainWindow);
            }

            // On a first call _prevAppMode is still None, so no previous handler is stopped and
            // only the handler for the given mode starts.
            OnModeChanged(_prevAppMode, mode);
        }

        #region MainWindowHostBase implementation
        public override InputMethod CurrentInputMethod => _inputMethod;

        public override InputMethodType InputType
        {
            get => _inputMethod?.Type ?? InputMethodType.None;
            // Replaces the input method. The old one is reset, the factory builds the new one
            // (which may be null), and listeners are notified. The input handler is then
            // retargeted to the new method or, if there is none, to the current mode handler. The
            // old method is disposed only after retargeting.
            set
            {
                var prevInputMethod = _inputMethod;
                _inputMethod?.Reset();

                _inputMethod = InputMethod.Factory(value, null, MainWindow);

                InputMethodChanged?.Invoke(_inputMethod);

                if (_inputMethod != null)
                {
                    _inputMethod.SetTarget(CurrentModeHandler, MainWindow);
                    _inputHandler.SetTarget(_inputMethod, MainWindow);
                    _inputMethod.Reset();
                }
                else
                    _inputHandler.SetTarget(CurrentModeHandler, MainWindow);

                // this has to be done after the target is set. Do not move this above, things break
                var prevType = InputMethodType.None;
                if (prevInputMethod != null)
                {
                    prevType = prevInputMethod.Type;
                    prevInputMethod.Dispose();
                    prevInputMethod = null;
                }

                // Assigning the same type still rebuilds the method, but the window is only
                // notified when the type actually changes.
                if (prevType != value)
                    MainWindow.OnInputMethodChanged(prevType, value);
            }
        }
        #endregion MainWindowHostBase implementation

        private ApplicationMode _prevAppMode = ApplicationMode.None;

        public void ChangeApplicationMode(ApplicationMode newMode)
        {
            // Switching to the current mode or to None is ignored.
            if (newMode == Mode || newMode == ApplicationMode.None)
                return;

            // The current handler can veto the switch by returning false. When the current mode is
            // None, no handler is asked.
            if ((Mode == ApplicationMode.None || CurrentModeHandler.OnModeSwitch(newMode)) == false)
                return;

            // Leaving a mode resets scrolling, closes all pages and clears the open page manager
            // before the new mode starts.
            MainWindow.Scroll = Point.Empty;
            MainWindow.PageCloseAll();

            _openPageManager.Clear(true);

            _prevAppMode = Mode;
            Mode = newMode;

            OnModeChanged(_prevAppMode, Mode);
        }

        public void SetUndoPoint(string name)
        {
            // With no top page, nothing is recorded. Otherwise a frame named by the caller
            // captures the top page and is pushed on the current page's stack.
            if (MainWindow.TopPage == null)
                return;

            var undoFrame = new UndoFrame(name);
            undoFrame.Add(MainWindow.TopPage);
            UndoStack.Add(undoFrame);
        }

        public override void CancelLastDragDrop()
        {
            ((UseMode)AppModeHandlers[ApplicationMode.Use]).CancelLastDragDrop();
        }

        public override void ResetInputMethod()
        {
            _inputMethod?.Reset();
        }

        public override void ResetInputMethod(ScreenModelFlags flags)
        {
            _inputMethod?.Reset(flags);
        }

        public override void SuspendInputMethod()
        {
            _inputMethod?.Suspend();
        }

        public override void ResumeInputMethod(bool rebuild)
        {
            _inputMethod?.Resume(rebuild);
        }

        public override bool IsInputMethodSuspended() => _inputMethod?.IsSuspended ?? false;

        public override void UpdateScreen()
        {
            Update();
        }

        public override bool OnIdle()
        {
            // The input method is updated on every idle pass, even before the window exists.
            _inputMethod?.Update();

            if (MainWindow == null)
                return false;

            var context = MainWindow.ProjectContext;
            if (Mode == ApplicationMode.Use && context.IsRunning)
            {
                AseCore.Engine.AseUpdateResult status;
                do
                {
                    // Update is called repeatedly until it stops returning Continue; returning
                    // true signals that the context did work.
                    status = context.Update();
                } while (status == AseCore.Engine.AseUpdateResult.Continue);
                return true;
            }
            MainWindow?.Update(Environment.TickCount);
            return false;
        }

        public override void OnFocus(bool focused)
        {
            base.OnFocus(focused);

            // Losing focus suspends input and notifies the mode handler; regaining focus resumes
            // input with a rebuild.
            if (focused == false)
            {
                SuspendInputMethod();
                CurrentModeHandler.OnLostFocus();
            }
            else
                ResumeInputMethod(true);
        }

        private void mainWindow_PrePageChanged(Atom.Page curPage)
        {
            CurrentModeHandler?.OnPrePageChanged(curPage, false);
        }

        private void mainWindow_PostPageChanged(Atom.Page newPage)
        {
            // The new page is recorded for the current mode before deleted pages are dropped and
            // the handler is told. The input method is then reset for the new page.
            _openPageManager.TrackPage(Mode, newPage);
            _openPageManager.CleanupDeletedPages();
            CurrentModeHandler?.OnPostPageChanged(newPage, false);
            ResetInputMethod();
        }

        private void _mainWindow_PopupChanged(Atom.Page popup, bool opened)
        {
            CurrentModeHandler?.OnPopupChanged(popup, opened);
            ResetInputMethod();
        }

        private void HandleUndoStackCreated(UndoRedoStack stack)
        {
            stack.PreNavigate += UndoStack_PreNavigate;
            stack.PostNavigate += UndoStack_PostNavigate;
            stack.StackChanged += UndoStack_StackChanged;
        }

        private void UndoStack_PreNavigate()
        {
            // Undo navigation reuses the page-change callbacks with true as the second argument,
            // whereas window page changes pass false.
            CurrentModeHandler.OnPrePageChanged(MainWindow.CurrentPage, true);
        }

        private void UndoStack_PostNavigate()
        {
            CurrentModeHandler.OnPostPageChanged(MainWindow.CurrentPage, true);
        }

        private void UndoStack_StackChanged()
        {
            // Lets the UI refresh its undo state whenever this page's stack changes.
            _appMngr.AppUI.OnUndoChanged(this);
        }

        public event EventHandler ChildTransformChanged;

        public override void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
        {
            base.OnChildTransformChanged(child, type);

            ChildTransformChanged?.Invoke(this, EventArgs.Empty);
        }

        public override Drawing.PageLayout GetPageLayout(DesignManager designManager)
        {
            var page = CurrentPage;
            if (page == null)
                return null;

            // Grid spacing is the design grid size times the page scale, computed separately for X
            // and Y; for example, a grid of 10 at scale 1.5 gives a spacing of 15.
            return new Drawing.PageLayout((AtomRect)page.BoundingBox, (AtomRect)page.ScreenRect)
            {
                GridVisible = designManager.GridVisible,

                GridSpacingX = (designManager.GridSize * page?.Scale.X).GetValueOrDefault(),
                GridSpacingY = (designManager.GridSize * page?.Scale.Y).GetValueOrDefault(),

                RulersVisible = designManager.RulersVisible,
                RulerUnitType = designManager.RulerUnitType,
            };
        }

        private void OnModeChanged(ApplicationMode prevMode, ApplicationMode newMode)
        {
            // Stops the previous handler first and passes it the new mode; None has no handler to
            // stop.
            if (prevMode != ApplicationMode.None)
                AppModeHandlers[prevMode].OnStop(newMode);

            if (MainWindow != null)
            {
                MainWindow.OnModeChanged(prevMode, newMode);
                MainWindow.Invalidate();
            }

            // Design mode always runs without an input method. Other modes take the type from
            // settings and rebuild the method only when it differs.
            if (newMode == ApplicationMode.Design)
                InputType = InputMethodType.None;
            else
            {
                var imt = _appMngr.SettingsCache.InputMethodType; // reloads if out of date
                if (InputType != imt)
                    InputType = imt;

            }

            // The new handler starts only after the input method is settled. The method is then
            // reset, and the UI is notified last.
            CurrentModeHandler.OnStart(prevMode);
            _inputMethod?.Reset();
            _appMngr.AppUI.OnModeChanged(this, prevMode, newMode);
        }
    }
}
