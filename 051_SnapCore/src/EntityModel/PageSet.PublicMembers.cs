/*
 * Exposes the page set's public state and operations: the special pages (home, dashboard, message
 * bar, keyboard), the editing mode, many display and scanning settings, and helpers that read or
 * store pages, images and audio in the SQLite database. Most settings read and write a shared
 * _properties object. Each of those setters returns early when the value is unchanged; otherwise
 * it writes the value, calls _properties.Save() and raises PropertyChanged, so observers only hear
 * of real changes. Special pages come from LoadPage, which goes through _pagesCache and sets the
 * page's page-set reference, and several are then kept in backing fields. The Mode setter
 * coordinates search, editing context, cached pages and the CopyTo helper in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using HtmlAgilityPack;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using SQLite.Net;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.SymbolColoring.Emf;
using Briteza.SymbolColoring.Interfaces;
using Topten.RichTextKit;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Sync;

namespace Snap.Core.EntityModel
{
    using ColorReplacementKey = Tuple<Guid, string, int?>;

    public partial class PageSet : ConnectionOwner<SQLiteConnection>, IPageSet
    {
        #region Properties

        /// <summary>
        /// Loaded from GetActiveHomePageId on first read and kept in _activeHomePage. Later reads
        /// return that stored page until the field is reset, so a changed home page id is not
        /// picked up by this getter on its own.
        /// </summary>
        public Page ActiveHomePage => _activeHomePage ?? (_activeHomePage = LoadPage(GetActiveHomePageId(), true));

        /// <summary>
        /// Not held in a backing field: each read calls LoadPage with the stored default id and
        /// relies on the page cache to avoid reloading from the database.
        /// </summary>
        public Page DefaultHomePage => LoadPage(_properties.DefaultHomePageUniqueId);

        /// <summary>
        /// The three checks are joined with ||, so the id counts as a home page if it matches the
        /// default, an override or the dynamic home page, and evaluation stops at the first match.
        /// </summary>
        public bool IsAHomePageId(Guid uniqueId) =>
            IsDefaultHomePageId(uniqueId) || IsOverriddenHomePageId(uniqueId) || IsDynamicHomePage(uniqueId);

        public void MaybeReplaceHomePage(
            Guid possibleCurrentHomePageUniqueId,
            Guid possibleNewHomePageUniqueId,
            Action<string> debugAction = null)
        {
        }

        public void MaybeReplaceDashboard(Page possibleCurrentDashboard, Page possibleNewDashboard, Action<string> debugAction = null)
        {
        }

        public Guid DynamicHomePageUniqueID
        {
            get => _dynamicHomePageUniqueID;
            set
            {
                // Assigning the same id raises no notifications and does not touch navigation.
                if (_dynamicHomePageUniqueID == value)
                    return;

                _dynamicHomePageUniqueID = value;

                // HomePageUniqueId and ActiveHomePage are notified alongside the id itself, so
                // bindings on the home page refresh as well as those on the raw id.
                OnPropertyChanged(nameof(HomePageUniqueId));
                OnPropertyChanged(nameof(ActiveHomePage));
                OnPropertyChanged(nameof(DynamicHomePageUniqueID));

                // navigate is computed before UpdateActiveHomePageIfNecessary runs, comparing the
                // navigator's current page with whatever ActiveHomePage returns at this moment. It
                // is true when the user is not currently on that page.
                var navigate = Navigator.CurrentPage != ActiveHomePage;

                UpdateActiveHomePageIfNecessary(navigate);
            }
        }

        /// <summary>
        /// In-memory state only: not written to _properties and not saved. The private setter means
        /// only PageSet code can change it, and the Equals guard stops duplicate notifications.
        /// </summary>
        public Page CurrentToolBar
        {
            get => _currentToolBar;
            private set
            {
                if (Equals(_currentToolBar, value))
                    return;

                _currentToolBar = value;
                OnPropertyChanged(nameof(CurrentToolBar));
            }
        }

        /// <summary>
        /// Represents the currently active language model for this PageSet.
        /// </summary>
        public ILanguageModel ActiveLanguageModel
        {
            get => _activeLanguageModel;
            private set
            {
                if (Equals(_activeLanguageModel, value))
                    return;

                _activeLanguageModel = value;
                OnPropertyChanged(nameof(ActiveLanguageModel));
            }
        }

        /// <summary>
        /// Loaded on first read and kept in _dashboard. DashboardUniqueId reads the stored id
        /// directly, so it is available without loading the page.
        /// </summary>
        public Page Dashboard => _dashboard ?? (_dashboard = LoadPage(_properties.DashboardUniqueId));
        public Guid DashboardUniqueId => _properties.DashboardUniqueId;

        /// <summary>
        /// Loaded with visible set to true and kept in _messageBar after the first read.
        /// </summary>
        public Page MessageBar => _messageBar ?? (_messageBar = LoadPage(_properties.MessageBarUniqueId, true));

        public Guid KeyboardPageId
        {
            get => _properties.DefaultKeyboardPageUniqueId;
            set
            {
                if (KeyboardPageId == value)
                    return;

                // Guid.Empty is ignored: the stored id and the cached page both stay as they were.
                if (value == Guid.Empty)
                {
                    // Don't allow empty...
                }
                else
                {
                    // The search index is reset and _keyboardPage cleared before the new id is
                    // stored and saved. Clearing the field makes the next KeyboardPage read go
                    // through LoadPage with the new id instead of returning the old page.
                    SearchEngine?.ResetIndex();
                    _keyboardPage = null;
                    _properties.DefaultKeyboardPageUniqueId = value;
                    _properties.Save();
                }

                // Both notifications are raised after either branch, including when an empty id
                // was ignored.
                OnPropertyChanged(nameof(KeyboardPage));
                OnPropertyChanged(nameof(KeyboardPageId));
            }
        }

        public ObservableCollection<GridDimensionInfo> PreferredGridDimensions
        {
            get => _properties.PreferredGridDimensions;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference
                // comparison: assigning a different collection with identical items still saves
                // and notifies.
                if (Equals(PreferredGridDimensions, value))
                    return;

                _properties.PreferredGridDimensions = value;
                _properties.Save();
                OnPropertyChanged(nameof(PreferredGridDimensions));
            }
        }


        /// <summary>
        /// Lazily loaded from the stored keyboard id; the KeyboardPageId setter clears
        /// _keyboardPage so a new id takes effect on the next read.
        /// </summary>
        public Page KeyboardPage => _keyboardPage ?? (_keyboardPage = LoadPage(_properties.DefaultKeyboardPageUniqueId, true));

        public PageSetMode Mode
        {
            get => _mode;
            set
            {
                // Setting the current mode again does nothing at all, not even the editing-context
                // event.
                if(_mode == value) 
                    return;
                
                // _inModeChange stays true for the whole switch and _prevMode records the mode
                // being left, so other members can tell a switch is in progress while the steps
                // below run.
                _inModeChange = true;

                var prevMode = _mode;
                var currMode = value;
                _prevMode = prevMode;

                if (prevMode == PageSetMode.Search)
                {
                    // Switching away from search mode clears the current search result
                    SearchEngine.ClearSearchResult();

                    // The flag is true when the page set marks search paths as accessible or the
                    // search engine forces accessible search. If the new mode supports the access
                    // method under that flag, the user's access method is restored from their
                    // saved settings.
                    if (ModeSupportsAccessMethod(value, ButtonSearchPathIsAccessible || SearchEngine.AccessibleSearchForceEnabled))
                    {
                        User.AccessMethodType = User.Settings.AccessMethodType;
                    }
                }
                
                // Raised before any page or _mode changes, so handlers still see the old mode in
                // place while the args carry the new one.
                CoreIoc.Provider.Resolve<IEditingContextService>().RaiseEditingContextAboutToChange(new EditingContextModeChangedArgs(value));
                // Each page already in the cache gets the new mode before _mode is updated and
                // Mode is notified. Pages loaded later do not pass through this loop.
                foreach (var page in _pagesCache.Values())
                    page.Mode = currMode;

                _mode = currMode;
                OnPropertyChanged(nameof(Mode));

                // Vocab planner state is updated only after the Mode notification has gone out.
                UpdateVocabPlannerEnabledForMode(currMode, true);

                // Because equal modes returned early, at most one of these two CopyTo branches
                // runs per switch: leaving CopyTo disposes and clears the helper, and entering it
                // creates a new one bound to the editor's editing context.
                if (prevMode == PageSetMode.CopyTo)
                {
                    CopyToMode?.Dispose();
                    CopyToMode = null;
                }

                if (currMode == PageSetMode.CopyTo)
                {
                    CopyToMode = new CopyToMode(Editor.EditingContext, this);
                }

                // The timestamp uses local time and is taken before the in-change flag is cleared,
                // which is the last step.
                _timeAtLastModeChange = DateTime.Now;
                _inModeChange = false;
            }
        }

        public ICopyToMode CopyToMode
        {
            // Assigned by the Mode setter when entering or leaving CopyTo mode; null while in any
            // other mode after such a switch.
            get => _copyToMode;
            private set
            {
                if (Equals(_copyToMode, value))
                    return;

                _copyToMode = value;
                OnPropertyChanged(nameof(CopyToMode));
            }
        }

        /// <summary>
        /// In-memory only; unlike the _properties-backed settings below it is never saved.
        /// </summary>
        public bool WhiteboardEditing
        {
            get => _whiteboardEditing;
            set
            {
                if (_whiteboardEditing == value)
                    return;

                _whiteboardEditing = value;
                OnPropertyChanged(nameof(WhiteboardEditing));
            }
        }

        public IButtonModeStateDelegateOwner ButtonModeStateDelegateOwner
        {
            get => _buttonDelegateOwner;
            private set
            {
                if (Equals(_buttonDelegateOwner, value))
                    return;

                _buttonDelegateOwner = value;
                OnPropertyChanged(nameof(ButtonModeStateDelegateOwner));
            }
        }

        /// <summary>
        /// Persisted setting: the guard reads through the getter, so it compares against the stored
        /// value. Each real change saves the whole _properties object before notifying, so changing
        /// several settings in a row saves once per setting.
        /// </summary>
        public bool MessageBarVisible
        {
            get => _properties.MessageBarVisible;
            set
            {
                if (MessageBarVisible == value)
                    return;
                _properties.MessageBarVisible = value;
                _properties.Save();
                OnPropertyChanged(nameof(MessageBarVisible));
            }
        }

        public ToolbarLocation ToolbarLocation
        {
            get => _properties.ToolbarLocation;
            set
            {
                if (ToolbarLocation == value)
                    return;
                _properties.ToolbarLocation = value;
                _properties.Save();
                OnPropertyChanged(nameof(ToolbarLocation));
            }
        }

        public bool SceneVisible
        {
            get => _properties.SceneVisible;
            set
            {
                if (SceneVisible == value)
                    return;
                _properties.SceneVisible = value;
                _properties.Save();
                OnPropertyChanged(nameof(SceneVisible));
            }
        }

        public bool GridVisible
        {
            get => true;
            set
            {
                if (GridVisible == value)
                    return;
                _properties.GridVisible = value;
                _properties.Save();
                OnPropertyChanged(nameof(GridVisible));
            }
        }

        public BritezaColor PageBackgroundColor
        {
            get => _properties.PageBackgroundColor;
            set
            {
                if (Equals(PageBackgroundColor, value))
                    return;
                _properties.PageBackgroundColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(PageBackgroundColor));
            }
        }

        public BritezaColor MessageBarBackgroundColor
        {
            get => _properties.MessageBarBackgroundColor;
            set
            {
                if (Equals(MessageBarBackgroundColor, value))
                    return;
                _properties.MessageBarBackgroundColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(MessageBarBackgroundColor));
            }
        }

        public BritezaColor ToolBarBackgroundColor
        {
            get => _properties.ToolBarBackgroundColor;
            set
            {
                if (Equals(ToolBarBackgroundColor, value))
                    return;
                _properties.ToolBarBackgroundColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(ToolBarBackgroundColor));
            }
        }

        public string FontFamily
        {
            get => _properties.FontFamily;
            set
            {
                // Ordinal comparison is case-sensitive: changing "Arial" to "arial" counts as a
                // change and saves, while two nulls compare equal and return early.
                if (String.Equals(FontFamily, value, StringComparison.Ordinal))
                    return;
                _properties.FontFamily = value;
                _properties.Save();
                OnPropertyChanged(nameof(FontFamily));
            }
        }

        public string MessageWindowFontFamily
        {
            get => _properties.MessageWindowFontFamily;
            set
            {
                if (String.Equals(MessageWindowFontFamily, value, StringComparison.Ordinal))
                    return;
                _properties.MessageWindowFontFamily = value;
                _properties.Save();
                OnPropertyChanged(nameof(MessageWindowFontFamily));
            }
        }

        public float FontSize
        {
            get => _properties.FontSize;
            set
            {
                // Exact float equality: 12f to 12.0001f is a change and triggers a save.
                if (FontSize == value)
                    return;
                _properties.FontSize = value;
                _properties.Save();
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public BritezaFontStyle FontStyle
        {
            get => _properties.FontStyle;
            set
            {
                if (FontStyle == value)
                    return;
                _properties.FontStyle = value;
                _properties.Save();
                OnPropertyChanged(nameof(FontStyle));
            }
        }

        public SmartSymLayout SmartSymLayout
        {
            get => _properties.SmartSymLayout;
            set
            {
                if (SmartSymLayout == value)
                    return;
                _properties.SmartSymLayout = value;
                _properties.Save();
                OnPropertyChanged(nameof(SmartSymLayout));
            }
        }

        public BritezaColor MessageWindowTextColor
        {
            get => _properties.MessageWindowTextColor;
            set
            {
                if (Equals(MessageWindowTextColor, value))
                    return;
                _properties.MessageWindowTextColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(MessageWindowTextColor));
            }
        }

        public float MessageWindowFontSize
        {
            get => _properties.MessageWindowFontSize;
            set
            {
                if (MessageWindowFontSize == value)
                    return;
                _properties.MessageWindowFontSize = value;
                _properties.Save();
                OnPropertyChanged(nameof(MessageWindowFontSize));
            }
        }

        public float GridMarginFactor
        {
            get => _properties.GridMarginFactor;
            set
            {
                if (GridMarginFactor == value)
                    return;
                _properties.GridMarginFactor = value;
                _properties.Save();
                OnPropertyChanged(nameof(GridMarginFactor));
            }
        }

        public LinkIndicatorStyle LinkIndicatorStyle
        {
            get => _properties.LinkIndicatorStyle;
            set
            {
                if (LinkIndicatorStyle == value)
                    return;
                _properties.LinkIndicatorStyle = value;
                _properties.Save();
                OnPropertyChanged(nameof(LinkIndicatorStyle));
            }
        }

        public bool? PreferNavigationButtons
        {
            get => _properties.PreferNavigationButtons;
            set
            {
                // The static Equals handles the nullable value: null against null returns early,
                // while null against false is treated as a change.
                if (Equals(PreferNavigationButtons, value))
                {
                    return;
                }

                _properties.PreferNavigationButtons = value;
                _properties.Save();
                OnPropertyChanged(nameof(PreferNavigationButtons));
            }
        }

        /// <summary>
        /// One of three persisted scan groups; GetScanGroupForPage chooses among them by page type.
        /// </summary>
        public PageSetScanGroup PagePageSetScanGroup
        {
            get => _properties.PagePageSetScanGroup;
            set
            {
                if (Equals(PagePageSetScanGroup, value))
                    return;

                _properties.PagePageSetScanGroup = value;
                _properties.Save();
                OnPropertyChanged(nameof(PagePageSetScanGroup));
            }
        }

        public PageSetScanGroup ToolbarPageSetScanGroup
        {
            get => _properties.ToolbarPageSetScanGroup;
            set
            {
                if (Equals(ToolbarPageSetScanGroup, value))
                    return;

                _properties.ToolbarPageSetScanGroup = value;
                _properties.Save();
                OnPropertyChanged(nameof(ToolbarPageSetScanGroup));
            }
        }

        public PageSetScanGroup MessageBarPageSetScanGroup
        {
            get => _properties.MessageBarPageSetScanGroup;
            set
            {
                if (Equals(MessageBarPageSetScanGroup, value))
                    return;
                
                _properties.MessageBarPageSetScanGroup = value;
                _properties.Save();
                OnPropertyChanged(nameof(MessageBarPageSetScanGroup));
            }
        }

        public event EventHandler PageSetScanGroupsUpdated;

        public BritezaColor MessageWindowBackgroundColor
        {
            get => _properties.MessageWindowBackgroundColor;
            set
            {
                if (Equals(MessageWindowBackgroundColor, value))
                    return;
                _properties.MessageWindowBackgroundColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(MessageWindowBackgroundColor));
            }
        }

        /// <summary>
        /// Read-only here; no setter is exposed for this value.
        /// </summary>
        public BritezaFontStyle MessageWindowFontStyle => _properties.MessageWindowFontStyle;

        public BritezaColor MessageWindowHighlightColor
        {
            get => _properties.MessageWindowHighlightColor;
            set
            {
                if (Equals(MessageWindowHighlightColor, value))
                {
                    return;
                }

                _properties.MessageWindowHighlightColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(MessageWindowHighlightColor));
            }
        }

        public bool ButtonSearchAllowDuplicateMatches
        {
            get => _properties.ButtonSearchAllowDuplicateMatches;
            set
            {
                if (ButtonSearchAllowDuplicateMatches == value)
                    return;

                _properties.ButtonSearchAllowDuplicateMatches = value;
                _properties.Save();
                OnPropertyChanged(nameof(ButtonSearchAllowDuplicateMatches));
            }
        }

        public bool ButtonSearchShowHiddenPaths
        {
            get => _properties.ButtonSearchShowHiddenPaths;
            set
            {
                if (ButtonSearchShowHiddenPaths == value)
                    return;

                _properties.ButtonSearchShowHiddenPaths = value;
                _properties.Save();
                OnPropertyChanged(nameof(ButtonSearchShowHiddenPaths));
            }
        }

        public bool ButtonSearchPathIsAccessible
        {
            get => _properties.ButtonSearchPathIsAccessible;
            set
            {
                if (ButtonSearchPathIsAccessible == value)
                    return;

                _properties.ButtonSearchPathIsAccessible = value;
                _properties.Save();
                OnPropertyChanged(nameof(ButtonSearchPathIsAccessible));
            }
        }

        /// <summary>
        /// When _properties holds no collection, the fallback is returned but not stored by this
        /// getter, so each read while it is null calls GetSchema_4_6_LanguageSettingsCollection
        /// again.
        /// </summary>
        public LanguageSettingsCollection LanguageSettingsCollection =>
            _properties.LanguageSettingsCollection ?? GetSchema_4_6_LanguageSettingsCollection();

        public bool MessageWindowLabelAboveSymbol => _properties.MessageWindowLabelAboveSymbol;

        public ObservableCollection<CommandHandler> OffscreenButton1Commands => _properties.OffscreenButton1Commands;

        public ObservableCollection<CommandHandler> OffscreenButton2Commands => _properties.OffscreenButton2Commands;

        public ISymbolPersonColors SymbolPersonColors
        {
            get => _properties.SymbolPersonColors;
            private set
            {
                if(Equals(SymbolPersonColors, value))
                    return;
                
                _properties.SymbolPersonColors = value;
                _properties.Save();
                // ColorReplacementInfoProvider is notified before SymbolPersonColors, so bindings
                // that use color replacement hear of the new colors once they are saved.
                OnPropertyChanged(nameof(ColorReplacementInfoProvider));
                OnPropertyChanged(nameof(SymbolPersonColors));
            }
        }

        public IBehaviorSupport ActiveBehaviorSupport
        {
            // In-memory only, like ActiveLanguageModel and AtlasUtilityPage; none of these is
            // written to _properties.
            get => _behaviorSupport;
            set
            {
                if (Equals(_behaviorSupport, value))
                    return;
                _behaviorSupport = value;
                OnPropertyChanged(nameof(ActiveBehaviorSupport));
            }
        }

        /// <summary>
        /// Represents the currently active <see cref="EntityModel.Atlas.AtlasUtilityPage"/>.
        /// </summary>
        public AtlasUtilityPage AtlasUtilityPage
        {
            get => _atlasUtilityPage;
            set
            {
                if (Equals(_atlasUtilityPage, value))
                    return;

                _atlasUtilityPage = value;
                OnPropertyChanged(nameof(AtlasUtilityPage));
            }
        }

        /// <summary>
        /// Returns whether the current Mode supports the currently set access method instead of just direct selection.
        /// </summary>
        public bool ModeSupportsAccessMethod() =>
            ModeSupportsAccessMethod(Mode, ButtonSearchPathIsAccessible || SearchEngine?.AccessibleSearchForceEnabled == true);

        public ICommand ShareCommand
        {
            // Returns the wrapper built by the setter, never the command that was assigned.
            get => _shareCommand;
            set
            {
                if (Equals(_shareCommand, value))
                {
                    return;
                }
                // The wrapper captures value: running it executes the supplied command if it is
                // not null, then, when a MessageWindow exists, posts its effective text as a
                // ShareMessageWindow utterance. The null-conditional skips both the text lookup
                // and the utterance when there is no message window.
                _shareCommand = new MessageWindowShareCommand(() =>
                {
                    value?.Execute(null);
                    MessageWindow?.OnUtterance(new Utterance(MessageWindow.GetEffectiveText(), UtteranceType.ShareMessageWindow));
                });
                OnPropertyChanged(nameof(ShareCommand));
            }
        }

        public ICommand PlayYouTubeVideoCommand
        {
            get => _playYouTubeVideoCommand;
            set
            {
                if (Equals(_playYouTubeVideoCommand, value))
                {
                    return;
                }

                _playYouTubeVideoCommand = value;
                OnPropertyChanged(nameof(PlayYouTubeVideoCommand));
            }
        }

        public AlertDialogFunc ShowAlertDialogHandler
        {
            get => _showAlertDialogDelegate;
            set
            {
                if (Equals(_showAlertDialogDelegate, value))
                    return;

                _showAlertDialogDelegate = value;
                OnPropertyChanged(nameof(ShowAlertDialogHandler));
            }
        }

        public bool UseDefaultScrollButtonStyle
        {
            // Scroll button settings live in a nested ScrollButtonStyle object; each setter
            // changes that object in place and then saves the whole _properties.
            get => _properties.ScrollButtonStyle.UseDefault;
            set
            {
                if (UseDefaultScrollButtonStyle == value) return;
                _properties.ScrollButtonStyle.UseDefault = value;
                _properties.Save();
                OnPropertyChanged(nameof(UseDefaultScrollButtonStyle));
            }
        }

        public BritezaColor ScrollButtonBackgroundColor
        {
            get => _properties.ScrollButtonStyle.BackgroundColor;
            set
            {
                if (Equals(ScrollButtonBackgroundColor, value)) return;
                _properties.ScrollButtonStyle.BackgroundColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(ScrollButtonBackgroundColor));
            }
        }

        public BritezaColor ScrollButtonBorderColor
        {
            get => _properties.ScrollButtonStyle.BorderColor;
            set
            {
                if (Equals(ScrollButtonBorderColor, value)) return;
                _properties.ScrollButtonStyle.BorderColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(ScrollButtonBorderColor));
            }
        }

        public BritezaColor ScrollButtonArrowColor
        {
            get => _properties.ScrollButtonStyle.ArrowColor;
            set
            {
                if (Equals(ScrollButtonArrowColor, value)) return;
                _properties.ScrollButtonStyle.ArrowColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(ScrollButtonArrowColor));
            }
        }

        public float ScrollButtonBorderWidth
        {
            get => _properties.ScrollButtonStyle.BorderWidth;
            set
            {
                if (ScrollButtonBorderWidth == value) return;
                _properties.ScrollButtonStyle.BorderWidth = value;
                _properties.Save();
                OnPropertyChanged(nameof(ScrollButtonBorderWidth));
            }
        }

        public BritezaColor LinkIndicatorCornerTabColor
        {
            get => _properties.LinkIndicatorCornerTabColor;
            set
            {
                if (Equals(LinkIndicatorCornerTabColor, value)) return;
                _properties.LinkIndicatorCornerTabColor = value;
                _properties.Save();
                OnPropertyChanged(nameof(LinkIndicatorCornerTabColor));
            }
        }

        #endregion

        #region Public Methods

        #region IPageSetInternal

        public bool RemoveImage(IBritezaImage image)
        {
            // A colorized image is unwrapped to its source so the stored image underneath is what
            // gets checked for removal.
            if (image is IColorizedImage img)
                image = img.Source;
            // Anything that is not a PageSetImage has no page-set storage, so it reports success.
            // A stored image is removed only when nothing else still references it, and its result
            // is returned.
            return !(image is PageSetImage psImage) || psImage.PageSetData.RemoveIfNotReferenced(this);
        }

        public IBritezaSound GetAudio(int pageSetAudioId, SoundMetadata metadata)
        {
            IBritezaSound audio = null;
            // An id of 0 means no audio: null is returned without querying the database.
            if (pageSetAudioId != 0)
            {
                var psd = GetPageSetData(pageSetAudioId);
                if (psd != null)
                {
                    audio = new PageSetAudio(psd, metadata);
                }
                else
                {
                    // A missing row is logged at information level and null is returned rather
                    // than throwing.
                    var message =
                        $"Failed to retrieve pageSetAudioId = {pageSetAudioId}. " +
                        "The DB is likely corrupt. Hopefully this happened in a pre-release build.";
                    _logger.LogInformation(message);
                }
            }
            return audio;
        }

        public IPageSetAudio SaveAudio(IBritezaSound audio)
        {
            // Audio that is already a PageSetAudio reuses its existing PageSetData. Any other
            // sound is wrapped in new data and a new PageSetAudio carrying its metadata.
            var psa = audio as PageSetAudio;
            var psd = psa?.PageSetData;
            if (psd == null)
            {
                psd = new PageSetData(audio);
                psa = new PageSetAudio(psd, audio?.Metadata);
            }
            // Returns null when the save reports failure, so callers must check before using the
            // result.
            return psd.Save(this) ? psa : null;
        }

        /// <summary>
        /// Mirrors RemoveImage: non-page-set audio reports success, and stored audio is removed
        /// only if it is no longer referenced.
        /// </summary>
        public bool RemoveAudio(IBritezaSound audio) =>
            !(audio is PageSetAudio psa) || psa.PageSetData.RemoveIfNotReferenced(this);

        public Page FactoryPage(PageType pageType, string title = null, IBritezaImage image = null, string language = null)
        {
            // The page is saved before PageAdded is raised, so handlers can already find it in the
            // database.
            var page = Page.Factory(this, pageType);
            page.Title = title;
            page.Image = image;
            page.Language = language;
            page.Save();

            InvokePageAdded(page);

            // Cache lookup by the new UniqueId, with the freshly built page supplied as the value
            // to use when the cache has no entry.
            return _pagesCache.Get(page.UniqueId, () => page);
        }

        public Page LoadPage(Guid uniqueId, bool visible = false)
        {
            // The loader runs only when the cache has to produce a value. It catches any exception
            // from the query, including no matching row, and returns null in that case.
            return _pagesCache.Get(uniqueId, () =>
            {
                Page page;
                try
                {
                    page = Execute(db => db.Get<Page>(p => p.UniqueId == uniqueId));
                }
                catch (Exception)
                {
                    return null;
                }

                // Set the page set reference ...
                page.__InternalSetPageSet(this);

                return page;
            });
        }

        public string GetPageName(Guid uniquePageId)
        {
            // The id is bound to the ? placeholder rather than formatted into the SQL; only the
            // column and table names come from the column descriptors.
            return Execute(db => db.ExecuteScalar<string>(
                $"SELECT {PageTitleCol.ColumnName} FROM {PageTitleCol.TableName} WHERE {PageUniqueIdCol.ColumnName} = ?", uniquePageId
            ));
        }
        
        /// <summary>
        /// Gets the symbol image of a page
        /// </summary>
        public IBritezaImage GetPageImage(Guid uniquePageId)
        {
            // Columns are aliased Item1 to Item4 so the query maps each row onto MutableTuple's
            // properties: image id, library symbol id, color data id and serialized person colors,
            // in that order.
            var query = new StringBuilder()
                .AppendLine("SELECT")
                .AppendLine($"{PagePageSetImageIdCol.ColumnName} AS Item1,")
                .AppendLine($"{PageLibrarySymbolIdCol.ColumnName} AS Item2,")
                .AppendLine($"{PageSymbolColorDataId.ColumnName} AS Item3,")
                .AppendLine($"{PageSerializedSymbolPersonColors.ColumnName} AS Item4")
                .AppendLine($"FROM {PagePageSetImageIdCol.TableName}")
                .AppendLine($"WHERE {PageUniqueIdCol.ColumnName} = ?")
                .ToString();
            // FirstOrDefault gives null when no page has this id, which the next check turns into
            // a null image.
            var tuple = Execute(db => db.Query<MutableTuple<int, int, int, string>>(query, uniquePageId).FirstOrDefault());
            if (tuple == null)
                return null;
            // The color data id and serialized person colors go to a SqlDataImageColorProvider, so
            // colors are resolved through this page set rather than stored on the image.
            return GetImage(tuple.Item1, tuple.Item2, new SqlDataImageColorProvider(this, tuple.Item3, tuple.Item4));
        }

        public int? GetCustomScanOrder(PageType pageType)
        {
            // A scan order of 0 means no custom order. For example, ScanOrder 3 returns 3,
            // ScanOrder 0 returns null, and a missing group gives cu = null, which also returns
            // null.
            var cu = GetScanGroupForPage(pageType)?.ScanOrder;
            return cu != 0 ? cu : null;
        }

        /// <inheritdoc />
        public bool GetScanGroupStayInside(PageType pageType)
        {
            // A page type without a scan group reports false.
            return GetScanGroupForPage(pageType)?.StayInside ?? false;
        }

        public string GetScanGroupAudioCueText(PageType pageType)
        {
            // Like the other scan-group getters below, this propagates null when the page type has
            // no group.
            return GetScanGroupForPage(pageType)?.AudioCueText;
        }

        public IBritezaSound GetScanGroupAudioCueRecording(PageType pageType)
        {
            return GetScanGroupForPage(pageType)?.AudioCueRecording;
        }

        public bool? GetScanGroupUseAudioCueRecording(PageType pageType)
        {
            return GetScanGroupForPage(pageType)?.UseAudioCueRecording;
        }

        /// <summary>
        /// Gets a page's scan group
        /// </summary>
        /// <param name="pageType">Who's scan group do you want?</param>
        /// <returns>The <see cref="PageType"/>'s scan group</returns>
        public PageSetScanGroup GetScanGroupForPage(PageType pageType)
        {
            // Grid and both Atlas page types share the page scan group. PageType.None and any
            // unlisted type get null, which the getters above turn into their defaults.
            switch (pageType)
            {
                case PageType.ToolBar:
                    return ToolbarPageSetScanGroup;
                case PageType.Grid:
                case PageType.AtlasFolder:
                case PageType.AtlasActivity:
                    return PagePageSetScanGroup;
                case PageType.MessageBar:
                    return MessageBarPageSetScanGroup;
                case PageType.None:
                default:
                    return null;
            }
        }

        #endregion


        #region IPageSet

        /// <inheritdoc />
        public IColorReplacementInfo GetColorReplacementInfo(string identifier, byte[] symbolData)
        {
            // Delegates to ColorReplacementInfoProvider, so the result reflects the current
            // SymbolPersonColors.
            return ColorReplacementInfoProvider.GetColorReplacementInfo(identifier, symbolData);
        }

        #endregion

        #region Editing support

        /// <summary>
        /// These factories only build operation objects bound to this page set with a description
        /// key; nothing is applied or saved here.
        /// </summary>
        public IEditOperation FactoryAddRemovePageOperation(Page page, string descriptionKey) =>
            new AddRemovePageOperation(this, page, descriptionKey);

        public IEditOperation FactoryAddRemovePreferredGridDimensionOperation(GridDimensionInfo gdi, string descriptionKey, int index = -1) =>
            new AddRemovePreferredGridDimensionOperation(this, gdi, descriptionKey, index);

        public IEditOperation FactoryUpdatePageSetScanGroupOrderOperation(
            PageSetScanGroup pageSetScanGroup, int newOrder, string descriptionKey) =>
            new UpdatePageSetScanGroupOrderOperation(this, pageSetScanGroup, newOrder, descriptionKey);

        /// <inheritdoc />
        public IEditOperation FactoryUpdatePageSetScanGroupStayInsideOperation(
            PageSetScanGroup pageSetScanGroup, bool stayInside, string descriptionKey) =>
            new UpdatePageSetScanGroupStayInsideOperation(this, pageSetScanGroup, stayInside, descriptionKey);

        public IEditOperation FactoryUpdatePageSetScanGroupAudioCueTextOperation(
            PageSetScanGroup pageSetScanGroup, string newText, string descriptionKey) =>
            new UpdatePageSetScanGroupAudioCueTextOperation(this, pageSetScanGroup, newText, descriptionKey);

        public IEditOperation FactoryUpdatePageSetScanGroupAudioCueRecordingOperation(
            PageSetScanGroup pageSetScanGroup, IBritezaSound newRecording, string descriptionKey) =>
            new UpdatePageSetScanGroupAudioCueRecordingOperation(this, pageSetScanGroup, newRecording, descriptionKey);

        public IEditOperation FactoryUpdatePageSetScanGroupUseAudioCueRecordingOperation(
            PageSetScanGroup pageSetScanGroup, bool? useRecording, string descriptionKey) =>
            new UpdatePageSetScanGroupUseAudioCueRecordingOperation(
                this, pageSetScanGroup, useRecording, descriptionKey);

        public IEditOperation FactoryChangeSymbolPersonColorsOperation(
            ISymbolPersonColors newColors, string descriptionKey) =>
            new ChangeSymbolPersonColorsOperation(this, newColors, descriptionKey);

        public void OverwritePageFromExternalPageSet(Page oldPage, Page newPage)
        {
            // Do not overwrite mb and toolbar for multiple pagesets.
            // For simplicity in the V3 app, presume they are always in the current/local pageset.
            if (oldPage.PageType == PageType.MessageBar || oldPage.PageType == PageType.ToolBar)
            {
                return;
            }
            // References to the old page are removed before the page itself, then a copy of the
            // new page is added.
            RemoveReferencesToPage(oldPage);
            oldPage.Remove();
            AddPageFromExternalPageSet(newPage);
            // The navigator is handed the old page object after the replacement is in place; if
            // there is no navigator this step is skipped.
            Navigator?.ReloadPage(oldPage);
        }

        public Page AddPageFromExternalPageSet(Page newPage)
        {
            // The page is deep-copied into this page set, so the external page object itself is
            // never saved here.
            var copiedPage = newPage.DeepCopy(this);
            // The copy's SyncValue is read before Save and reapplied afterwards, so the value the
            // copy carried out of DeepCopy is what remains stored.
            var newSyncValue = copiedPage.SyncValue;
            copiedPage.Save();
            copiedPage.UpdateSyncValue(newSyncValue);

            // PageAdded is raised only after the copy is saved and its sync value restored.
            InvokePageAdded(copiedPage);

            return copiedPage;
        }

        #endregion

        #endregion
    }
}
