/*
 * Presents one page layout as a grid of element view models and keeps it in step with user
 * settings, the page set, its search engine, the page, power-user settings and the layout's grid
 * values through one-way bindings that the static constructor declares once. Those bindings write
 * into private properties, and their setters raise change notifications for derived values such as
 * background colour, cursor colour, scroll indicator location and the active IGridLayoutValues.
 * Search highlighting follows the search engine's current button id: the button is mapped to a
 * screen, and either the button itself or a scroll button pointing towards it is highlighted. In
 * Edit mode the class tracks the editor's selection to offer a resize frame, and it runs
 * drag-and-drop moves and resizes as a propose, perform, then commit or revert sequence. It also
 * builds the scanning accessibility model for the visible screen and releases every binding in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using MvvmCross.WeakSubscription;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.CopyTo;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Utilities;
using Briteza.Access;
using Briteza.DataStructures;
using Snap.Core.ViewModels.Editor.Content;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// Implements IAccessibilityGroup and IAccessibilityItem so that scanning sees the grid as one
    /// container. It must be disposed to release its binding contexts, its editor subscriptions and
    /// the element collection.
    /// </summary>
    public class GridViewModel : SnapViewModelBase, IAccessibilityGroup, IAccessibilityItem, IDisposable
    {
        /// <summary>
        /// Shared binding maps, one per source model type. The static constructor fills each of
        /// them once, and every instance passes them to its own SimpleOneWayBindingContext.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<GridViewModel, UserSettings> UserSettingsBindingDescription;
        private static readonly SimpleOneWayBindingDescription<GridViewModel, IPageSet> PageSetBindingDescription;
        private static readonly SimpleOneWayBindingDescription<GridViewModel, IPageSetSearchEngine> PageSetSearchBindingDescription;
        private static readonly SimpleOneWayBindingDescription<GridViewModel, PageLayout> PageLayoutBindingDescription;
        private static readonly SimpleOneWayBindingDescription<GridViewModel, Page> PageBindingDescription;
        private static readonly SimpleOneWayBindingDescription<GridViewModel, PowerUserSettings> PowerUserSettingsBindingDescription;
        private static readonly SimpleOneWayBindingDescription<GridViewModel, ISnapLayout> SnapLayoutBindingDescription;

        /// <summary>
        /// Arrow images for the search scroll indicator, loaded in the constructor. Field
        /// initializers run before the constructor body, so _resourceService below is already
        /// resolved when they are fetched.
        /// </summary>
        private readonly IBritezaImage _searchDownImage;
        private readonly IBritezaImage _searchUpImage;
        private static readonly BritezaColor SearchIndicatorColor;
        /// <summary>
        /// Each instance resolves these services from CoreIoc.Provider while its fields initialize.
        /// _powerUserSettings is the global PowerUser object that the power-user binding context
        /// observes.
        /// </summary>
        private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        private readonly IMainThreadDispatcher _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
        private readonly PowerUserSettings _powerUserSettings = CoreIoc.Provider.Resolve<IGlobalSettings>().PowerUser;
        
        private AccessMethodType _accessMethodType;
        private BritezaColor _cursorColor;
        private bool _enableContentDeveloperPresets;
        private BritezaColor _explicitBackgroundColor;
        /// <summary>
        /// Maps grid positions to element view models for PageLayout. It is built in the
        /// constructor with FactoryGridElementViewModel as its item factory and disposed in
        /// Dispose.
        /// </summary>
        private GridElementViewModelCollection _gridElementViewModels;
        private MarqueeSelectHelper _marqueeSelectHelper;
        private IGridLayoutValues _messageBarGridLayoutValues;
        private PageSetMode _mode;
        private IDisposable _multiSelectEnabledSubscription;
        private SimpleOneWayBindingContext<GridViewModel, Page> _pageBindingContext;
        private IGridLayoutValues _pageGridLayoutValues;
        private SimpleOneWayBindingContext<GridViewModel, PageLayout> _pageLayoutBindingContext;
        private SimpleOneWayBindingContext<GridViewModel, IPageSet> _pageSetBindingContext;
        private SimpleOneWayBindingContext<GridViewModel, IPageSetSearchEngine> _pageSetSearchBindingContext;
        private SimpleOneWayBindingContext<GridViewModel, PowerUserSettings> _powerUserSettingsBindingContext;
        /// <summary>
        /// Id pushed from the search engine's CurrentButtonHighlightId. 0 means nothing is
        /// highlighted, and the setter resolves any other id to a grid element and a screen.
        /// </summary>
        private int _searchHighlightButtonId;
        /// <summary>
        /// The element matching the search id. The next field holds the scroll button currently
        /// flagged HighlightedForSearch, kept so that the flag can be cleared when the highlight
        /// moves.
        /// </summary>
        private GridElementViewModel _searchHighlightGridButton;
        private ScrollButtonViewModel _searchHighlightScrollButton;
        private IDisposable _selectionChangedEventSubscription;
        private SimpleOneWayBindingContext<GridViewModel, ISnapLayout> _snapLayoutBindingContext;
        private IGridLayoutValues _toolbarGridLayoutValues;
        private NavigationType _touchNavigationType;
        private SimpleOneWayBindingContext<GridViewModel, UserSettings> _userSettingsBindingContext;
        /// <summary>
        /// Index of the screen currently shown. An element's screen is its row divided by
        /// GridDimension.Rows, and comparing against this value drives search highlighting and the
        /// accessibility model.
        /// </summary>
        private int _visibleScreen;

        private IResizableGridItem _resizableGridItem;

        private BritezaColor _pageSetPageBackgroundColor;
        private BritezaColor _pageSetToolbarBackgroundColor;
        private BritezaColor _pageSetMessageBarBackgroundColor;
        private BritezaColor _pageBackgroundColor;
        private GridElementViewModel _searchHighlightViewModel;
        /// <summary>
        /// Screen that holds the search result, or -1 when there is none. The constructor sets -1
        /// explicitly because 0 is a real screen index.
        /// </summary>
        private int _searchResultScreen;
        private bool _shouldShowHighlightScrollBar;
        private int _contentScreens;
        private ToolbarLocation _pageSetToolbarLocation;
        private PageLayout _pageLayout;
        private PageLayoutSetting _pageLayoutSetting;
        private int _visibleScreens;
        private ReadOnlyObservableCollection<ScanGroup> _scanGroups;
        private AccessMethodType _liveAccessMethodType;
        private NavigationType _navigationType;
        private bool _scanningGroupScan;
        private ScanGroupVisualizationType _scanGroupVisualizationType;
        private bool _visualizeScanGroups = true;
        private ICommand _scrollUpCommand;
        private ICommand _scrollDownCommand;
        private ICommand _scrollToScreenCommand;
        /// <summary>
        /// Callbacks supplied from outside this class. MakeGridPositionsVisible forwards to the
        /// second one and does nothing while it is null.
        /// </summary>
        private Action<float> _makeScreenVisibleAction;
        private Action<IEnumerable<GridPosition>> _makeGridPositionsVisibleAction;


        /// <summary>
        /// Create a new grid view model
        /// </summary>
        /// <param name="pageSetViewModel">owning page set view model</param>
        /// <param name="pageLayout">page layout</param>
        public GridViewModel(PageSetViewModel pageSetViewModel, PageLayout pageLayout)
        {
            // Resource names are looked up through IResourceService; the returned images are
            // exposed unchanged by SearchScrollDownImage and SearchScrollUpImage.
            _searchDownImage = _resourceService.GetImage("SearchScrollDownArrow.emf");
            _searchUpImage = _resourceService.GetImage("SearchScrollUpArrow.emf");

            // PageSetViewModel and PageLayout are assigned before any binding context exists.
            // Setters reached through the bindings read PageLayout.Page and PageSetViewModel.
            PageSetViewModel = pageSetViewModel;
            SearchResultScreen = -1;
            // Default values until user settings arrive through their binding. Writing the fields
            // directly skips the NavigationType recomputation that the two setters perform.
            _accessMethodType = UserSettings.DefaultAccessMethodType;
            _touchNavigationType = UserSettings.DefaultNavigationType;
            PageLayout = pageLayout;
            // The layout-value setters that this context drives call
            // TryUpdateGridLayoutValuesForPageType, which reads PageLayout.Page.PageType, so
            // PageLayout has to be set first.
            _snapLayoutBindingContext = new SimpleOneWayBindingContext<GridViewModel, ISnapLayout>(this, pageSetViewModel.SnapLayout, SnapLayoutBindingDescription, true);
            // The element collection is created before the search binding context below, because
            // the SearchHighlightButtonId setter iterates GridElementViewModels.
            _gridElementViewModels = new GridElementViewModelCollection(FactoryGridElementViewModel) {Source = PageLayout};
            _userSettingsBindingContext = new SimpleOneWayBindingContext<GridViewModel, UserSettings>(this,
                pageLayout.Page.PageSet.User.Settings, UserSettingsBindingDescription, true);
            _pageSetBindingContext = new SimpleOneWayBindingContext<GridViewModel, IPageSet>(this, PageLayout.Page.PageSet, PageSetBindingDescription, true);
            _pageSetSearchBindingContext =
                new SimpleOneWayBindingContext<GridViewModel, IPageSetSearchEngine>(this, pageLayout.Page.PageSet.SearchEngine, PageSetSearchBindingDescription, true);
            _pageLayoutBindingContext = new SimpleOneWayBindingContext<GridViewModel, PageLayout>(this, pageLayout, PageLayoutBindingDescription, true);
            _pageBindingContext = new SimpleOneWayBindingContext<GridViewModel, Page>(this, pageLayout.Page, PageBindingDescription, true);
            _powerUserSettingsBindingContext = new SimpleOneWayBindingContext<GridViewModel, PowerUserSettings>(this, _powerUserSettings, PowerUserSettingsBindingDescription, true);
        }

        public BritezaColor SearchScrollIndicatorColor
        {
            get { return SearchIndicatorColor; }
        }

        public IBritezaImage SearchScrollDownImage
        {
            get { return _searchDownImage; }
        }

        public IBritezaImage SearchScrollUpImage
        {
            get { return _searchUpImage; }
        }

        /// <summary>
        /// The search scroll buttons can only be selected when the page set's live access method is
        /// Touch. LiveAccessMethodType raises this property whenever it changes.
        /// </summary>
        public bool SearchScrollButtonIsSelectable
        {
            get { return LiveAccessMethodType == AccessMethodType.Touch; }
        }

        public IReadOnlyObservableMappedCollection<GridElementViewModel, GridPosition> GridElementViewModels
        {
            get { return _gridElementViewModels; }
        }

        public PageSetViewModel PageSetViewModel { get; }

        /// <summary>
        /// Bound from Page.Mode. Entering Edit subscribes to the editor's selection. Every other
        /// mode, VocabPlannerEdit included, drops those subscriptions and clears the resize frame.
        /// ActiveScrollIndicatorLocation is raised because the edit modes switch the indicator to
        /// its Edit variants.
        /// </summary>
        public PageSetMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                    return;

                _mode = value;

                this.RaisePropertyChanged(() => ActiveScrollIndicatorLocation);
                this.RaisePropertyChanged(() => Mode);

                if (_mode == PageSetMode.Edit)
                {
                    CreateEditorBindings();
                }
                else
                {
                    DestroyEditorBindings();
                    ResizableGridItem = null;
                }
            }
        }

        public MarqueeSelectHelper MarqueeSelectHelper
        {
            // Created lazily on first read from the current PageSetViewModel and PageLayout, then
            // reused for later reads.
            get { return _marqueeSelectHelper ?? (_marqueeSelectHelper = new MarqueeSelectHelper(PageSetViewModel, PageLayout)); }
        }

        public bool DisableButtonVirtualization
        {
            get { return PageSetViewModel.PrintingMode; }
        }

        public bool DisableScrollAnimation
        {
            get { return PageSetViewModel.PrintingMode; }
        }

        #region IResizableGridItem Members

        /// <summary>
        /// Minimal view of the item that the resize frame belongs to; only its grid position is
        /// exposed.
        /// </summary>
        public interface IResizableGridItem
        {
            GridPosition GridPosition { get; }
        }

        /// <summary>
        /// Wraps the selected ElementPlacement and reads its position live, so the position follows
        /// moves. Equals is not overridden, so each new wrapper differs from the previous one and
        /// the ResizableGridItem setter raises a change on every update that finds a placement.
        /// </summary>
        private class ResizeableElementPlacement : IResizableGridItem
        {
            private readonly ElementPlacement _elementPlacement;

            public ResizeableElementPlacement(ElementPlacement elementPlacement)
            {
                _elementPlacement = elementPlacement;
            }
            public GridPosition GridPosition { get { return _elementPlacement.GridPosition; } }
        }

        #endregion

        /// <summary>
        /// Set by UpdateResizeableElementPlacement and cleared by Mode. It is non-null only in Edit
        /// mode, while exactly one element placement of this layout is selected and multiple
        /// selection is off.
        /// </summary>
        public IResizableGridItem ResizableGridItem
        {
            get { return _resizableGridItem; }
            private set
            {
                if (Equals(_resizableGridItem, value))
                    return;

                _resizableGridItem = value;
                this.RaisePropertyChanged(() => ResizableGridItem);
            }
        }

        /// <summary>
        /// Bound from the page set's page background. This setter and the three colour setters that
        /// follow also raise BackgroundColor and CursorColor, because both are derived from these
        /// colours.
        /// </summary>
        private BritezaColor PageSetPageBackgroundColor
        {
            get { return _pageSetPageBackgroundColor; }
            set
            {
                if (Equals(_pageSetPageBackgroundColor, value))
                    return;

                _pageSetPageBackgroundColor = value;
                this.RaisePropertyChanged(() => BackgroundColor);
                this.RaisePropertyChanged(() => CursorColor);
                this.RaisePropertyChanged(() => PageSetPageBackgroundColor);
            }
        }

        private BritezaColor PageSetToolbarBackgroundColor
        {
            get { return _pageSetToolbarBackgroundColor; }
            set
            {
                if (Equals(_pageSetToolbarBackgroundColor, value))
                    return;

                _pageSetToolbarBackgroundColor = value;
                this.RaisePropertyChanged(() => BackgroundColor);
                this.RaisePropertyChanged(() => CursorColor);
                this.RaisePropertyChanged(() => PageSetToolbarBackgroundColor);
            }
        }

        private BritezaColor PageSetMessageBarBackgroundColor
        {
            get { return _pageSetMessageBarBackgroundColor; }
            set
            {
                if (Equals(_pageSetMessageBarBackgroundColor, value))
                    return;

                _pageSetMessageBarBackgroundColor = value;
                this.RaisePropertyChanged(() => BackgroundColor);
                this.RaisePropertyChanged(() => CursorColor);
                this.RaisePropertyChanged(() => PageSetMessageBarBackgroundColor);
            }
        }

        private BritezaColor PageBackgroundColor
        {
            get { return _pageBackgroundColor; }
            set
            {
                if (Equals(_pageBackgroundColor, value))
                    return;

                _pageBackgroundColor = value;
                this.RaisePropertyChanged(() => BackgroundColor);
                this.RaisePropertyChanged(() => CursorColor);
                this.RaisePropertyChanged(() => PageBackgroundColor);
            }
        }

        /// <summary>
        /// A colour set explicitly by a subclass takes precedence. Otherwise a Grid page uses its
        /// own background and falls back to the page set's page colour when it has none. Toolbar
        /// and message bar pages take the page set colour for their type.
        /// </summary>
        public BritezaColor BackgroundColor
        {
            get
            {
                if (_explicitBackgroundColor != null)
                    return _explicitBackgroundColor;

                switch (PageLayout.Page.PageType)
                {
                    case PageType.Grid:
                        return PageBackgroundColor ?? PageSetPageBackgroundColor;
                    case PageType.ToolBar:
                        return PageSetToolbarBackgroundColor;
                    case PageType.MessageBar:
                        return PageSetMessageBarBackgroundColor;
                    default:
                        // fallthrough case for Scratchpad, Pop-up and Expansion pages
                        return PageSetPageBackgroundColor;
                }
            }
            // Only subclasses can set an explicit background. Setting null returns the getter to
            // the page-type rules.
            protected set
            {
                if (Equals(_explicitBackgroundColor, value))
                    return;

                _explicitBackgroundColor = value;
                this.RaisePropertyChanged(() => CursorColor);
                this.RaisePropertyChanged(() => BackgroundColor);
            }
        }

        /// <summary>
        /// Computed from the background's luma on first read and then cached in _cursorColor. With
        /// no background, white is used. A luma of 0 gives grey 127 in all three channels with full
        /// alpha.
        /// </summary>
        public BritezaColor CursorColor
        {
            get
            {
                if (_cursorColor == null)
                {
                    var backgroundLuma = (BackgroundColor ?? BritezaColors.PureWhite).Luma();
                    // The increment value creates a faded version of the foreground color
                    var cursorColorValue = (byte)(backgroundLuma + 127); 
                    _cursorColor = new BritezaColor(cursorColorValue, cursorColorValue, cursorColorValue, byte.MaxValue);
                }
                return _cursorColor;
            }
        }

        /// <summary>
        /// Bound from the search engine. A non-zero id is matched against the Id of each
        /// SearchableViewModel element. The first match sets the result screen and the highlighted
        /// element, and then refreshes the highlight.
        /// </summary>
        public int SearchHighlightButtonId
        {
            get { return _searchHighlightButtonId; }
            private set
            {
                if (_searchHighlightButtonId == value)
                    return;

                _searchHighlightButtonId = value;
                this.RaisePropertyChanged(() => SearchHighlightButtonId);

                if (_searchHighlightButtonId != 0)
                {
                    foreach (GridElementViewModel gridElementViewModel in GridElementViewModels.Where(vm => vm.ElementViewModel is SearchableViewModel))
                    {
                        if (((SearchableViewModel) gridElementViewModel.ElementViewModel).Id == _searchHighlightButtonId)
                        {
                            // Result screen is row divided by rows per screen. For example, with 4
                            // rows per screen a button on row 9 lands on screen 2.
                            SearchResultScreen = gridElementViewModel.GridPosition.Row / PageLayout.PageLayoutSetting.GridDimension.Rows;
                            _searchHighlightGridButton = gridElementViewModel;
                            UpdateSearchHighlightViewModels();
                            return;
                        }
                    }
                }

                // Reached when the id is 0 or matches no element on this layout. The result
                // screen, the highlighted view model and any scroll-button search flag are all
                // reset.
                SearchResultScreen = -1;
                SearchHighlightViewModel = null;

                if (_searchHighlightScrollButton != null)
                {
                    _searchHighlightScrollButton.HighlightedForSearch = false;
                    _searchHighlightScrollButton = null;
                }
            }
        }

        public GridElementViewModel SearchHighlightViewModel
        {
            get { return _searchHighlightViewModel; }
            private set
            {
                if (Equals(_searchHighlightViewModel, value))
                    return;

                _searchHighlightViewModel = value;
                this.RaisePropertyChanged(() => SearchHighlightViewModel);
            }
        }

        public int SearchResultScreen
        {
            get { return _searchResultScreen; }
            set
            {
                if (_searchResultScreen == value)
                    return;

                _searchResultScreen = value;
                this.RaisePropertyChanged(() => SearchResultScreen);
            }
        }

        /// <summary>
        /// Set by UpdateSearchHighlightViewModels. It is true only when the result lies on another
        /// screen and no scroll button in the needed direction sits on the visible screen.
        /// </summary>
        public bool ShouldShowHighlightScrollBar
        {
            get { return _shouldShowHighlightScrollBar; }
            set
            {
                if (_shouldShowHighlightScrollBar == value)
                    return;

                _shouldShowHighlightScrollBar = value;
                this.RaisePropertyChanged(() => ShouldShowHighlightScrollBar);
            }
        }

        /// <summary>
        /// Bound from PageLayout.ContentScreens. It also raises ActiveScrollIndicatorLocation,
        /// because one screen or fewer hides the indicator.
        /// </summary>
        public int ContentScreens
        {
            get { return _contentScreens; }
            private set
            {
                if (_contentScreens == value)
                    return;

                _contentScreens = value;
                this.RaisePropertyChanged(() => ActiveScrollIndicatorLocation);
                this.RaisePropertyChanged(() => ContentScreens);
            }
        }

        /// <summary>
        /// Bound from the page set's toolbar location. Both scroll indicator properties depend on
        /// this value, so both are raised.
        /// </summary>
        private ToolbarLocation PageSetToolbarLocation
        {
            get { return _pageSetToolbarLocation; }
            set
            {
                if (_pageSetToolbarLocation == value)
                    return;

                _pageSetToolbarLocation = value;

                this.RaisePropertyChanged(() => PreferredScrollIndicatorLocationForPageType);
                this.RaisePropertyChanged(() => ActiveScrollIndicatorLocation);
                this.RaisePropertyChanged(() => PageSetToolbarLocation);
            }
        }

        /// <summary>
        /// Base and message bar pages never show an indicator. A toolbar page follows its own side:
        /// Off gives None, Left gives Left, Right gives Right. Subclasses may override this
        /// placement.
        /// </summary>
        protected virtual ScrollIndicatorLocation PreferredScrollIndicatorLocationForPageType
        {
            get
            {
                switch (PageLayout.Page.PageType)
                {
                    case PageType.Base:
                    case PageType.MessageBar:
                        return ScrollIndicatorLocation.None;

                    default:
                        var toolbarLocation = PageSetToolbarLocation;

                        if (PageLayout.Page.PageType == PageType.ToolBar)
                        {
                            switch (toolbarLocation)
                            {
                                case ToolbarLocation.Off:
                                    return ScrollIndicatorLocation.None;
                                case ToolbarLocation.Left:
                                    return ScrollIndicatorLocation.Left;
                                case ToolbarLocation.Right:
                                    return ScrollIndicatorLocation.Right;
                            }
                        }

                        // Other pages, and a toolbar page whose location is not one of the three
                        // handled above, put the indicator opposite the toolbar. A toolbar on the
                        // Right gives Left, and anything else gives Right.
                        switch (toolbarLocation)
                        {
                            case ToolbarLocation.Left:
                            case ToolbarLocation.Off:
                            default:
                                return ScrollIndicatorLocation.Right;
                            case ToolbarLocation.Right:
                                return ScrollIndicatorLocation.Left;
                        }
                }
            }
        }

        /// <summary>
        /// Starts from the preferred location and hides the indicator when that location is None or
        /// an Edit variant, or when the layout has one content screen or fewer.
        /// </summary>
        public ScrollIndicatorLocation ActiveScrollIndicatorLocation
        {
            get
            {
                var which = PreferredScrollIndicatorLocationForPageType;

                switch (which)
                {
                    case ScrollIndicatorLocation.None:
                    case ScrollIndicatorLocation.EditLeft:
                    case ScrollIndicatorLocation.EditRight:
                        return ScrollIndicatorLocation.None;
                    default:
                        if (ContentScreens <= 1)
                            return ScrollIndicatorLocation.None;
                        break;
                }
               
                // The edit modes keep the side but use the Edit variant: Left becomes EditLeft,
                // and every other side becomes EditRight.
                if (Mode == PageSetMode.Edit || Mode == PageSetMode.VocabPlannerEdit)
                {
                    if (which != ScrollIndicatorLocation.Left)
                        return ScrollIndicatorLocation.EditRight;
                    return ScrollIndicatorLocation.EditLeft;
                }

                return which;
            }
        }

        /// <summary>
        /// Assigned once, in the constructor. Everything derived from the page, including colours,
        /// the marquee helper and scroll indicator placement, is raised with it.
        /// </summary>
        public PageLayout PageLayout
        {
            get { return _pageLayout; }
            private set
            {
                if (Equals(_pageLayout, value))
                    return;

                _pageLayout = value;

                this.RaisePropertyChanged(() => MarqueeSelectHelper);
                this.RaisePropertyChanged(() => BackgroundColor);
                this.RaisePropertyChanged(() => CursorColor);

                this.RaisePropertyChanged(() => PreferredScrollIndicatorLocationForPageType);
                this.RaisePropertyChanged(() => ActiveScrollIndicatorLocation);
                this.RaisePropertyChanged(() => PageLayout);
            }
        }

        /// <summary>
        /// Bound from ISnapLayout.GridPageLayoutValues. The first check catches the same reference,
        /// and the SafeEqualityCheck call compares through Equals. As a result, a new but equal
        /// object raises nothing and leaves GridLayoutValues alone. A real change re-selects
        /// GridLayoutValues for this page type. The toolbar and message bar setters below follow
        /// the same steps.
        /// </summary>
        private IGridLayoutValues PageGridLayoutValues
        {
            get { return _pageGridLayoutValues; }
            set
            {
                if (Equals(_pageGridLayoutValues, value))
                    return;

                if (SnapUtils.SafeEqualityCheck(_pageGridLayoutValues, value, (l, r) => l.Equals(r)))
                    return;

                _pageGridLayoutValues = value;
                this.RaisePropertyChanged(() => PageGridLayoutValues);
                TryUpdateGridLayoutValuesForPageType();
            }
        }

        private IGridLayoutValues ToolbarGridLayoutValues
        {
            get { return _toolbarGridLayoutValues; }
            set
            {
                if (Equals(_toolbarGridLayoutValues, value))
                    return;

                if (SnapUtils.SafeEqualityCheck(_toolbarGridLayoutValues, value, (l, r) => l.Equals(r)))
                    return;

                _toolbarGridLayoutValues = value;
                this.RaisePropertyChanged(() => ToolbarGridLayoutValues);
                TryUpdateGridLayoutValuesForPageType();
            }
        }

        private IGridLayoutValues MessageBarGridLayoutValues
        {
            get { return _messageBarGridLayoutValues; }
            set
            {
                if (Equals(_messageBarGridLayoutValues, value))
                    return;

                if (SnapUtils.SafeEqualityCheck(_messageBarGridLayoutValues, value, (l, r) => l.Equals(r)))
                    return;

                _messageBarGridLayoutValues = value;
                this.RaisePropertyChanged(() => MessageBarGridLayoutValues);
                TryUpdateGridLayoutValuesForPageType();
            }
        }

        /// <summary>
        /// Chosen by TryUpdateGridLayoutValuesForPageType. ScreenHeight and the drag, resize and
        /// random-drag helpers dereference it, so it must be set before they are used.
        /// </summary>
        public IGridLayoutValues GridLayoutValues { get; private set; }

        /// <summary>
        /// Bound from PageLayout.PageLayoutSetting. ScreenHeight is raised because its row count
        /// comes from this setting.
        /// </summary>
        public PageLayoutSetting PageLayoutSetting
        {
            get { return _pageLayoutSetting; }
            private set
            {
                if (EqualityComparer<PageLayoutSetting>.Default.Equals(_pageLayoutSetting, value))
                    return;

                _pageLayoutSetting = value;
                this.RaisePropertyChanged(() => ScreenHeight);
                this.RaisePropertyChanged(() => PageLayoutSetting);
            }
        }

        public int VisibleScreens
        {
            get { return _visibleScreens; }
            private set
            {
                if (_visibleScreens == value)
                    return;

                _visibleScreens = value;
                this.RaisePropertyChanged(() => VisibleScreens);
            }
        }

        /// <summary>
        /// Public setter for the screen currently shown. Each change re-runs
        /// UpdateSearchHighlightViewModels, so the highlight moves from a scroll button to the
        /// result once the result's screen becomes visible.
        /// </summary>
        public int VisibleScreen
        {
            get { return _visibleScreen; }
            set
            {
                if (_visibleScreen == value)
                    return;

                _visibleScreen = value;

                this.RaisePropertyChanged(() => VisibleScreen);
                UpdateSearchHighlightViewModels();
            }
        }

        public ReadOnlyObservableCollection<ScanGroup> ScanGroups
        {
            get { return _scanGroups; }
            private set
            {
                if (Equals(_scanGroups, value))
                    return;

                _scanGroups = value;
                this.RaisePropertyChanged(() => ScanGroups);
            }
        }

        /// <summary>
        /// Bound from user settings. Each change recomputes NavigationType from the page set
        /// through AccessMethodHelper, as TouchNavigationType's setter also does.
        /// </summary>
        public AccessMethodType AccessMethodType
        {
            get { return _accessMethodType; }
            private set
            {
                if (_accessMethodType == value)
                    return;

                _accessMethodType = value;
                this.RaisePropertyChanged(() => AccessMethodType);
                NavigationType = AccessMethodHelper.GetActiveNavigationType(PageLayout.Page.PageSet);
            }
        }

        /// <summary>
        /// Bound from the page set's AccessMethodType, which is a different source from the
        /// user-settings AccessMethodType above. It controls whether search scroll buttons are
        /// selectable.
        /// </summary>
        public AccessMethodType LiveAccessMethodType
        {
            get { return _liveAccessMethodType; }
            set
            {
                if (_liveAccessMethodType == value)
                    return;

                _liveAccessMethodType = value;
                this.RaisePropertyChanged(() => SearchScrollButtonIsSelectable);
                this.RaisePropertyChanged(() => LiveAccessMethodType);
            }
        }

        public NavigationType TouchNavigationType
        {
            get { return _touchNavigationType; }
            private set
            {
                if (_touchNavigationType == value)
                    return;

                _touchNavigationType = value;
                this.RaisePropertyChanged(() => TouchNavigationType);
                NavigationType = AccessMethodHelper.GetActiveNavigationType(PageLayout.Page.PageSet);
            }
        }

        /// <summary>
        /// Derived only through AccessMethodHelper. When it is None,
        /// UpdateSearchHighlightViewModels does not try to point at a result on another screen.
        /// </summary>
        public NavigationType NavigationType
        {
            get { return _navigationType; }
            private set
            {
                if (_navigationType == value)
                    return;

                _navigationType = value;
                this.RaisePropertyChanged(() => NavigationType);
            }
        }

        public bool ScanningGroupScan
        {
            get { return _scanningGroupScan; }
            private set
            {
                if (_scanningGroupScan == value)
                    return;

                _scanningGroupScan = value;
                this.RaisePropertyChanged(() => ScanningGroupScan);
            }
        }

        public ScanGroupVisualizationType ScanGroupVisualizationType
        {
            get { return _scanGroupVisualizationType; }
            private set
            {
                if (_scanGroupVisualizationType == value)
                    return;

                _scanGroupVisualizationType = value;
                this.RaisePropertyChanged(() => ScanGroupVisualizationType);
            }
        }

        /// <summary>
        /// Bound from power-user settings. Turning it on multiplies each timing default by its
        /// factor: preview 350 by .29f gives about 101.5 ms, reposition 350 by .14f gives about 49,
        /// resize 875 by .11f gives about 96.25, and hold 250 by .4f gives about 100. The factors
        /// are float literals, so the products are not exact. Turning it off multiplies by 1 and
        /// restores the defaults.
        /// </summary>
        public bool EnableContentDeveloperPresets
        {
            get { return _enableContentDeveloperPresets; }
            set
            {
                if (_enableContentDeveloperPresets == value)
                    return;

                _enableContentDeveloperPresets = value;

                this.RaisePropertyChanged(() => EnableContentDeveloperPresets);
                PreviewTimerMs = _defaultPreviewTimerMs * (_enableContentDeveloperPresets ? _increasedSpeedPreviewTimerMsMultiplier : 1);
                RepositionAnimationDurationMs = _defaultRepositionAnimationDurationMs * (_enableContentDeveloperPresets ? _increasedSpeedRepositionAnimationDurationMsMultiplier : 1);
                ResizeRepositionAnimationDurationMs = _defaultResizeRepositionAnimationDurationMs * (_enableContentDeveloperPresets ? _increasedSpeedResizeRepositionAnimationDurationMsMultiplier : 1);
                HoldTimerMs = _defaultHoldTimerMs * (_enableContentDeveloperPresets ? _increasedSpeedHoldTimerMsMultiplier : 1);
            }
        }
        
        /// <summary>
        /// Pixel height of one screen: rows of nominal height, plus a margin between each pair of
        /// rows, plus the Y offset and final margin. For example, 4 rows of height 100 with margin
        /// 10, offset 5 and final margin 5 give 400 + 30 + 10 = 440.
        /// </summary>
        public float ScreenHeight
        {
            get
            {
                var margin = GridLayoutValues.Margin;
                var subMargins = PageLayoutSetting.GridDimension.Rows - 1;
                var heightOfSubMargins = margin * subMargins;

                var finalMargin = GridLayoutValues.Offset.Y + GridLayoutValues.FinalMargin.Height;

                var totalMargin = heightOfSubMargins + finalMargin;
                return (PageLayoutSetting.GridDimension.Rows * GridLayoutValues.NominalSize.Height) + totalMargin;
            }
        }

        public bool VisualizeScanGroups
        {
            get { return _visualizeScanGroups; }
            set
            {
                if (_visualizeScanGroups == value)
                    return;

                _visualizeScanGroups = value;
                this.RaisePropertyChanged(() => VisualizeScanGroups);
            }
        }

        /// <summary>
        /// Commands and the two actions that follow are supplied from outside; this class only
        /// stores them and raises change notifications.
        /// </summary>
        public ICommand ScrollUpCommand
        {
            get { return _scrollUpCommand; }
            set
            {
                if (Equals(_scrollUpCommand, value))
                    return;

                _scrollUpCommand = value;
                this.RaisePropertyChanged(() => ScrollUpCommand);
            }
        }

        public ICommand ScrollDownCommand
        {
            get { return _scrollDownCommand; }
            set
            {
                if (Equals(_scrollDownCommand, value))
                    return;

                _scrollDownCommand = value;
                this.RaisePropertyChanged(() => ScrollDownCommand);
            }
        }

        public ICommand ScrollToScreenCommand
        {
            get { return _scrollToScreenCommand; }
            set
            {
                if (Equals(_scrollToScreenCommand, value))
                    return;

                _scrollToScreenCommand = value;
                this.RaisePropertyChanged(() => ScrollToScreenCommand);
            }
        }

        public Action<float> MakeScreenVisibleAction
        {
            get { return _makeScreenVisibleAction; }
            set
            {
                if (Equals(_makeScreenVisibleAction, value))
                    return;

                _makeScreenVisibleAction = value;
                this.RaisePropertyChanged(() => MakeScreenVisibleAction);
            }
        }

        public Action<IEnumerable<GridPosition>> MakeGridPositionsVisibleAction
        {
            get { return _makeGridPositionsVisibleAction; }
            set
            {
                if (Equals(_makeGridPositionsVisibleAction, value))
                    return;

                _makeGridPositionsVisibleAction = value;
                this.RaisePropertyChanged(() => MakeGridPositionsVisibleAction);
            }
        }

        #region IAccessibilityItem implementation

        BritezaAccessRect IAccessibilityItem.AccessibilityBounds { get; }
        public AccessibilityState AccessibilityState
        {
            get { return AccessibilityState.Active; }
        }

        /// <summary>
        /// Plays nothing and invokes finished at once, so whatever waits for the cue carries on
        /// immediately.
        /// </summary>
        void IAccessibilityItem.PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
        {
            finished?.Invoke();
        }

        void IAccessibilityItem.AccessibilityHighlight(HighlightInfo highlightInfo)
        {
            //We do not want elements inside the grid to perform the normal scanning highlight as it would be distracting, therefore,
            //we intentionally implement an empty override.
        }

        /// <summary>
        /// Only active elements on VisibleScreen are included. Ungrouped mode appends them straight
        /// to model. Grouped mode sorts them into the layout's scan groups by screen-relative
        /// position and then wraps everything into one page-level GridElementScanGroup.
        /// </summary>
        public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            var scanGroupGroups = new Dictionary<ScanGroup, List<IAccessibilityItem>>();
            var ungroupedItems = new List<IAccessibilityItem>();

            foreach (var gridElementViewModel in GridElementViewModels)
            {
                var iai = gridElementViewModel.ElementViewModel;

                if (iai.AccessibilityState != AccessibilityState.Active)
                    continue;

                // Screen index of the element, compared with VisibleScreen so that scanning never
                // reaches rows that are scrolled out of view.
                var screen = gridElementViewModel.GridPosition.Row / PageLayout.PageLayoutSetting.GridDimension.Rows;

                if (screen != VisibleScreen)
                    continue;

                if (!grouped)
                {
                    model.Add(iai);
                }
                else
                {
                    // Scrolling buttons are never placed in a scan group; they always join the
                    // page-level list directly.
                    if (gridElementViewModel.ElementPlacement.Element is ScrollingButton)
                    {
                        ungroupedItems.Add(iai);
                        continue;
                    }

                    var gridPositionOnScreen = gridElementViewModel.ElementPlacement.GridPosition;
                    // Scan group positions are stored relative to one screen. For example, with 4
                    // rows per screen an element on row 6 of screen 1 is matched at row 2.
                    var row = gridPositionOnScreen.Row - screen * PageLayout.PageLayoutSetting.GridDimension.Rows;
                    var subPosition = new GridPosition(gridPositionOnScreen.Column, row);
                    var foundGroup = false;

                    foreach (var scanGroup in PageLayout.ScanGroups)
                    {
                        foreach (var gridPosition in scanGroup.GridPositions)
                        {
                            if (!gridPosition.Equals(subPosition))
                                continue;

                            List<IAccessibilityItem> models;
                            if (!scanGroupGroups.TryGetValue(scanGroup, out models))
                            {
                                models = new List<IAccessibilityItem>();
                                scanGroupGroups.Add(scanGroup, models);
                            }
                            models.Add(iai);
                            foundGroup = true;
                            break;
                        }
                    }

                    if (!foundGroup)
                        ungroupedItems.Add(iai);
                }
            }

            // A scan group that collected a single element adds that element directly rather than
            // wrapping it. Larger groups become nested GridElementScanGroups.
            if (grouped)
            {
                var cultureInfo = PageLayout?.Page?.LanguageModel?.CultureInfo;
                foreach (var pair in scanGroupGroups)
                {
                    if (pair.Value.Count == 0)
                        continue;

                    if (pair.Value.Count == 1)
                    {
                        ungroupedItems.Add(pair.Value[0]);
                        continue;
                    }

                    // The group's index in PageLayout.ScanGroups, together with the page's
                    // culture, is passed to GetAudioCue to produce the group's spoken cue.
                    var index = PageLayout.ScanGroups.IndexOf(pair.Key);
                    ungroupedItems.Add(new GridElementScanGroup(pair.Value, null, pair.Key.StayInside, pair.Key.GetAudioCue(index, cultureInfo), pair.Key.AudioCueRecording, pair.Key.UseAudioCueRecording, false));
                }

                var pageType = PageLayout.Page.PageType;
                var pageSet = PageLayout.Page.PageSet;

                // The page-level group takes its scan order, stay-inside flag, audio cue and
                // passthrough settings from the page set for this page type. Nothing is added when
                // no item was collected.
                if (ungroupedItems.Count > 0)
                    model.Add(new GridElementScanGroup(ungroupedItems, pageSet.GetCustomScanOrder(pageType), pageSet.GetScanGroupStayInside(pageType), pageSet.GetScanGroupAudioCueText(pageType), pageSet.GetScanGroupAudioCueRecording(pageType), pageSet.GetScanGroupUseAudioCueRecording(pageType), PageLayout.GetPageSetScanGroupPassthrough()));
            }
        }

        #endregion

        #region IDisposable Impl

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each binding context is disposed and then nulled, so a repeated Dispose call skips work
        /// that is already done. Editor subscriptions and the element collection are released last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _userSettingsBindingContext?.Dispose();
                _userSettingsBindingContext = null;

                _pageSetBindingContext?.Dispose();
                _pageSetBindingContext = null;

                _pageSetSearchBindingContext?.Dispose();
                _pageSetSearchBindingContext = null;

                _pageLayoutBindingContext?.Dispose();
                _pageLayoutBindingContext = null;

                _pageBindingContext?.Dispose();
                _pageBindingContext = null;

                _powerUserSettingsBindingContext?.Dispose();
                _powerUserSettingsBindingContext = null;

                _snapLayoutBindingContext?.Dispose();
                _snapLayoutBindingContext = null;

                DestroyEditorBindings();
                _gridElementViewModels?.Dispose();
                _gridElementViewModels = null;
            }
        }

        #endregion

        /// <summary>
        /// Offers a resize frame only for a single selection that is an ElementPlacement on this
        /// very layout, with multiple selection off. Any other selection, or a missing editor,
        /// clears the frame.
        /// </summary>
        private void UpdateResizeableElementPlacement()
        {
            var editor = PageSetViewModel?.PageSet?.Editor;
            if (editor != null && !editor.MultipleSelectionEnabled && editor.Selection.Count == 1)
            {
                if (editor.Selection.Single() is ElementPlacement elementPlacement && elementPlacement.PageLayout == PageLayout)
                {
                    ResizableGridItem = new ResizeableElementPlacement(elementPlacement);
                    return;
                }
            }

            ResizableGridItem = null;
        }

        private void OnMultiSelectEnabledChanged(object sender, PropertyChangedEventArgs args)
        {
            UpdateResizeableElementPlacement();
        }

        private void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            UpdateResizeableElementPlacement();
        }

        /// <summary>
        /// Drops any existing subscriptions first, so that repeated calls hold only one pair. Both
        /// subscriptions are weak, through MvvmCross.WeakSubscription. Their tokens are kept so
        /// that DestroyEditorBindings can end them. The final call syncs the frame with the current
        /// selection.
        /// </summary>
        private void CreateEditorBindings()
        {
            DestroyEditorBindings();

            var editor = PageSetViewModel?.PageSet?.Editor;
            if (editor == null)
                return;

            _selectionChangedEventSubscription = editor.Selection.WeakSubscribe(OnSelectionChanged);
            _multiSelectEnabledSubscription = editor.SafeWeakSubscribe<bool>(nameof(editor.MultipleSelectionEnabled), OnMultiSelectEnabledChanged);

            UpdateResizeableElementPlacement();
        }

        /// <summary>
        /// Safe to call when nothing is subscribed. Mode, CreateEditorBindings and Dispose all call
        /// it.
        /// </summary>
        private void DestroyEditorBindings()
        {
            if (_multiSelectEnabledSubscription != null)
            {
                _multiSelectEnabledSubscription.Dispose();
                _multiSelectEnabledSubscription = null;
            }

            if (_selectionChangedEventSubscription != null)
            {
                _selectionChangedEventSubscription.Dispose();
                _selectionChangedEventSubscription = null;
            }
        }

        /// <summary>
        /// Does nothing without a matched element and a result screen. When the result is on the
        /// visible screen, the element itself is highlighted and any scroll button's flag is
        /// cleared.
        /// </summary>
        private void UpdateSearchHighlightViewModels()
        {
            if (_searchHighlightGridButton == null || SearchResultScreen == -1)
                return;

            if (SearchResultScreen == VisibleScreen)
            {
                SearchHighlightViewModel = _searchHighlightGridButton;

                if (_searchHighlightScrollButton != null)
                {
                    _searchHighlightScrollButton.HighlightedForSearch = false;
                }
            }
            else
            {
                if (NavigationType == NavigationType.None)
                {
                    return;
                }

                ShouldShowHighlightScrollBar = false;

                // Chooses the direction towards the result. For example, a result on screen 0
                // viewed from screen 2 needs a scroll-up button.
                bool shouldNavigateUpwards = SearchResultScreen < VisibleScreen;
                // Only scroll buttons pass the filter, because for any other element the
                // null-conditional gives null, which never equals a bool. Of those, the first one
                // on the visible screen is taken.
                var gridElementViewModel = GridElementViewModels.Where(vm => (vm.ElementViewModel as ScrollButtonViewModel)?.IsScrollUpButton == shouldNavigateUpwards).FirstOrDefault(vm => vm.GridPosition.Row/PageLayout.PageLayoutSetting.GridDimension.Rows == VisibleScreen);

                if (_searchHighlightScrollButton != null)
                {
                    _searchHighlightScrollButton.HighlightedForSearch = false;
                }

                // The previous scroll button's flag was cleared just above. When no suitable
                // button exists, the flag falls back to ShouldShowHighlightScrollBar.
                _searchHighlightScrollButton = gridElementViewModel?.ElementViewModel as ScrollButtonViewModel;

                if (_searchHighlightScrollButton == null)
                {
                    ShouldShowHighlightScrollBar = true;
                }
                else
                {
                    _searchHighlightScrollButton.HighlightedForSearch = true;
                    SearchHighlightViewModel = gridElementViewModel;
                }
            }
        }

        /// <summary>
        /// Selects the layout values that match the page type. Grid and Atlas pages use the page
        /// values, toolbars and message bars use their own values, and Base pages use none.
        /// </summary>
        private void TryUpdateGridLayoutValuesForPageType()
        {
            IGridLayoutValues GetGridLayoutValuesForPageType()
            {
                switch (PageLayout.Page.PageType)
                {
                    case PageType.Grid:
                    case PageType.AtlasActivity:
                    case PageType.AtlasFolder:
                        return PageGridLayoutValues;
                    case PageType.ToolBar:
                        return ToolbarGridLayoutValues;
                    case PageType.MessageBar:
                        return MessageBarGridLayoutValues;
                    case PageType.Base:
                    default:
                        return null;
                }
            }

            var current = GridLayoutValues;
            var consider = GetGridLayoutValuesForPageType();

            if (SnapUtils.SafeEqualityCheck(current, consider, (l, r) => l.Equals(r)))
                return;

            // Once values are in place, a replacement is only accepted when its GridDimension
            // equals the layout's current one; until then the old values stay. The first value,
            // when current is null, is taken whatever its dimension.
            var cgd = PageLayout.PageLayoutSetting.GridDimension;
            var ngd = consider.GridDimension;
            if (current != null && !ngd.Equals(cgd))
                return;

            GridLayoutValues = consider;
            this.SafeRaisePropertyChanged(nameof(GridLayoutValues));
        }

        public void MakeGridPositionsVisible(IEnumerable<GridPosition> gridPositions)
        {
            MakeGridPositionsVisibleAction?.Invoke(gridPositions);
        }

        /// <summary>
        /// Item factory for the element collection. Each GridElementViewModel receives
        /// FactoryElementViewModel to build its inner element view model.
        /// </summary>
        private GridElementViewModel FactoryGridElementViewModel(ElementPlacement model)
        {
            return new GridElementViewModel(this, model, FactoryElementViewModel);
        }

        /// <summary>
        /// Maps the element type to a view model. Undefined or unknown types, or a null parent or
        /// model, give null. Subclasses can override it to supply other view models.
        /// </summary>
        protected virtual IElementViewModel FactoryElementViewModel(GridElementViewModel parent, IElement model)
        {
            IElementViewModel Factory()
            {
                switch (model.ElementType)
                {
                    case ElementType.Button:
                        return new ButtonElementViewModel(parent, model.GetAs<Button>());
                    case ElementType.MessageWindow:
                        return new MessageWindowElementViewModel(parent, model.GetAs<MessageWindowElement>(), _dialogPresenter);
                    case ElementType.Transient:
                        return FactoryTransientElementViewModel(parent, model);
                    case ElementType.Undefined:
                    default:
                        return null;
                }
            }

            if (parent == null || model == null)
                return null;

            return Factory();
        }

        /// <summary>
        /// Transient elements are tried as a GhostButton first, then as a ScrollingButton. Anything
        /// else gives null.
        /// </summary>
        private IElementViewModel FactoryTransientElementViewModel(GridElementViewModel parent, IElement model)
        {
            GhostButton gb;
            if (model.TryGetAs(out gb))
                return FactoryGhostButtonViewModel(parent, gb);

            ScrollingButton sb;
            if (model.TryGetAs(out sb))
                return new ScrollButtonViewModel(parent, sb);

            return null;
        }

        /// <summary>
        /// A page in CopyTo mode gets the copy-to variant of the ghost button, while other modes
        /// get the standard one with the dialog presenter.
        /// </summary>
        private IElementViewModel FactoryGhostButtonViewModel(GridElementViewModel parent, GhostButton model)
        {
            return PageLayout.Page.Mode == PageSetMode.CopyTo
                ? new CopyToGhostButtonViewModel(parent, model)
                : new GhostButtonViewModel(parent, model, _dialogPresenter);
        }

        /// <summary>
        /// Returns false, leaving the offset unchanged, when there are no positions or all of them
        /// are already visible. Otherwise the new offset, in screens, is written to screenOffset.
        /// The visible range covers rows from currentScreenOffset times rows per screen, spanning
        /// revealedScreens times rows per screen.
        /// </summary>
        public bool ComputeScreenOffsetToMakeGridPositionsVisible(float revealedScreens, float currentScreenOffset, IEnumerable<GridPosition> gridPositions, out float screenOffset)
        {
            screenOffset = currentScreenOffset;

            var rows = gridPositions.Select(gp => gp.Row).ToList();
            if (rows.Count == 0)
                return false;

            var visibleRowsCount = PageLayoutSetting.GridDimension.Rows;
            var currentVisibleRowsRange = new BritezaRange<float>(currentScreenOffset * visibleRowsCount, revealedScreens * visibleRowsCount);

            var allRowsMin = Int32.MaxValue;
            var allRowsMax = Int32.MinValue;
            foreach (var r in rows)
            {
                if (allRowsMin > r)
                    allRowsMin = r;
                if (allRowsMax < r)
                    allRowsMax = r;
            }

            // With 4 rows per screen and offset 1 (rows 4 to 7): rows 2 and 3 start above the
            // range and give offset 2/4 = 0.5; rows 9 and 10 run past it and give (10 - 4 + 1)/4 =
            // 1.75; rows 5 and 6 are already visible and give false.
            if (allRowsMax - allRowsMin <= currentVisibleRowsRange.Length)
            {
                // They all fit
                if (allRowsMin <= currentVisibleRowsRange.Location)
                    screenOffset = allRowsMin / (float)visibleRowsCount;
                else if (allRowsMax > currentVisibleRowsRange.Location + currentVisibleRowsRange.Length - 1)
                    screenOffset = (allRowsMax - currentVisibleRowsRange.Length + 1) / visibleRowsCount;
                else
                    return false;
            }
            else
            {
                // They won't all fit; maximize overlap

                int visibleRows = (int)Math.Round(currentVisibleRowsRange.Length);

                // When the rows span more than one view, every start from the minimum row onward
                // is tried to find the window holding the most requested rows. A strict
                // greater-than keeps the earliest start on a tie. For example, rows 0, 1 and 10
                // with 4 visible rows choose start 0.
                int startingRow = allRowsMin;
                int maxOverlap = 0;

                for (int testStartingRow = allRowsMin; testStartingRow <= allRowsMax - visibleRows + 1; testStartingRow++)
                {
                    var testRange = new BritezaRange<int>(testStartingRow, visibleRows);

                    int testOverlap = rows.Count(row => row >= testRange.Location && row < (testRange.Location + testRange.Length));

                    if (testOverlap > maxOverlap)
                    {
                        maxOverlap = testOverlap;
                        startingRow = testStartingRow;
                    }
                }

                // The chosen starting row is converted back to screens, so for example row 6 with
                // 4 rows per screen becomes 1.5.
                screenOffset = startingRow / (float)visibleRowsCount;
            }

            return true;
        }

        /// <summary>
        /// Forwards the change to the page set view model, adding this page's type.
        /// </summary>
        public void NotifyPageUiStateChanged(PageUiState state)
        {
            PageSetViewModel.NotifyPageUiStateChanged(state, PageLayout.Page.PageType);
        }

        /// <summary>
        /// Passes the product status to every element whose view model is an
        /// AccessibilitySelectableViewModel; other elements are skipped.
        /// </summary>
        public void RefreshPremiumSymbolStatus(ProductManagement.Snap.SnapProduct associatedProduct, bool enabled)
        {
            foreach (var vm in GridElementViewModels.Where(vm => vm.ElementViewModel is AccessibilitySelectableViewModel).Select(vm => (AccessibilitySelectableViewModel)vm.ElementViewModel))
            {
                vm.RefreshPremiumSymbolStatus(associatedProduct, enabled);
            }
        }

        //NOTE: While the timings are dependent on the visualizer, they are currently useful across differing page types.  That may change in the future, in which case
        // we would want to break these out into the grid/toolbar/message bar view models respectively.

        private static readonly double _defaultPreviewTimerMs = 350;
        /// <summary>
        /// Instance timings start at the static defaults and are rescaled only by
        /// EnableContentDeveloperPresets. The defaults and fixed values below are shared by all
        /// page types.
        /// </summary>
        private double _previewTimerMs = _defaultPreviewTimerMs;
        private static readonly double _increasedSpeedPreviewTimerMsMultiplier = .29f;

        public static float DragPreviewHoldRadius
        {
            get { return 50; }
        }

        public double PreviewTimerMs
        {
            get { return _previewTimerMs; }
            private set
            {
                if (_previewTimerMs == value)
                    return;

                _previewTimerMs = value;
                this.RaisePropertyChanged(() => PreviewTimerMs);
            }
        }

        public static float PreviewTimerDragThreshold
        {
            get { return 2; }
        }

        public static double ResizePreviewTimerMs
        {
            get { return 175; }
        }

        private static readonly double _defaultRepositionAnimationDurationMs = 350;
        private double _repositionAnimationDurationMs = _defaultRepositionAnimationDurationMs;
        private static readonly double _increasedSpeedRepositionAnimationDurationMsMultiplier = .14f;

        public double RepositionAnimationDurationMs
        {
            get { return _repositionAnimationDurationMs; }
            private set
            {
                if (_repositionAnimationDurationMs == value)
                    return;

                _repositionAnimationDurationMs = value;
                this.RaisePropertyChanged(() => RepositionAnimationDurationMs);
            }
        }

        private static readonly double _defaultResizeRepositionAnimationDurationMs = 875;
        private double _resizeRepositionAnimationDurationMs = _defaultResizeRepositionAnimationDurationMs;
        private static readonly double _increasedSpeedResizeRepositionAnimationDurationMsMultiplier = .11f;

        public double ResizeRepositionAnimationDurationMs
        {
            get { return _resizeRepositionAnimationDurationMs; }
            private set
            {
                if (_resizeRepositionAnimationDurationMs == value)
                    return;

                _resizeRepositionAnimationDurationMs = value;
                this.RaisePropertyChanged(() => ResizeRepositionAnimationDurationMs);
            }
        }

        private static readonly double _defaultHoldTimerMs = 250;
        private double _holdTimerMs = _defaultHoldTimerMs;
        private static readonly double _increasedSpeedHoldTimerMsMultiplier = .4f;

        public double HoldTimerMs
        {
            get { return _holdTimerMs; }
            private set
            {
                if (_holdTimerMs == value)
                    return;

                _holdTimerMs = value;
                this.RaisePropertyChanged(() => HoldTimerMs);
            }
        }

        public float ResizeFrameWidth
        {
            get { return 3; }
        }

        public float ResizeHandleDotDiameter
        {
            get { return 14; }
        }

        public BritezaColor ResizeFrameColor
        {
            get { return BritezaColors.Teal; }
        }

        public float ResizeHandleTouchRadius
        {
            get { return 30; }
        }

        /// <summary>
        /// Rows and columns are indexed 0 to 2 as near edge, middle and far edge. Only the four
        /// corners have handles, so an edge or centre hit gives None.
        /// </summary>
        private static readonly IReadOnlyList<IReadOnlyList<ResizeHandle>> ResizeHandleMatrix = new List<IReadOnlyList<ResizeHandle>>
        {
            new List<ResizeHandle> { ResizeHandle.TopLeft, ResizeHandle.None, ResizeHandle.TopRight },
            new List<ResizeHandle> { ResizeHandle.None, ResizeHandle.None, ResizeHandle.None },
            new List<ResizeHandle> { ResizeHandle.BottomLeft, ResizeHandle.None, ResizeHandle.BottomRight }
        };

        /// <summary>
        /// For message bars, returns a GridRect built from the visible row count, the column count
        /// plus one and ElementPlacements.TotalRows, enumerated as grid positions. A reposition
        /// whose target covers any of these positions is rejected. Other page types reserve
        /// nothing.
        /// </summary>
        protected virtual IEnumerable<GridPosition> GetReservedRepositionGridPositionsForPageType()
        {
            if (PageLayout.Page.PageType == PageType.MessageBar)
                return new GridRect(0, PageLayout.PageLayoutSetting.GridDimension.Rows,
                    PageLayout.PageLayoutSetting.GridDimension.Columns + 1, PageLayout.ElementPlacements.TotalRows);

            return Enumerable.Empty<GridPosition>();
        }

        //NOTE: Drag n' Drop move mode

        private Tuple<GridPosition, GridCursorPosition, Func<IEditOperation>> _proposedReposition;

        /// <summary>
        /// Asks the layout to validate the target and to supply a factory for the move operation. A
        /// valid, unreserved target is remembered together with the item's current position. The
        /// validated cursor is always returned so that the view can show it, even when the target
        /// is invalid.
        /// </summary>
        public GridCursorPosition ProposeReposition(GridCursorPosition gridCursorPosition, GridElementViewModel itemToMove)
        {
            var gridPosition = itemToMove.GridPosition;

            Func<IEditOperation> editOperationFactory;
            var validatedGridCursorPosition = PageLayout.ProposeRepositionOperation(gridPosition, gridCursorPosition, "MoveButtonOperationDescription", out editOperationFactory);

            bool IsGridCursorPositionReserved()
            {
                var candidateGridRect = new GridRect(validatedGridCursorPosition.GridPosition, validatedGridCursorPosition.GridSpan);
                return GetReservedRepositionGridPositionsForPageType().Any(gp => candidateGridRect.Contains(gp));
            }

            // An invalid or reserved target clears any earlier proposal, so a later
            // PerformReposition call fails.
            if (validatedGridCursorPosition.GridInsertionType == GridInsertionType.Invalid || IsGridCursorPositionReserved())
            {
                _proposedReposition = null;
            }
            else
            {
                _proposedReposition = new Tuple<GridPosition, GridCursorPosition, Func<IEditOperation>>(gridPosition, validatedGridCursorPosition, editOperationFactory);
            }
            return validatedGridCursorPosition;
        }

        /// <summary>
        /// Converts the dragged frame and touch point into a grid cursor position for the visible
        /// screens, then proposes it.
        /// </summary>
        public GridCursorPosition ProposeDragReposition(BritezaRect dragItemRect, BritezaPoint dragItemTouchPoint, GridElementViewModel itemToMove)
        {
            var gridCursorPosition = GridLayoutValues.GridCursorPositionForDrag(dragItemRect, dragItemTouchPoint,
                PageLayout.PageLayoutSetting.GridDimension.Columns, PageLayout.PageLayoutSetting.GridDimension.Rows, PageLayout.VisibleScreens, false);
            var ret = ProposeReposition(gridCursorPosition, itemToMove);

            // A multi-cell item whose first attempt was an invalid swap is retried once with the
            // final GridCursorPositionForDrag argument set to true.
            if (ret.GridInsertionType == GridInsertionType.Invalid && itemToMove.GridSpan.Area > 1 && (gridCursorPosition.GridInsertionType == GridInsertionType.Swap || gridCursorPosition.GridInsertionType == GridInsertionType.Swap))
            {
                gridCursorPosition = GridLayoutValues.GridCursorPositionForDrag(dragItemRect, dragItemTouchPoint,
                    PageLayout.PageLayoutSetting.GridDimension.Columns, PageLayout.PageLayoutSetting.GridDimension.Rows, PageLayout.VisibleScreens, true);
                ret = ProposeReposition(gridCursorPosition, itemToMove);
            }

            return ret;
        }

        /// <summary>
        /// Runs only the last proposal, and only when both the item's position and the cursor still
        /// match it; the proposal is consumed either way. The move is applied as a pending change
        /// that must later be committed or reverted.
        /// </summary>
        public bool PerformReposition(GridCursorPosition gridCursorPosition, GridElementViewModel itemToMove)
        {
            if (_proposedReposition == null || !itemToMove.GridPosition.Equals(_proposedReposition.Item1) || !gridCursorPosition.Equals(_proposedReposition.Item2))
                return false;

            var operation = _proposedReposition.Item3();
            _proposedReposition = null;

            if (operation == null)
                return false;

            // During Perform and Revert _repositionOperation is non-null, so no scrolling happens.
            // After Commit the field is null, so later executions of the stored operation scroll
            // its positions into view.
            Action<PageLayout, IEnumerable<GridPosition>> uiUpdateAction = (pageLayout, gridPositions) =>
            {
                if (_repositionOperation == null)
                    PageSetViewModel.MakeGridPositionsVisible(pageLayout, gridPositions);
            };

            _repositionOperation = new ViewModelMoveElementPlacementsOperation(operation, PageLayout, () => itemToMove.GridPosition.AsEnumerable(), uiUpdateAction);
            // Opens pending updates for the layout. Each successful Perform is paired with exactly
            // one EndPageLayoutPendingUpdates call, in RevertReposition or CommitReposition.
            PageSetViewModel.BeginPageLayoutPendingUpdates(PageLayout);
            _repositionOperation.ExecuteAndInvert();
            return true;
        }

        /// <summary>
        /// Executing the inverted operation again undoes the pending move. Does nothing when no
        /// move is pending.
        /// </summary>
        public void RevertReposition()
        {
            if (_repositionOperation != null)
            {
                _repositionOperation.ExecuteAndInvert();
                _repositionOperation = null;
                PageSetViewModel.EndPageLayoutPendingUpdates(PageLayout);
            }
        }

        /// <summary>
        /// Persists the pending move and hands it to the editor's EditingContext for this page,
        /// then closes the pending updates.
        /// </summary>
        public void CommitReposition()
        {
            if (_repositionOperation != null)
            {
                _repositionOperation.Persist();
                PageLayout.Page.PageSet.Editor.EditingContext.AddOperation(_repositionOperation, PageLayout.Page, false);
                _repositionOperation = null;
                PageSetViewModel.EndPageLayoutPendingUpdates(PageLayout);
            }
        }

        /// <summary>
        /// Non-null only between a successful PerformReposition and its commit or revert.
        /// </summary>
        private IEditOperation _repositionOperation;

        //NOTE: Drag n' Drop resize mode

        protected virtual IEnumerable<GridPosition> GetReservedResizeGridPositionsForPageType()
        {
            // For message bars, reserves a GridRect built from the visible row count, the column
            // count and TotalRows minus one; the factory must keep the resized item out of these
            // positions. Other page types reserve nothing.
            if (PageLayout.Page.PageType == PageType.MessageBar)
                return new GridRect(0, PageLayout.PageLayoutSetting.GridDimension.Rows,
                    PageLayout.PageLayoutSetting.GridDimension.Columns, PageLayout.ElementPlacements.TotalRows - 1);

            return Enumerable.Empty<GridPosition>();
        }

        private Tuple<GridPosition, GridCursorPosition, Func<IEditOperation>> _proposedResize;

        /// <summary>
        /// An unchanged rectangle, or one the layout cannot build a resize operation for, clears
        /// the proposal and returns an Invalid cursor. Otherwise it returns a Swap cursor spanning
        /// the new rectangle.
        /// </summary>
        public GridCursorPosition ProposeResize(GridRect newGridRect, GridElementViewModel itemToResize)
        {
            var gridRect = itemToResize.ElementPlacement.GridRect;
            if (gridRect.Equals(newGridRect))
            {
                _proposedResize = null;
                return new GridCursorPosition { GridInsertionType = GridInsertionType.Invalid };
            }

            int leftOffset, rightOffset, topOffset, bottomOffset;
            // Turns the old and new rectangles into per-edge offsets, which is the form the
            // layout's resize factory takes.
            GridRect.ComputeEdgeOffsets(gridRect, newGridRect, out leftOffset, out rightOffset, out topOffset, out bottomOffset);

            var reservedGridPositions = GetReservedResizeGridPositionsForPageType();

            var resizeOperation = PageLayout.FactoryElementPlacementResizeOperation(gridRect.GridPosition,
                leftOffset, rightOffset, topOffset, bottomOffset, reservedGridPositions, Strings.ResizeButtonOperationDescription);

            if (resizeOperation == null)
            {
                _proposedResize = null;
                return new GridCursorPosition { GridInsertionType = GridInsertionType.Invalid };
            }

            var gridCursorPosition = new GridCursorPosition
            {
                GridInsertionType = GridInsertionType.Swap,
                GridPosition = newGridRect.GridPosition,
                GridSpan = newGridRect.GridSpan
            };

            // The operation is built once, here, and the factory just returns it. The proposal is
            // keyed on the item's current position, as a reposition proposal is.
            _proposedResize = new Tuple<GridPosition, GridCursorPosition, Func<IEditOperation>>(itemToResize.GridPosition, gridCursorPosition, () => resizeOperation);
            return gridCursorPosition;
        }

        /// <summary>
        /// Converts the dragged frame into a grid rectangle across the visible screens before
        /// proposing it.
        /// </summary>
        public GridCursorPosition ProposeDragResize(BritezaRect newFrame, GridElementViewModel itemToResize)
        {
            var newGridRect = GridLayoutValues.GridRectForRect(newFrame, PageLayout.PageLayoutSetting.GridDimension.Columns, PageLayout.PageLayoutSetting.GridDimension.Rows, PageLayout.VisibleScreens);
            return ProposeResize(newGridRect, itemToResize);
        }

        /// <summary>
        /// Mirrors PerformReposition: the proposal must match and is consumed, and the resize is
        /// applied as a pending change that must be committed or reverted, with the same scroll
        /// suppression while it is pending.
        /// </summary>
        public bool PerformResize(GridCursorPosition gridCursorPosition, GridElementViewModel itemToMove)
        {
            if (_proposedResize == null || !itemToMove.GridPosition.Equals(_proposedResize.Item1) || !gridCursorPosition.Equals(_proposedResize.Item2))
                return false;

            var operation = _proposedResize.Item3();
            _proposedResize = null;

            if (operation == null)
                return false;

            Action<PageLayout, IEnumerable<GridPosition>> uiUpdateAction = (pageLayout, gridPositions) =>
            {
                if (_resizeOperation == null)
                    PageSetViewModel.MakeGridPositionsVisible(pageLayout, gridPositions);
            };

            PageSetViewModel.BeginPageLayoutPendingUpdates(PageLayout);
            _resizeOperation = new ViewModelMoveElementPlacementsOperation(operation, PageLayout, () => itemToMove.GridPosition.AsEnumerable(), uiUpdateAction);
            _resizeOperation.ExecuteAndInvert();
            
            return true;
        }

        public void RevertResize()
        {
            if (_resizeOperation != null)
            {
                _resizeOperation.ExecuteAndInvert();
                _resizeOperation = null;
                PageSetViewModel.EndPageLayoutPendingUpdates(PageLayout);
            }
        }

        public void CommitResize()
        {
            if (_resizeOperation != null)
            {
                _resizeOperation.Persist();
                PageLayout.Page.PageSet.Editor.EditingContext.AddOperation(_resizeOperation, PageLayout.Page, false);
                _resizeOperation = null;
                PageSetViewModel.EndPageLayoutPendingUpdates(PageLayout);
            }
        }

        private IEditOperation _resizeOperation;

        /// <summary>
        /// The drag point is first held on the item's own screen. The frame is then rebuilt with
        /// the corner opposite the handle fixed, and never shrinks below one nominal cell. Finally
        /// the drag point is pulled inside the new frame.
        /// </summary>
        public void UpdateDragResizeFrame(GridPosition resizeItemGridPosition, ref BritezaPoint dragPoint, ref BritezaRect frame, ref ResizeHandle resizeHandle)
        {
            var resizeItemScreen = resizeItemGridPosition.Row / PageLayoutSetting.GridDimension.Rows;
            dragPoint = GridLayoutValues.ConstrainPointToScreen(dragPoint, resizeItemScreen,
                PageLayoutSetting.GridDimension.Columns, PageLayoutSetting.GridDimension.Rows);

            var nominalSize = GridLayoutValues.NominalSize;

            float newX, newY, newWidth, newHeight;
            switch (resizeHandle)
            {
                // Left and top edges move with the point. Below the minimum size, the origin is
                // pushed back so the right and bottom edges stay put. For example, frame x 100 and
                // width 200 (right edge 300), dragged to x 280 with nominal width 100, gives width
                // 20, raised to 100 at x 200, so the right edge stays 300.
                case ResizeHandle.TopLeft:
                    newX = dragPoint.X;
                    newY = dragPoint.Y;
                    newWidth = frame.Size.Width + frame.Location.X - dragPoint.X;
                    newHeight = frame.Size.Height + frame.Location.Y - dragPoint.Y;

                    if (newWidth < nominalSize.Width)
                    {
                        newX -= (nominalSize.Width - newWidth);
                        newWidth = nominalSize.Width;
                    }

                    if (newHeight < nominalSize.Height)
                    {
                        newY -= (nominalSize.Height - newHeight);
                        newHeight = nominalSize.Height;
                    }

                    break;
                case ResizeHandle.TopRight:
                    newX = frame.Location.X;
                    newY = dragPoint.Y;
                    newWidth = dragPoint.X - frame.Location.X;
                    newHeight = frame.Size.Height + frame.Location.Y - dragPoint.Y;

                    if (newWidth < nominalSize.Width)
                        newWidth = nominalSize.Width;

                    if (newHeight < nominalSize.Height)
                    {
                        newY -= (nominalSize.Height - newHeight);
                        newHeight = nominalSize.Height;
                    }
                    break;
                case ResizeHandle.BottomLeft:
                    newX = dragPoint.X;
                    newY = frame.Location.Y;
                    newWidth = frame.Size.Width + frame.Location.X - dragPoint.X;
                    newHeight = dragPoint.Y - frame.Location.Y;

                    if (newWidth < nominalSize.Width)
                    {
                        newX -= (nominalSize.Width - newWidth);
                        newWidth = nominalSize.Width;
                    }

                    if (newHeight < nominalSize.Height)
                        newHeight = nominalSize.Height;

                    break;
                case ResizeHandle.BottomRight:
                    newX = frame.Location.X;
                    newY = frame.Location.Y;
                    newWidth = dragPoint.X - frame.Location.X;
                    newHeight = dragPoint.Y - frame.Location.Y;

                    if (newWidth < nominalSize.Width)
                        newWidth = nominalSize.Width;

                    if (newHeight < nominalSize.Height)
                        newHeight = nominalSize.Height;

                    break;
                // None or an unknown handle asserts in debug builds and returns with the frame
                // unchanged; the drag point has already been constrained to the screen.
                default:
                    Debug.Assert(false);
                    return;
            }

            frame = new BritezaRect(newX, newY, newWidth, newHeight);
            dragPoint = dragPoint.ConstrainToRect(frame);
        }

        /// <summary>
        /// The point is measured against a rectangle of rectSize starting at zero. For example,
        /// size 200 by 100 with radius 30 and point (10, 90) gives row 2 (90 is past 70) and column
        /// 0, which is BottomLeft.
        /// </summary>
        public ResizeHandle ComputeResizeHandle(BritezaPoint point, BritezaSize rectSize, float handleRadius)
        {
            var row = point.Y < handleRadius ? 0 : point.Y > rectSize.Height - handleRadius ? 2 : 1;
            var column = point.X < handleRadius ? 0 : point.X > rectSize.Width - handleRadius ? 2 : 1;
            return ResizeHandleMatrix[row][column];
        }

        /// <summary>
        /// Does nothing outside Editing. Given explicit drag points, a single attempt is made and a
        /// miss simply returns. With random points, it keeps drawing until one move is performed
        /// and committed, or until a bounded number of attempts has been made.
        /// </summary>
        public void PerformRandomDragNDrop(Random random = null, int screenLimit = 0, Tuple<BritezaPoint, BritezaPoint> dragPoints = null)
        {
            if (PageLayout.Mode != PageSetMode.Edit)
                return;

            // With no explicit points and no generator, a fresh Random is created; explicit points
            // need no generator.
            if (random == null && dragPoints == null)
                random = new Random();

            var dimension = PageLayout.PageLayoutSetting.GridDimension;
            var visibleColumns = dimension.Columns;
            var visibleRows = dimension.Rows;
            var visibleScreens = PageLayout.VisibleScreens;
            if (screenLimit > 0 && visibleScreens > screenLimit)
                visibleScreens = screenLimit;

            // Pixel extent of one screen. For example, 4 columns of width 100 with margin 10, zero
            // offset and zero final margin give 4 * 110 - 10 = 430.
            var xMax = GridLayoutValues.Offset.X + visibleColumns * (GridLayoutValues.NominalSize.Width + GridLayoutValues.Margin) - GridLayoutValues.Margin + GridLayoutValues.FinalMargin.Width;
            var yMax = GridLayoutValues.Offset.Y + visibleRows * (GridLayoutValues.NominalSize.Height + GridLayoutValues.Margin) - GridLayoutValues.Margin + GridLayoutValues.FinalMargin.Height;
            var yMaxWithScreens = yMax * visibleScreens;

            // One attempt per pair of start and end cells bounds the random search.
            var cellCount = visibleColumns * visibleRows * visibleScreens;
            // For example, a 4 by 3 grid over 2 screens has 24 cells and allows 576 attempts.
            var maxAttempts = cellCount * cellCount;

            for (var attempt = 0; attempt < maxAttempts; attempt++)
            {
                // Explicit points replace the random draw. A miss with explicit points returns at
                // once, so they are tried only once.
                var dragStartPoint = dragPoints?.Item1 ?? new BritezaPoint(random.Next((int)xMax), random.Next((int)yMaxWithScreens));

                float x, y;
                var dragStartPosition = GridLayoutValues.GridPositionForPoint(dragStartPoint, visibleColumns, visibleRows, visibleScreens, out x, out y);

                GridPosition itemToMove = new GridPosition();
                // A start point on an empty cell is skipped; otherwise itemToMove receives the
                // position of the element covering that cell.
                if (!PageLayout.ElementPlacements.GetPositionOfOccupyingItem(dragStartPosition, out itemToMove))
                {
                    if (dragPoints != null)
                        return;

                    continue;
                }

                var vm = GridElementViewModels.Get(itemToMove);

                var origFrame = GridLayoutValues.RectForGridPosition(vm.GridPosition, vm.GridSpan, visibleRows, yMax);

                var dragEndPoint = dragPoints?.Item2 ?? new BritezaPoint(random.Next((int)xMax), random.Next((int)yMaxWithScreens));

                // The drag delta moves the item's frame, which is clamped so it stays within the
                // total width and the height of all screens.
                var deltaX = dragEndPoint.X - dragStartPoint.X;
                var newX = origFrame.Location.X + deltaX;
                if (newX < 0)
                    newX = 0;
                else if (newX > xMax - origFrame.Size.Width)
                    newX = xMax - origFrame.Size.Width;

                var deltaY = dragEndPoint.Y - dragStartPoint.Y;
                var newY = origFrame.Location.Y + deltaY;
                if (newY < 0)
                    newY = 0;
                else if (newY > yMaxWithScreens - origFrame.Size.Height)
                    newY = yMaxWithScreens - origFrame.Size.Height;

                var newFrame = new BritezaRect(new BritezaPoint(newX, newY), origFrame.Size);
                // The touch point is passed relative to the new frame, as ProposeDragReposition
                // expects.
                var dragDropPoint = new BritezaPoint(dragEndPoint.X - newFrame.Location.X, dragEndPoint.Y - newFrame.Location.Y);
                var proposal = ProposeDragReposition(newFrame, dragDropPoint, vm);
                if (proposal.GridInsertionType == GridInsertionType.Invalid)
                {
                    if (dragPoints != null)
                        return;

                    continue;
                }

                // The first valid proposal is performed and committed straight away, and the loop
                // ends.
                PerformReposition(proposal, vm);
                CommitReposition();
                break;
            }
        }

        // NOTE: Troubleshooting, useful

        private UITimer _randomDragAndDropTimer;

        /// <summary>
        /// Ignored if a run is already active. Each tick stops the timer, performs one random move,
        /// checks the persisted layout and then restarts, so ticks never overlap.
        /// </summary>
        public void StartRepeatedRandomDragAndDrop(int screenLimit = 3, int delayIntervalMs = 10)
        {
            if (_randomDragAndDropTimer != null)
                return;

            var random = new Random();
            var timer = new UITimer(_mainThreadDispatcher);
            Action timerAction = null;

            // timerAction is declared as null first so that the lambda can pass itself back to
            // timer.Start.
            timerAction = () =>
            {
                timer.Stop();
                PerformRandomDragNDrop(random, screenLimit, null);
                PageSetUtilities.CheckPersistedLayoutSanity(PageLayout.Page, false);
                timer.Start(delayIntervalMs, timerAction);
            };
            // The first move runs synchronously, before the timer is stored in
            // _randomDragAndDropTimer.
            timerAction();

            _randomDragAndDropTimer = timer;
        }

        /// <summary>
        /// Stops and disposes the timer and clears the field, so a later Start can create a new
        /// one.
        /// </summary>
        public void StopRepeatedRandomDragAndDrop()
        {
            if (_randomDragAndDropTimer == null)
                return;

            _randomDragAndDropTimer.Stop();
            _randomDragAndDropTimer.Dispose();
            _randomDragAndDropTimer = null;
        }

        public void ToggleRepeatedRandomDragAndDrop()
        {
            if (_randomDragAndDropTimer == null)
                StartRepeatedRandomDragAndDrop();
            else
                StopRepeatedRandomDragAndDrop();
        }

        /// <summary>
        /// Declares which model property feeds which view model property for each source type.
        /// Several targets have private setters, so these bindings are the only outside writers of
        /// those values.
        /// </summary>
        static GridViewModel()
        {
            var ubd = new SimpleOneWayBindingDescription<GridViewModel, UserSettings>();
            ubd.Add((vm => vm.AccessMethodType), (m => m.AccessMethodType));
            ubd.Add((vm => vm.TouchNavigationType), (m => m.TouchNavigationType));
            ubd.Add((vm => vm.ScanningGroupScan), (m => m.ScanningGroupScan));
            UserSettingsBindingDescription = ubd;

            var pbd = new SimpleOneWayBindingDescription<GridViewModel, IPageSet>();
            // The live access method comes from the page set, while AccessMethodType above comes
            // from user settings.
            pbd.Add((vm => vm.LiveAccessMethodType), (m => m.AccessMethodType));
            pbd.Add((vm => vm.PageSetPageBackgroundColor), (m => m.PageBackgroundColor));
            pbd.Add((vm => vm.PageSetToolbarBackgroundColor), (m => m.ToolBarBackgroundColor));
            pbd.Add((vm => vm.PageSetMessageBarBackgroundColor), (m => m.MessageBarBackgroundColor));
            pbd.Add((vm => vm.PageSetToolbarLocation), (m => m.ToolbarLocation));
            PageSetBindingDescription = pbd;

            var spbd = new SimpleOneWayBindingDescription<GridViewModel, IPageSetSearchEngine>();
            spbd.Add((vm => vm.SearchHighlightButtonId), (m => m.CurrentButtonHighlightId));
            PageSetSearchBindingDescription = spbd;

            var plbd = new SimpleOneWayBindingDescription<GridViewModel, PageLayout>();
            plbd.Add((vm => vm.PageLayoutSetting), (m => m.PageLayoutSetting));
            plbd.Add((vm => vm.VisibleScreens), (m => m.VisibleScreens));
            plbd.Add((vm => vm.ContentScreens), (m => m.ContentScreens));
            plbd.Add((vm => vm.ScanGroups), (m => m.ScanGroups));
            PageLayoutBindingDescription = plbd;

            var pgbd = new SimpleOneWayBindingDescription<GridViewModel, Page>();
            pgbd.Add((vm => vm.Mode), (m => m.Mode));
            pgbd.Add((vm => vm.PageBackgroundColor), (m => m.BackgroundColor));
            PageBindingDescription = pgbd;

            var pubd = new SimpleOneWayBindingDescription<GridViewModel, PowerUserSettings>();
            pubd.Add((vm => vm.ScanGroupVisualizationType), (m => m.ScanningScanGroupVisualizationType));
            pubd.Add((vm => vm.EnableContentDeveloperPresets), (m => m.EnableContentDeveloperPresets));
            PowerUserSettingsBindingDescription = pubd;

            var slbd = new SimpleOneWayBindingDescription<GridViewModel, ISnapLayout>();
            // Each page type's grid values arrive separately, and
            // TryUpdateGridLayoutValuesForPageType picks the one for this page.
            slbd.Add((vm => vm.PageGridLayoutValues), (m => m.GridPageLayoutValues));
            slbd.Add((vm => vm.ToolbarGridLayoutValues), (m => m.ToolBarLayoutValues));
            slbd.Add((vm => vm.MessageBarGridLayoutValues), (m => m.MessageBarLayoutValues));
            SnapLayoutBindingDescription = slbd;

            // The shared search indicator colour is built from BritezaColors.Berry and 112, once
            // for all instances.
            SearchIndicatorColor = new BritezaColor(BritezaColors.Berry, 112);
        }
    }
}
