/*
 * Wraps an Atlas player obtained from the user's AtlasLibraryService as a view model. The
 * constructor builds the player with a Skia renderer and subscribes to its focus and exit events.
 * The presenter then forwards drawing, sizing, focus, mouse, key and idle calls straight to the
 * player. In return, the player calls back through the delegate members to invalidate drawing,
 * report page changes, signal selection and restart. Accessibility items reported by the player
 * are wrapped in SnapAtlasAccessible so access methods can highlight, sharpen, cue and select
 * them, either as a flat list or as one scan group configured from the page set. Page-change
 * notifications stay suppressed until SuspendScreenModelChanges is cleared, and disposal suspends
 * them again before detaching events and handing the player back to the library service.
 */
namespace Snap.Core.ViewModels.Atlas
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using SkiaSharp;
    using Snap.Core.Atlas.Interfaces;
    using Snap.Core.Atlas.Services;
    using Snap.Core.Common;
    using Snap.Core.EntityModel;
    using Snap.Core.Ioc;
    using Snap.Core.Locale;
    using Snap.Core.Services;
    using Snap.Core.Utilities;
    using Snap.Core.ViewModels.Content;
    using Briteza.Access;
    using Briteza.Atlas.Interfaces;
    using Briteza.Atlas.Skia;
    using Briteza.Atlas.Types;
    using Briteza.DataStructures;
    using Briteza.LanguageModel.Core;
    using BritezaAtlasAccessHighlightState = Briteza.Atlas.Types.BritezaAtlasAccessHighlightState;

    /// <summary>
    /// Acts as the player's delegate and also as an accessibility item and group. As an item it has
    /// empty bounds, is always Active, finishes cues at once and ignores highlights. As a group it
    /// supplies the player's own items through BuildAccessibilityModel.
    /// </summary>
    public class AtlasPlayerViewModel
    : SnapViewModelBase,
      IBritezaAtlasPlayerDelegate,
      IAccessibilityGroup,
      IAccessibilityItem,
      ILocalizable,
      IDisposable
    {
        /// <summary>
        /// Keeps AccessMethod in step with the user's AccessMethod in one direction only; the
        /// binding context built in the constructor applies it, which is why the AccessMethod
        /// setter can stay private.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AtlasPlayerViewModel, IUser> UserBindingDescription =
            new SimpleOneWayBindingDescription<AtlasPlayerViewModel, IUser>()
                .Add(vm => vm.AccessMethod, m => m.AccessMethod);

        private readonly ILanguageModel _languageModel;
        private readonly Action<AtlasPlayerViewModel> _onExitRequest;
        private readonly PageLayout _pageLayout;
        private readonly IBritezaAtlasPlayer _player;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<AtlasPlayerViewModel>>();
        private readonly Lazy<IAccessibilityCueService> _accessibilityCueService =
            new(() => CoreIoc.Provider.Resolve<IAccessibilityCueService>());
        /// <summary>
        /// Caches one SnapAtlasAccessible per Atlas item for hit testing. The table holds its keys
        /// weakly, so a wrapper lives only as long as its item is still referenced elsewhere, and
        /// repeated hits on the same item return the same wrapper.
        /// </summary>
        private readonly ConditionalWeakTable<BritezaAtlasAccessibilityItem, SnapAtlasAccessible> _reactiveAccessibilityItems =
            new();
        private readonly BritezaAtlasSkiaDC _skiaDC = new();
        private readonly IUser _user;

        private IAtlasPlayerPlatformService _platformService;
        private bool _screenChanging;
        /// <summary>
        /// Starts true, so ScreenModelChanged does nothing until a caller sets
        /// SuspendScreenModelChanges to false, which then raises one page change.
        /// </summary>
        private bool _suspendScreenModelChanges = true;
        private SimpleOneWayBindingContext<AtlasPlayerViewModel, IUser> _userBinding;

        public AtlasPlayerViewModel(IAtlasLibraryActivity activity,
                                    IUser user,
                                    ILanguageModel languageModel,
                                    PageLayout pageLayout,
                                    BritezaColor backgroundColor,
                                    bool usesCachePlayer,
                                    Action<AtlasPlayerViewModel> onExitRequest)
        {
            _user = user;
            _languageModel = languageModel;
            _pageLayout = pageLayout;
            _backgroundColor = backgroundColor;
            UsesCachePlayer = usesCachePlayer;

            _onExitRequest = onExitRequest;
            // Binds AccessMethod from the user before the player is created; Dispose(bool)
            // releases this context and sets the field to null.
            _userBinding = new SimpleOneWayBindingContext<AtlasPlayerViewModel, IUser>(this,
                                                                                       _user,
                                                                                       UserBindingDescription,
                                                                                       true);

            // PlatformService is still unset when the player is created here; assigning it later
            // recycles this same player with a fresh renderer and the new service.
            var atlasRender = new BritezaAtlasSkiaRenderer(new SnapAtlasVgRenderer());
            _player = _user.AtlasLibraryService.FactoryPlayer(this,
                                                              atlasRender,
                                                              PlatformService,
                                                              _languageModel,
                                                              activity,
                                                              UsesCachePlayer);
            // These three handlers are removed again in Dispose(bool); both exit events lead to
            // the same OnExitRequest callback.
            _player.Focused += HandleFocused;
            _player.ExitLibraryRequested += OnExitRequest;
            _player.ExitPlayerRequested += OnExitRequest;
        }

        /// <summary>
        /// Public delegate fields rather than events: HandleFocused raises OnFocused on the main
        /// thread, and InvalidateDrawing forwards the player's redraw requests to
        /// OnInvalidatedDrawing when it is set.
        /// </summary>
        public EventHandler OnFocused;
        public InvalidateDrawingDelegate OnInvalidatedDrawing;
        public bool UsesCachePlayer { get; }

        /// <summary>
        /// Gets or sets the value that indicates the background color of this activity.
        /// </summary>
        public BritezaColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (Equals(_backgroundColor, value))
                {
                    return;
                }

                _backgroundColor = value;
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }
        private BritezaColor _backgroundColor;

        public IAccessMethod AccessMethod
        {
            get => _accessMethod;
            private set
            {
                if (Equals(_accessMethod, value))
                {
                    return;
                }

                _accessMethod = value;
                RaisePropertyChanged(nameof(AccessMethod));
            }
        }
        private IAccessMethod _accessMethod;

        public bool SuspendScreenModelChanges
        {
            get => _suspendScreenModelChanges;
            set
            {
                if(_suspendScreenModelChanges == value)
                {
                    return;
                }
                _suspendScreenModelChanges = value;
                RaisePropertyChanged(nameof(SuspendScreenModelChanges));
                // Only the change to false triggers a notification, and changes dropped while
                // suspended are not queued, so resuming announces exactly one page change.
                if(!_suspendScreenModelChanges)
                {
                    ScreenModelChanged();
                }
            }
        }

        public IAtlasPlayerPlatformService PlatformService
        {
            get => _platformService;
            // Each new service recycles the existing player, passing this view model as delegate,
            // a new Skia renderer, the service and the language model; assigning an equal service
            // is ignored by the Equals check above.
            set
            {
                if (Equals(_platformService, value))
                {
                    return;
                }

                _platformService = value;
                RaisePropertyChanged(nameof(PlatformService));
                _user.AtlasLibraryService.RecyclePlayer(
                    _player,
                    this,
                    new BritezaAtlasSkiaRenderer(new SnapAtlasVgRenderer()),
                    _platformService,
                    _languageModel
                );
            }
        }
        
        /// <summary>
        /// Extra items appended after the player's own items when the accessibility model is built,
        /// inside the scan group when grouped and directly in the model otherwise.
        /// </summary>
        public IEnumerable<IAccessibilityItem> AdditionalAccessibilityItems
        {
            get => _additionalAccessibilityItems;
            set
            {
                if (Equals(_additionalAccessibilityItems, value))
                {
                    return;
                }

                _additionalAccessibilityItems = value;
                RaisePropertyChanged(nameof(AdditionalAccessibilityItems));
            }
        }
        private IEnumerable<IAccessibilityItem> _additionalAccessibilityItems;

        #region ViewModelBase Overrides

        /// <inheritdoc />
        public void BuildAccessibilityModel(List<IAccessibilityItem> model,
                                            bool grouped)
        {
            // Asks the player for its items, then wraps each one in a new SnapAtlasAccessible
            // sharing the user's settings and the current platform sharpener and coordinate
            // mapper; these wrappers are created fresh on every build and do not come from the
            // hit-test cache.
            var items = new List<BritezaAtlasAccessibilityItem>();
            _player.BuildAccessibilityModel(items, grouped);

            List<IAccessibilityItem> group = null;

            foreach (var item in items)
            {
                var reactive = new SnapAtlasAccessible(item,
                                                       _user.Settings,
                                                       PlatformService.Sharpener,
                                                       PlatformService.AccessCoordinateMapper);
                // The group list is created lazily on the first item, so group stays null when the
                // player reports no items.
                if (grouped)
                {
                    group ??= new List<IAccessibilityItem>();
                    group.Add(reactive);
                }
                else
                {
                    model.Add(reactive);
                }
            }

            // A non-empty group becomes one GridElementScanGroup whose scan order, stay-inside
            // rule, audio cue text or recording and passthrough come from the page set for this
            // page type. If the player reported no items, the extras are added flat instead; for
            // example, grouped with zero player items and two additional items adds those two
            // items directly to model.
            if (grouped && group != null)
            {
                var pageType = _pageLayout.Page.PageType;
                var pageSet = _pageLayout.Page.PageSet;
                if (AdditionalAccessibilityItems != null)
                {
                    group.AddRange(AdditionalAccessibilityItems);
                }

                model.Add(new GridElementScanGroup(group,
                                                   pageSet.GetCustomScanOrder(pageType),
                                                   pageSet.GetScanGroupStayInside(pageType),
                                                   pageSet.GetScanGroupAudioCueText(pageType),
                                                   pageSet.GetScanGroupAudioCueRecording(pageType),
                                                   pageSet.GetScanGroupUseAudioCueRecording(pageType),
                                                   _pageLayout.GetPageSetScanGroupPassthrough()));
            }
            else if (AdditionalAccessibilityItems != null)
            {
                model.AddRange(AdditionalAccessibilityItems);
            }
        }

        #region IAccessibilityItem Members
        /// <inheritdoc />
        public BritezaAccessRect AccessibilityBounds => new();

        /// <inheritdoc />
        public AccessibilityState AccessibilityState => AccessibilityState.Active;

        /// <inheritdoc />
        public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished) => finished?.Invoke();

        /// <inheritdoc />
        public void AccessibilityHighlight(HighlightInfo highlightInfo)
        {
            // Not supported yet
        }
        #endregion IAccessibilityItem Members

        #region IDisposable Members

        /// <summary>
        /// Runs the cleanup in Dispose(bool) and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members
        #endregion ViewModelBase Overrides

        #region ILocalizable
        /// <summary>
        /// Localize the View Model.
        /// </summary>
        public void Localize()
        {
            // The player handles its own localization.
        }
        #endregion ILocalizable

        #region IBritezaAtlasPlayerDelegate

        /// <inheritdoc />
        public void InvalidateDrawing(bool drawNow, BritezaAtlasRect rect) => OnInvalidatedDrawing?.Invoke(drawNow, rect);

        /// <inheritdoc />
        public void ScreenModelChanged()
        {
            // _screenChanging blocks re-entry until the queued PageChangeEnded has run, so several
            // changes in quick succession give access methods a single Started/Ended pair; while
            // suspended, changes are dropped rather than queued.
            if (_screenChanging || SuspendScreenModelChanges)
            {
                return;
            }

            _screenChanging = true;
            // Access methods learn that the page change started synchronously, before this method
            // returns.
            AccessMethod?.OnScreenModelNotification(ScreenModelNotification.PageChangeStarted, null);

            // The end is queued from a worker thread onto the main thread, so access methods get
            // PageChangeStarted now and PageChangeEnded after the current main-thread work. Failures in the
            // callback are logged by FireAndForget, not thrown.
            Task.Run(() =>
            {
                CoreIoc.Provider.Resolve<IMainThreadAsyncDispatcher>()
                       .ExecuteOnMainThreadAsync(() =>
                           {
                               AccessMethod?.OnScreenModelNotification(ScreenModelNotification.PageChangeEnded, null);
                               // Cleared only on the main thread after PageChangeEnded has been
                               // sent, which reopens ScreenModelChanged for the next change.
                               _screenChanging = false;
                           })
                       .FireAndForget(_logger);
            });
        }

        /// <inheritdoc />
        public void SuspendInputMethod(bool suspend, bool rebuild)
        {
            // Note: if resuming, and we have pending rebuild request, initiate a rebuild's notification that triggers re-scanning
            if (!suspend & rebuild)
            {
                // Suspending, or resuming without a rebuild, does nothing here; the notification
                // still respects SuspendScreenModelChanges and any change already in progress.
                ScreenModelChanged();
            }
        }

        /// <inheritdoc />
        public void ItemSelected()
        {
            // A null user or null settings yields null, which the ?? below treats as false, so no
            // sound is played.
            var selectionFeebackSound = _user?.Settings?.GetSelectionFeedbackSound();
            if (selectionFeebackSound ?? false)
            {
                _accessibilityCueService.Value
                                        .PlayAccessibilitySelectionSound();
            }
        }

        /// <inheritdoc />
        public IBritezaAtlasImage FactoryBitmap(byte[] data) => new BritezaAtlasSkiaBitmap(data);

        /// <inheritdoc />
        public BritezaSize GetCurrentPageSize()
        {
            // Converts the player's size into a BritezaSize by copying width and height.
            var size = _player.GetCurrentPageSize();
            return new BritezaSize(size.Width, size.Height);
        }

        /// <inheritdoc ICref="IBritezaAtlasPlayerDelegate.RestartActivity"/>
        public void RestartActivity()
        {
            _player.RestartProject();
        }
        #endregion IBritezaAtlasPlayerDelegate

        #region Presenter Support Operations
        /// <summary>
        /// Draws the player on a Skia view.
        /// </summary>
        /// <param name="canvas">The <see cref="SKCanvas"/> of the Skia view.</param>
        /// <param name="dpi">The DPI of the Skia view.</param>
        public void Draw(SKCanvas canvas,
                         float dpi)
        {
            // One device context is reused for every frame; canvas and DPI are replaced before
            // each draw so the player always draws on the canvas and scale passed in this call.
            _skiaDC.Canvas = canvas;
            _skiaDC.Dpi = dpi;
            _player.Draw(_skiaDC);
        }

        /// <summary>
        /// Sets the size of the composition view size.
        /// </summary>
        /// <param name="size">The view size.</param>
        public void SetSize(BritezaAtlasSize size)
        {
            _player.SetSize(size);
        }

        /// <summary>
        /// Notify the player whether its composition view has focus or not.
        /// </summary>
        /// <param name="focus">True to indicate it has focus otherwire False.</param>
        public void OnFocus(bool focus)
        {
            _player.OnFocus(focus);
        }

        /// <summary>
        /// Notify player of mouse down event.
        /// </summary>
        /// <param name="args">The mouse args.</param>
        public void OnMouseDown(BritezaAtlasMouseEventArgs args)
        {
            _player.OnMouseDown(args);
        }

        /// <summary>
        /// Notify player of mouse up event.
        /// </summary>
        /// <param name="args">The mouse args.</param>
        public void OnMouseUp(BritezaAtlasMouseEventArgs args)
        {
            _player.OnMouseUp(args);
        }

        /// <summary>
        /// Notify player of mouse moves.
        /// </summary>
        /// <param name="args">The mouse args.</param>
        public void OnMouseMoved(BritezaAtlasMouseEventArgs args)
        {
            _player.OnMouseMoved(args);
        }

        /// <summary>
        /// Notify player of a key being pressed down.
        /// </summary>
        /// <param name="keyCode">The key code of the key pressed.</param>
        /// <param name="alt">True to indicate ALT modifier else False.</param>
        /// <param name="ctrl">True to indicate CTRL modifier else False.</param>
        /// <param name="shift">True to indicate SHIFT modifier else False.</param>
        public void OnKeyDown(int keyCode,
                              bool alt,
                              bool ctrl,
                              bool shift)
        {
            _player.OnKeyDown(keyCode, alt, ctrl, shift);
        }

        /// <summary>
        /// Notify player of a key being released.
        /// </summary>
        /// <param name="keyCode">The key code of the key released.</param>
        /// <param name="alt">True to indicate ALT modifier else False.</param>
        /// <param name="ctrl">True to indicate CTRL modifier else False.</param>
        /// <param name="shift">True to indicate SHIFT modifier else False.</param>
        public void OnKeyUp(int keyCode,
                            bool alt,
                            bool ctrl,
                            bool shift)
        {
            _player.OnKeyUp(keyCode, alt, ctrl, shift);
        }

        /// <summary>
        /// Notify player of a key being pressed.
        /// </summary>
        /// <param name="character">The character of the key pressed.</param>
        public void OnKeyPressed(char character)
        {
            _player?.OnKeyPressed(character);
        }

        /// <summary>
        /// Notify player of an idle event.
        /// </summary>
        public bool OnIdle()
        {
            return _player.OnIdle();
        }

        /// <summary>
        /// Gets the IReactiveAccessible at a point.
        /// </summary>
        public IReactiveAccessible ReactiveAccessibleHitTest(BritezaPoint pt)
        {
            // Rounds to whole pixels using Math.Round's default banker's rounding: (10.5, 3.4)
            // becomes (10, 3), while 11.5 becomes 12.
            var atlasItem = _player.HitTest(new BritezaAtlasPoint((int)Math.Round(pt.X), (int)Math.Round(pt.Y)));
            // No item under the point returns null rather than a wrapper.
            if (atlasItem is null)
            {
                return null;
            }

            // Reuses the wrapper made for this item by an earlier hit; otherwise a new one is
            // created with the current PlatformService's sharpener and mapper and stored for later
            // hits.
            if (!_reactiveAccessibilityItems.TryGetValue(atlasItem, out var accessItem))
            {
                accessItem = new SnapAtlasAccessible(atlasItem,
                                                     _user.Settings,
                                                     PlatformService.Sharpener,
                                                     PlatformService.AccessCoordinateMapper);
                _reactiveAccessibilityItems.Add(atlasItem, accessItem);
            }
            return accessItem;
        }
        #endregion Presenter Support Operations

        #region Private Methods
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Suspended first so page-change notifications stop reaching AccessMethod during
                // teardown; setting the flag to true never triggers ScreenModelChanged.
                SuspendScreenModelChanges = true;
                _userBinding?.Dispose();
                _userBinding = null;
                _player.Focused -= HandleFocused;
                _player.ExitLibraryRequested -= OnExitRequest;
                _player.ExitPlayerRequested -= OnExitRequest;
                // The player goes back to the library service only after its events are detached,
                // so it can no longer reach this view model's focus and exit handlers.
                _user.AtlasLibraryService.DisposePlayer(_player);
            }
        }

        private void HandleFocused()
        {
            // OnFocused is raised through the main-thread dispatcher rather than on the thread
            // that raised the player's Focused event, and failures go to _logger instead of being
            // thrown.
            CoreIoc.Provider
                   .Resolve<IMainThreadAsyncDispatcher>()
                   .ExecuteOnMainThreadAsync(() => OnFocused?.Invoke(this, EventArgs.Empty))
                   .FireAndForget(_logger);
        }

        private void OnExitRequest()
        {
            // Both ExitLibraryRequested and ExitPlayerRequested end here, so the owner cannot tell
            // which one was raised; it receives this view model to identify the player.
            _onExitRequest.Invoke(this);
        }
        #endregion Private Methods

        #region Nested classes
        /// <summary>
        /// The Reactive Accessibe that uses Atlas's underlying accessibility item.
        /// </summary>
        private sealed class SnapAtlasAccessible : IReactiveAccessible, IAccessibilitySelectable, IAccessibilityItem
        {
            #region Private Fields
            /// <summary>
            /// The wrapped item; state, highlight, selection and cue calls are all passed on to it.
            /// </summary>
            private readonly BritezaAtlasAccessibilityItem _atlasItem;
            /// <summary>
            /// The platform sharpener, which may be null; it is called as (mode, bounds, colour,
            /// flag) from highlight and selection.
            /// </summary>
            private readonly Action<AccessMethodSharpen, BritezaAccessRect, BritezaColor, bool> _sharpener;
            private readonly UserSettings _userSettings;
            #endregion Private Fields

            #region Constructor
            /// <summary>
            /// Initializes a new instance of the <see cref="SnapAtlasAccessible"/> class.
            /// </summary>
            /// <param name="atlasItem">The Atlas accessible item.</param>
            /// <param name="userSettings">Snap's user settings.</param>
            /// <param name="sharpener"> Snap's access sharpener</param>
            /// <param name="coordinateMapper">The optional mapper of the bounds given to access methods.</param>
            public SnapAtlasAccessible(BritezaAtlasAccessibilityItem atlasItem,
                                       UserSettings userSettings,
                                       Action<AccessMethodSharpen, BritezaAccessRect, BritezaColor, bool> sharpener,
                                       Func<BritezaAccessRect, BritezaAccessRect> coordinateMapper)
            {
                _atlasItem = atlasItem;
                _userSettings = userSettings;
                _sharpener = sharpener;
                // Bounds are copied once at construction, so a wrapper keeps the item's bounds
                // from when it was created even if the item's Bounds change later; for cached
                // hit-test wrappers that means the bounds at the first hit.
                var bounds = new BritezaAccessRect(atlasItem.Bounds.Left, atlasItem.Bounds.Top, atlasItem.Bounds.Width, atlasItem.Bounds.Height);
                // If a custom coordinate mapper was given use that to give bounds to access methods
                AccessibilityBounds = coordinateMapper != null ? coordinateMapper(bounds) : bounds;
            }
            #endregion Constructor

            #region IAccessibilityItem Members
            /// <inheritdoc />
            public BritezaAccessRect AccessibilityBounds { get; }

            /// <inheritdoc />
            public AccessibilityState AccessibilityState => ToBritezaAccessAccessibilityState(_atlasItem.AccessibilityState);

            /// <summary>
            /// Passed through from the Atlas item without conversion.
            /// </summary>
            public bool CaregiverAccessible => _atlasItem.CaregiverAccessible;
            public bool PauseAccessible => _atlasItem.PauseAccessible;
            #endregion IAccessibilityItem Members

            #region IAccessibilitySelectable Members
            /// <inheritdoc />
            public void AccessibilitySelect(bool animateSelection, Action postSelectionAction = null)
            {
                // When selection sharpening is on, the sharpener shows the highlight colour at
                // once and the real selection follows 350 ms later; otherwise the item is selected
                // immediately.
                if(_userSettings.ShouldAccessSelectionSharpen())
                {
                    _sharpener?.Invoke(AccessMethodSharpen.Disabled,
                                       AccessibilityBounds,
                                       _userSettings.GetHighlightColor(),
                                       true);
                    // The continuation runs on the synchronization context current at the call, so
                    // this path must run where SynchronizationContext.Current is set, because
                    // FromCurrentSynchronizationContext throws otherwise; the method returns
                    // before the selection happens.
                    Task.Delay(350).ContinueWith(t =>
                                                 {
                                                     _atlasItem.AccessibilitySelect(animateSelection, postSelectionAction);
                                                 },
                                                 TaskScheduler.FromCurrentSynchronizationContext());
                    return;
                }
                _atlasItem?.AccessibilitySelect(animateSelection, postSelectionAction);
            }
            #endregion IAccessibilitySelectable Members

            #region IAccessibilityItem Members
            /// <inheritdoc />
            public void AccessibilityHighlight(HighlightInfo highlightInfo)
            {
                // When the settings give no adjusted colour, BritezaColor(0) is used. The same colour
                // is also passed to the sharpener below.
                var color = _userSettings.GetAdjustedHighlightColor(highlightInfo.State) ?? new BritezaColor(0);
                var highlightType = _userSettings.GetHighlightType();
                var highlightThickness = _userSettings.GetHighlightThickness();
                var accessMethodZoom = _userSettings.GetAccessMethodZoom();

                // The thickness starts from a value computed from the item's own size, is scaled
                // by the user's thickness setting and is then doubled.
                float outlineThickness = GridLayoutValues.ComputeOutlineThickness(new BritezaSize(_atlasItem.Bounds.Width, _atlasItem.Bounds.Height));
                outlineThickness = AccessMethodHelper.ScaleOutlineThickness(outlineThickness, highlightThickness) * 2.0F;

                // The colour travels as its ARGB value, and SafeZoomBoundsCalculator is handed
                // over as a callback for the Atlas side to compute zoom bounds.
                var highlight = new BritezaAtlasAccessHighlightInfo(ToBritezaAtlasAccessHighlightState(highlightInfo.State),
                                                                ToBritezaAtlasAccessHighlightOptions(highlightInfo.Options),
                                                                ToBritezaAtlasAccessHighlightType(highlightType),
                                                               new BritezaAtlasColor(color.ARGB),
                                                                outlineThickness,
                                                                accessMethodZoom,
                                                                SafeZoomBoundsCalculator);

                _atlasItem.AccessibilityHighlight(highlight);

                // Sharpening is requested only for a primary highlight that carries timing, with
                // the mode chosen by the user's settings for that timing value; every other
                // highlight sends Disabled, and the sharpener is called either way with the flag
                // false.
                var sharpen = AccessMethodSharpen.Disabled;
                if (highlightInfo.State == HighlightState.Primary && highlightInfo.Timing is not null)
                {
                    sharpen = _userSettings.GetAccessMethodSharpen(highlightInfo.Timing.Value);
                }
                // Pulse sharpener if needed
                _sharpener?.Invoke(sharpen, AccessibilityBounds, color, false);
            }

            /// <inheritdoc />
            public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
            {
                // Resolves the cue service on every call, unlike the outer class, which resolves
                // it lazily once. Plays the item's AudioCue and hands finished to the service.
                CoreIoc.Provider.Resolve<IAccessibilityCueService>()
                       .PlayAccessibilityCue(options,
                                             () => false, // Play audio cue in priority 1
                                             _atlasItem.AudioCue,
                                             null,
                                             null,
                                             finished);
            }

            /// <inheritdoc />
            public IAccessibilitySelectable AccessibilitySelectable => this;

            #endregion IAccessibilityItem Members

            #region Private Methods
            /// <summary>
            /// Converts between Atlas and Briteza rectangles in both directions around
            /// AccessZoomHelper. safeScale is passed straight through.
            /// </summary>
            private static BritezaAtlasRect SafeZoomBoundsCalculator(BritezaAtlasRect boundingRect, BritezaAtlasRect itemRect, out float safeScale)
            {
                var atlasBoundingRect = new BritezaRect(boundingRect.Left, boundingRect.Top, boundingRect.Width, boundingRect.Height);
                var atlasItemRect = new BritezaRect(itemRect.Left, itemRect.Top, itemRect.Width, itemRect.Height);
                var boundingRectSafeScale = AccessZoomHelper.GetSafeZoomRect(atlasBoundingRect, atlasItemRect, out safeScale);
                return new BritezaAtlasRect(boundingRectSafeScale.Left, boundingRectSafeScale.Top, boundingRectSafeScale.Width, boundingRectSafeScale.Height);
            }

            /// <summary>
            /// Every state other than Active, including unknown values, maps to Inactive.
            /// </summary>
            private static AccessibilityState ToBritezaAccessAccessibilityState(BritezaAtlasAccessibilityState state)
            {
                return state switch
                {
                    BritezaAtlasAccessibilityState.Active => AccessibilityState.Active,
                    BritezaAtlasAccessibilityState.Inactive => AccessibilityState.Inactive,
                    _ => AccessibilityState.Inactive,
                };
            }

            private static BritezaAtlasAccessHighlightState ToBritezaAtlasAccessHighlightState(HighlightState state)
            {
                // Each HighlightState maps to the Atlas state of the same name, and anything else
                // becomes None; the option and type mappings below follow the same pattern.
                return state switch
                {
                    HighlightState.None => BritezaAtlasAccessHighlightState.None,
                    HighlightState.Secondary => BritezaAtlasAccessHighlightState.Secondary,
                    HighlightState.Primary => BritezaAtlasAccessHighlightState.Primary,
                    HighlightState.Primed => BritezaAtlasAccessHighlightState.Primed,
                    _ => BritezaAtlasAccessHighlightState.None,
                };
            }

            private static BritezaAtlasAccessHighlightOptions ToBritezaAtlasAccessHighlightOptions(HighlightOptions options)
            {
                return options switch
                {
                    HighlightOptions.None => BritezaAtlasAccessHighlightOptions.None,
                    HighlightOptions.Activatable => BritezaAtlasAccessHighlightOptions.Activatable,
                    HighlightOptions.Featured => BritezaAtlasAccessHighlightOptions.Featured,
                    _ => BritezaAtlasAccessHighlightOptions.None,
                };
            }

            private static BritezaAtlasAccessHighlightType ToBritezaAtlasAccessHighlightType(AccessMethodHighlightType type)
            {
                return type switch
                {
                    AccessMethodHighlightType.None => BritezaAtlasAccessHighlightType.None,
                    AccessMethodHighlightType.Outline => BritezaAtlasAccessHighlightType.Outline,
                    AccessMethodHighlightType.Overlay => BritezaAtlasAccessHighlightType.Overlay,
                    AccessMethodHighlightType.Invert => BritezaAtlasAccessHighlightType.Invert,
                    _ => BritezaAtlasAccessHighlightType.None,
                };
            }
            #endregion Private Methods
        }

        /// <summary>
        /// The implementation of IBritezaAtlasVgRender interface that uses the VG Renderer.
        /// </summary>
        private sealed class SnapAtlasVgRenderer : IBritezaAtlasVgRender
        {
            /// <summary>
            /// Resolved once per renderer instance, and the outer class creates a new instance both
            /// when building and when recycling the player.
            /// </summary>
            private readonly IVgRender _vgRender;

            public SnapAtlasVgRenderer()
            {
                _vgRender = CoreIoc.Provider.Resolve<IVgRender>();
            }

            public bool GetNativeSize(byte[] vgData, out int nativeWidth, out int nativeHeight) => _vgRender.GetNativeSize(vgData, out nativeWidth, out nativeHeight);

            public bool IsVgData(byte[] data) => _vgRender.IsVgData(data);

            /// <summary>
            /// Passes false as the extra last argument on every call; the other arguments are
            /// forwarded unchanged.
            /// </summary>
            public byte[] RenderPixels(byte[] vgData, int width, int height, int rowBytes) => _vgRender.RenderPixels(vgData, width, height, rowBytes, false);
        }
        #endregion Nested classes
    }
}
