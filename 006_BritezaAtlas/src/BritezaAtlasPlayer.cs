/*
 * Loads a project from a stream and runs it as an interactive player, bridging host-supplied
 * services (renderer, delegate, sound, fonts, and others) into the engine's static service
 * registrations. The constructor calls Setup, which does process-wide engine initialisation once
 * and re-registers per-player services every time through Recycle. OpenProject builds a window
 * host and main window, hooks their callbacks and opens the first page; input, size, idle and draw
 * calls are then forwarded to that host. An accessibility list is cached in _atlasScreenModel,
 * cleared by the host or by SetSize, and rebuilt lazily by BuildAccessibilityModel or HitTest.
 * CleanupPlayer tears down one project, while Dispose also clears the static registrations.
 */
using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Client.Classes;
using PelteMex.Core;
using PelteMex.Rubicon;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Interfaces;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using RubiconInterface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Internal.DataModel;
using Briteza.Atlas.Internal.Extensions;
using Briteza.Atlas.Types;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace Briteza.Atlas
{
    public sealed class BritezaAtlasPlayer : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and kept across OpenProject/CloseProject cycles, unlike
        /// the per-project fields below; its AppUI events are subscribed per project and
        /// unsubscribed in CleanupPlayer.
        /// </summary>
        private readonly BritezaAtlasAppMngr _appManager;
        private IBritezaAtlasPlayerDelegate _playerDelegate;
        private IBritezaAtlasRenderer _renderer;
        private IBritezaAtlasVideoPlayerService _videoPlayerService;
        private IBritezaAtlasTextCaretService _textCaretService;
        private IBritezaAtlasMousePointerService _mousePointerService;
        private IBritezaAtlasNotificationService _notificationService;

        /// <summary>
        /// These three are set by OpenProject and nulled by CleanupPlayer, so a null here means no
        /// project is open.
        /// </summary>
        private BritezaAtlasMainWindowHost _mainWindowHost;
        private MpsManager _project;
        private MainWindow _mainWindow;

        /// <summary>
        /// Remembered so that a project opened after SetSize still gets the last size; it stays 0x0
        /// if SetSize was never called.
        /// </summary>
        private Size _mainWindowSize;
        /// <summary>
        /// Flags from the host's most recent ClearScreenModel call, applied on the next rebuild of
        /// the accessibility list.
        /// </summary>
        private ScreenModelFlags _screenModelFlags;

        public Action Focused;

        private bool _isDisposed;
        /// <summary>
        /// Static, so it is shared by every player instance and makes the one-time part of Setup
        /// run only once.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Cached accessibility items; an empty list means stale, and the next
        /// BuildAccessibilityModel or HitTest rebuilds it.
        /// </summary>
        private readonly List<BritezaAtlasAccessibilityItem> _atlasScreenModel = new List<BritezaAtlasAccessibilityItem>();

        public BritezaAtlasPlayer(IBritezaAtlasPlayerDelegate playerDelegate,
            IBritezaAtlasRenderer renderer,
            IBritezaAtlasVideoPlayerService videoPlayerService,
            IBritezaAtlasPredictionService predictionService,
            IBritezaAtlasLanguageModel languageModel,
            IBritezaAtlasTranslationService translationService,
            IBritezaAtlasOnScreenKeyboardController onScreenKeyboardController,
            IBritezaAtlasTextCaretService textCaretService,
            IBritezaAtlasMousePointerService mousePointerService,
            IBritezaAtlasSoundManager soundManager,
            IBritezaAtlasSettings settings,
            IBritezaAtlasFontService fontService,
            IBritezaAtlasLauncherService launcherService,
            IBritezaAtlasNotificationService notificationService,
            IBritezaAtlasLogger logger)
        {
            // Setup works from the parameters rather than the fields, so it can run before the
            // fields are assigned; each new player re-registers the static services, replacing
            // those of any earlier player.
            Setup(playerDelegate, renderer, videoPlayerService, onScreenKeyboardController, notificationService, translationService, fontService, launcherService);
            _playerDelegate = playerDelegate;
            _renderer = renderer;
            _videoPlayerService = videoPlayerService;
            _textCaretService = textCaretService;
            _mousePointerService = mousePointerService;
            _notificationService = notificationService;
            _appManager = new BritezaAtlasAppMngr(soundManager,
                predictionService,
                languageModel,
                settings,
                notificationService,
                logger);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event Action ExitPlayerRequested;
        public event Action ExitLibraryRequested;

        /// <summary>
        /// Runs in a fixed order: tear down any previous project, open the stream, build the host
        /// and window, wire callbacks, then open the first page and request a redraw.
        /// </summary>
        public void OpenProject(Stream projectStream)
        {
            // Calling OpenProject while a project is open replaces it, because the old window,
            // project and host are released here first.
            CleanupPlayer();

            _project = new MpsManager();
            // If opening fails, it throws before any window is created.
            if (!_project.Open(projectStream, FileAccess.ReadWrite))
            {
                throw new NotSupportedException("Could not load the specified project");
            }

            // ClearScreenModel and SuspendAccessMethod are handed to the host as callbacks, so the
            // host can invalidate the cached accessibility list and suspend the delegate's input
            // method.
            _mainWindowHost = new BritezaAtlasMainWindowHost(new BritezaAtlasTextMeasurementService(_renderer), ClearScreenModel, SuspendAccessMethod, _project, _appManager, new OpenPageManager(_project));
            _mainWindowHost.CreateMainWindow(new MpsContext(_project, _appManager.ScriptEngine, null),
                _mainWindowHost.TextMeasurementService, new BritezaAtlasAtomCommander(_mainWindowHost), default);
            // OneSwitch is not one of the three input types IgnoreMouseInput drops, so mouse
            // events are forwarded while this setting holds.
            _mainWindowHost.InputType = InputMethodType.OneSwitch;
            // Applies the size stored by SetSize, which may have been called before any project
            // existed.
            _mainWindowHost.OnSizeChange(_mainWindowSize);
            // These host callbacks are set to null again in CleanupPlayer before the host is
            // disposed.
            _mainWindowHost.RedrawNeeded = RedrawNeeded;
            _mainWindowHost.RedrawNow = RedrawNow;
            _mainWindowHost.CursorChangedChanged = OnCursorChanged;
            _mainWindowHost.Focused = HandleFocused;

            _mainWindow = _mainWindowHost.MainWindow;
            _mainWindow.FitCurrentPage();
            _mainWindow.OnExecuteSelectionEvent += OnExecuteSelectionEvent;
            // _appManager outlives the project, so these handlers must be removed in
            // CleanupPlayer; otherwise each reopen would add another pair.
            _appManager.AppUI.OnExitApp += OnExitApp;
            _appManager.AppUI.OnTryExitRun += OnExitRun;

            _appManager.CurrentWindow = _mainWindowHost;

            var startPage = _project.FindFirstPage(true);
            if (startPage == null)
            {
                throw new NotSupportedException("Couldn't find any valid pages in the project");
            }

            // A failure to find or open a start page throws, but the window and project created
            // above stay in place until the next CleanupPlayer from OpenProject, CloseProject or
            // Dispose.
            if (_mainWindow.PageOpen(startPage.RecordID) == null)
            {
                throw new NotSupportedException("Couldn't open the page");
            }

            RedrawNeeded();
        }

        /// <summary>
        /// Returns null when no project is open or no renderer is set.
        /// </summary>
        public byte[] GetScreenshot(float dpi)
        {
            return _mainWindowHost == null ? null : _renderer?.GetScreenshot(_mainWindowHost, dpi);
        }

        /// <summary>
        /// Does nothing if no project is open. Otherwise it closes modals, leaves the current page,
        /// stops sounds and scripts, saves persistent variables before resetting variables, then
        /// reopens the first page; unlike OpenProject, a missing start page is tolerated silently.
        /// </summary>
        public void RestartProject()
        {
            if (_mainWindow == null || _project == null)
                return;

            _mainWindow.CloseAllModals();
            _mainWindow.ChangePage(null, true);
            HaltAllSounds();
            _mainWindow.ProjectContext?.StopAll();
            _mainWindow.ProjectContext?.SaveAllPersistentVariables();
            _project.RootProject?.ResetAllVariables(false);
            var startPage = _project.FindFirstPage(true);
            if (startPage != null)
            {
                _mainWindow.PageOpen(startPage.RecordID);
            }
        }

        public void CloseProject()
        {
            CleanupPlayer();
        }

        /// <summary>
        /// Swaps the platform services while keeping the open project; the notification service
        /// given to the constructor is reused because none is passed in here.
        /// </summary>
        public void RecycleWith(IBritezaAtlasPlayerDelegate playerDelegate,
            IBritezaAtlasRenderer renderer,
            IBritezaAtlasVideoPlayerService videoPlayerService,
            IBritezaAtlasOnScreenKeyboardController onScreenKeyboardController,
            IBritezaAtlasTextCaretService textCaretService,
            IBritezaAtlasMousePointerService mousePointerService,
            IBritezaAtlasTranslationService translationService,
            IBritezaAtlasFontService fontService,
            IBritezaAtlasLauncherService launcherService)
        {
            // Only re-registers the per-player static services; the one-time initialisation in
            // Setup is not repeated.
            Recycle(playerDelegate, renderer, videoPlayerService, onScreenKeyboardController, _notificationService, translationService, fontService, launcherService);

            _playerDelegate = playerDelegate;
            _renderer = renderer;
            _videoPlayerService = videoPlayerService;
            _textCaretService = textCaretService;
            _mousePointerService = mousePointerService;

            _mainWindow.Invalidate();
        }

        /// <summary>
        /// Reports 0x0 when no project or page is open.
        /// </summary>
        public BritezaAtlasSize GetCurrentPageSize()
        {
            if (_mainWindow?.CurrentPage == null)
                return new BritezaAtlasSize(0, 0);

            var size = _mainWindow.CurrentPage.Size;
            return new BritezaAtlasSize(size.Width, size.Height);
        }

        /// <summary>
        /// Returns whether the host changed anything during idle, but reports false while
        /// IsModalAndContextPaused holds, even if the host modified something.
        /// </summary>
        public bool OnIdle()
        {
            var modified = _mainWindowHost?.OnIdle() ?? false;
            return IsModalAndContextPaused() ? false : modified;
        }

        /// <summary>
        /// The size is stored even when no host exists, so it is applied by the next OpenProject.
        /// </summary>
        public void SetSize(BritezaAtlasSize size)
        {
            var drawingSize = size.ToSystemDrawingSize();

            _mainWindowSize = drawingSize;
            _mainWindowHost?.OnSizeChange(drawingSize);
            _atlasScreenModel.Clear(); // invalidate the accessibility model
        }

        public void OnFocus(bool focus)
        {
            _mainWindowHost?.OnFocus(focus);
        }

        public void OnMouseDown(BritezaAtlasMouseEventArgs mouseEventArgs)
        {
            if (IgnoreMouseInput())
                return;

            // The platform mouse args are converted to the engine's type before the host's input
            // handler sees them.
            _mainWindowHost?.InputHandler.OnMouseDown(mouseEventArgs.ToPelteMexMouseEventArgs());
        }

        public void OnMouseUp(BritezaAtlasMouseEventArgs mouseEventArgs)
        {
            if (IgnoreMouseInput())
                return;

            _mainWindowHost?.InputHandler.OnMouseUp(mouseEventArgs.ToPelteMexMouseEventArgs());
        }

        public void OnMouseMoved(BritezaAtlasMouseEventArgs mouseEventArgs)
        {
            if (IgnoreMouseInput())
                return;

            _mainWindowHost?.InputHandler.OnMouseMove(mouseEventArgs.ToPelteMexMouseEventArgs());
        }

        public void OnKeyDown(int keyCode, bool alt, bool ctrl, bool shift)
        {
            // The integer key code is cast straight to Keys and used as both key code and key
            // data, with the modifiers passed as separate flags rather than combined into the key
            // data.
            _mainWindowHost.InputHandler?.OnKeyDown(new KeyEventArgs((Keys)keyCode, (Keys)keyCode, (Keys)0, 0, ctrl, alt, shift));
        }

        public void OnKeyUp(int keyCode, bool alt, bool ctrl, bool shift)
        {
            _mainWindowHost.InputHandler?.OnKeyUp(new KeyEventArgs((Keys)keyCode, (Keys)keyCode, (Keys)0, 0, ctrl, alt, shift));
        }

        /// <summary>
        /// Only characters at or above the space character (0x20) are forwarded; control characters
        /// such as carriage return (13) or backspace (8) are dropped. Key and Code start empty, and
        /// only Key is filled.
        /// </summary>
        public void OnKeyPressed(char key)
        {
            var keyboardEvent = new KeyboardEvent()
            {
                Key = "",
                Code = ""
            };

            if (key >= ' ')
            {
                keyboardEvent.Key = key.ToString();
                var keysEvent = keyboardEvent.ToKeyPressEventArgs();
                // ToKeyPressEventArgs may yield null; the property pattern passes on only a
                // non-null result.
                if (keysEvent is { } e)
                {
                    _mainWindowHost.InputHandler?.OnKeyPress(e);
                }
            }
        }

        public void Draw(IBritezaAtlasDC dc)
        {
            // The cached accessibility list is passed as it stands, empty or not; drawing does not
            // rebuild it.
            _renderer?.Draw(dc, _mainWindowHost, _atlasScreenModel, _videoPlayerService, _textCaretService);
        }

        /// <summary>
        /// Appends to the caller's list either the freshly built items or the cached ones, so each
        /// item is added once per call.
        /// </summary>
        public void BuildAccessibilityModel(List<BritezaAtlasAccessibilityItem> model, bool grouped)
        {
            MaybeBuildAccessibilityModel(item =>
            {
                model.Add(item);
            });
        }

        /// <summary>
        /// Returns the first item whose bounds contain the point and whose Tag is an Atom that also
        /// contains the screen point; items without an Atom tag never match. Later matches are
        /// ignored, and null comes back if none match.
        /// </summary>
        public BritezaAtlasAccessibilityItem HitTest(BritezaAtlasPoint point)
        {
            BritezaAtlasAccessibilityItem hitItem = null;

            MaybeBuildAccessibilityModel(item =>
            {
                if (hitItem == null)
                {
                    if (item.Bounds.Contains(point))
                    {
                        if (item.Tag is Atom atomItem && atomItem.ContainsScreenPoint(point.ToSystemDrawingPoint()))
                        {
                            hitItem = item;
                            // Set on the cached item itself, so the hit point stays on the entry
                            // in _atlasScreenModel until the list is cleared.
                            hitItem.LastHitPoint = point;
                        }
                    }
                }
            });

            return hitItem;
        }

        public void HaltAllSounds()
        {
            // Only the BritezaAtlasSoundManager implementation is stopped. Any other sound manager
            // is left alone.
            if (!(_appManager?.SoundManager is BritezaAtlasSoundManager soundManager))
            {
                return;
            }

            soundManager.EndAudioRecording();
            soundManager.HaltAndCallbackAllSounds();
        }

        /// <summary>
        /// Called by the host: it drops the cache, stores the flags for the next rebuild and tells
        /// the delegate the model changed.
        /// </summary>
        private void ClearScreenModel(ScreenModelFlags flags)
        {
            _atlasScreenModel.Clear();
            _screenModelFlags = flags;
            _playerDelegate?.ScreenModelChanged();
        }

        private void SuspendAccessMethod(bool suspend, bool rebuild)
        {
            _playerDelegate?.SuspendInputMethod(suspend, rebuild);
        }

        /// <summary>
        /// Builds the cache only when it is empty, reporting each new item through addItemAction;
        /// otherwise it replays the cached items. With no main window nothing is added, so the
        /// cache stays empty and every later call tries to build it again.
        /// </summary>
        private void MaybeBuildAccessibilityModel(Action<BritezaAtlasAccessibilityItem> addItemAction = null)
        {
            if (_atlasScreenModel.Count == 0)
            {
                var flat = new List<IScreenModelItem>();
                var grouped = new List<Atom>();
                _mainWindow?.AddToScreenModel(_mainWindow, flat, grouped, Capability.Actions, _screenModelFlags, null);
                foreach (var kvp in flat)
                {
                    // Vertical scroll bars are left out; any other item, including a scroll bar
                    // without the Vertical style, is kept.
                    if(!(kvp.TargetAtom is DvScrollBar scrollBar) || !scrollBar.Style.HasFlag(DvScrollBar.ScrollStyle.Vertical))
                    {
                        var item = new BritezaAtlasAccessibilityItem(kvp.ExternalId, kvp.BoundingBox.ToBritezaAtlasRect(), kvp.TargetAtom);
                        _atlasScreenModel.Add(item);
                        addItemAction?.Invoke(item);
                    }
                }

                // An extra cancel-drag item is added only when the HandleDrag flag is set and the
                // cached settings, not the host's InputType, say TouchControl.
                if (_screenModelFlags.HasFlag(ScreenModelFlags.HandleDrag) && _appManager?.SettingsCache?.InputMethodType == InputMethodType.TouchControl)
                {
                    BritezaAtlasAccessibilityItem item = new BritezaAtlasCancelDragAccessibilityItem(_mainWindow);
                    _atlasScreenModel.Add(item);
                    addItemAction?.Invoke(item);
                }
            }
            else if (addItemAction != null)
            {
                foreach (var item in _atlasScreenModel)
                {
                    addItemAction(item);
                }
            }
        }

        private bool IgnoreMouseInput()
        {
            // we don't draw the extra input windows
            // we also don't handle mouse events here
            // since they will depend on the BritezaAtlasInputProviding to fake them as appropriate
            if (_mainWindowHost != null)
            {
                // Only these three input types drop mouse events; every other type, including
                // OneSwitch and TouchControl, lets them through.
                if (_mainWindowHost.InputType == InputMethodType.DirectHighlight ||
                    _mainWindowHost.InputType == InputMethodType.Scanning ||
                    _mainWindowHost.InputType == InputMethodType.Joystick)
                {
                    return true;
                }
            }

            return false;
        }

        private void RedrawNeeded()
        {
            // RedrawNeeded passes false and RedrawNow passes true, both with the host's invalidate
            // rectangle. With no delegate, the rectangle is not computed because the
            // null-conditional skips evaluating the arguments.
            _playerDelegate?.InvalidateDrawing(false, _mainWindowHost.GetInvalidateRect().ToBritezaAtlasRect());
        }

        private void RedrawNow()
        {
            _playerDelegate?.InvalidateDrawing(true, _mainWindowHost.GetInvalidateRect().ToBritezaAtlasRect());
        }

        private void OnCursorChanged(AtomCursor cursor)
        {
            _mousePointerService?.OnMousePointerChanged(cursor.ToBritezaAtlasMousePointer());
        }

        private void OnExecuteSelectionEvent(object sender, EventArgs e)
        {
            _playerDelegate?.ItemSelected();
        }

        /// <summary>
        /// Forwards the host's focus notification to the public Focused field, which callers can
        /// assign or replace.
        /// </summary>
        private void HandleFocused()
        {
            Focused?.Invoke();
        }

        /// <summary>
        /// True only when the top modal is a Page waiting for a dialog result and every script
        /// context has no interrupt and is waiting or sleeping. All over an empty context list is
        /// true, so a pending modal with no contexts counts as paused.
        /// </summary>
        private bool IsModalAndContextPaused()
        {
            var modalPage = _mainWindow?.TopOfModalStack as Page;
            if (modalPage != null && modalPage.PendingDialogResult)
            {
                return _mainWindow.ProjectContext.All(c => c.InterruptType == AseInterruptType.None && c.IsWaitingOrSleeping);
            }
            return false;
        }

        /// <summary>
        /// A call with disposing false returns at once, and a second Dispose does nothing because
        /// of _isDisposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing || _isDisposed)
                return;

            // The delegate is cleared before teardown, so any delegate callback reached during
            // CleanupPlayer is skipped.
            _playerDelegate = null;
            CleanupPlayer();
            // Clears the static registrations made by Recycle; _initialized stays true, so a later
            // player skips the one-time setup and only re-registers through Recycle.
            BritezaAtlasImageFactory.Setup(null, null);
            BritezaAtlasVideoPlayerCommander.Setup(null, null);
            ThumbnailGeneratorFactory.Register(null);
            BritezaAtlasFontService.SetInstance(null);
            CultureFontService.SetInstance(null);
            TranslationService.SetInstance(null);
            LauncherService.SetInstance(null);
            SupportedActionService.SetInstance(null);
            _isDisposed = true;
        }

        /// <summary>
        /// The window is unsubscribed, shut down and disposed before the project is closed, and the
        /// host's callbacks are nulled before it is disposed. Each step checks for null, so a
        /// repeat call only resets the mouse pointer again.
        /// </summary>
        private void CleanupPlayer()
        {
            if (_mainWindow != null)
            {
                _mainWindow.OnExecuteSelectionEvent -= OnExecuteSelectionEvent;
                _mainWindow.Shutdown();
                _mainWindow.Dispose();
                _mainWindow = null;
            }

            if (_project != null)
            {
                _project.Close();
                _project = null;
            }

            if (_mainWindowHost != null)
            {
                _mainWindowHost.RedrawNeeded = null;
                _mainWindowHost.RedrawNow = null;
                _mainWindowHost.CursorChangedChanged = null;
                _mainWindowHost.Focused = null;
                
                _mainWindowHost.Dispose();
                _mainWindowHost = null;
            }

            if (_appManager != null)
            {
                _appManager.AppUI.OnExitApp -= OnExitApp;
                _appManager.AppUI.OnTryExitRun -= OnExitRun;
            }

            if (_mousePointerService != null)
            {
                // The pointer is reset to the arrow. The service is kept, so the next project
                // opened forwards its cursor changes too.
                _mousePointerService.OnMousePointerChanged(BritezaAtlasMousePointer.Arrow);
            }
        }

        /// <summary>
        /// await Task.Yield() lets the AppUI raise finish first, and ExitLibraryRequested is then
        /// raised from a continuation.
        /// </summary>
        private async void OnExitApp(bool value)
        {
            await Task.Yield();
            ExitLibraryRequested?.Invoke();
        }

        private async void OnExitRun()
        {
            // Same deferral as OnExitApp, raising ExitPlayerRequested after the AppUI call has
            // returned.
            await Task.Yield();
            ExitPlayerRequested?.Invoke();
        }

        /// <summary>
        /// Recycle runs on every call; everything after the _initialized check runs only on the
        /// first call for the type.
        /// </summary>
        private static void Setup(IBritezaAtlasPlayerDelegate playerDelegate,
            IBritezaAtlasRenderer renderer,
            IBritezaAtlasVideoPlayerService videoPlayerService,
            IBritezaAtlasOnScreenKeyboardController onScreenKeyboardController,
            IBritezaAtlasNotificationService notificationService,
            IBritezaAtlasTranslationService translationService,
            IBritezaAtlasFontService fontService,
            IBritezaAtlasLauncherService launcherService)
        {
            Recycle(playerDelegate, renderer, videoPlayerService, onScreenKeyboardController, notificationService, translationService, fontService, launcherService);
            if (_initialized)
                return;

            InterfaceSetup.Initialize(true, null);
            // The factory creates a new video commander for each host and atom pair that needs
            // one.
            MediaPlayerFactory.SetCreator((host, atom) => new BritezaAtlasVideoPlayerCommander(host, atom));

            // The lambdas capture these trackers, so the engine reads their current position,
            // buttons and modifier keys on each query.
            var mouseStateTracker = new MouseStateTracker();
            MouseState.SetMousePositionGetter(() => mouseStateTracker.Position);
            MouseState.SetMouseButtonsGetter(() => mouseStateTracker.MouseButtons);

            var keyboardStateTracker = new KeyboardStateTracker();
            KeyState.SetModiferKeysGetting(() => keyboardStateTracker.ModifierKeys);

            ImageFactory.SupportsImageUpscaling = true;
            ImageFactory.SupportsSvgFactory = true;
            ImageFactory.Register<BritezaAtlasImageFactory>();
            MoveItem.InvalidateOnMove = true;

            RubiconCallbackBuilder.SetInstance(new BritezaAtlasCallbackFactory());
            ScriptAtomPrinterFactory.Register(() => new BritezaAtlasScriptAtomPrinter());

            _initialized = true;
        }

        /// <summary>
        /// Re-registers per-player services in static holders, so the most recent caller among
        /// players wins. The thumbnail generator gets its own text measurement service built over
        /// the given renderer.
        /// </summary>
        private static void Recycle(IBritezaAtlasPlayerDelegate playerDelegate,
            IBritezaAtlasRenderer renderer,
            IBritezaAtlasVideoPlayerService videoPlayerService,
            IBritezaAtlasOnScreenKeyboardController onScreenKeyboardController,
            IBritezaAtlasNotificationService notificationService,
            IBritezaAtlasTranslationService translationService,
            IBritezaAtlasFontService fontService,
            IBritezaAtlasLauncherService launcherService)
        {
            BritezaAtlasImageFactory.Setup(playerDelegate, renderer);
            BritezaAtlasVideoPlayerCommander.Setup(videoPlayerService, notificationService);
            BritezaAtlasOnScreenKeyboardController.Setup(onScreenKeyboardController);

            ThumbnailGeneratorFactory.Register(new ThumbnailGenerator(new BritezaAtlasThumbnailGeneratorService(),
                new RenderDataGenerator(new BritezaAtlasTextMeasurementService(renderer))));

            BritezaAtlasFontService.SetInstance(fontService);
            CultureFontService.SetInstance(fontService);

            TranslationService.SetInstance(new BritezaAtlasTranslationService(translationService));
            LauncherService.SetInstance(new BritezaAtlasLauncherService(launcherService));

            SupportedActionService.SetInstance(new BritezaAtlasSupportedActionService(notificationService));
        }
    }
}
