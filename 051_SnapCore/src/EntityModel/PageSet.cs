using static Snap.Core.EntityModel.Migration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using SQLite.Net;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Briteza.Access;
using Briteza.AccessIt;
using Briteza.DataStructures;
using Briteza.Device;
using Briteza.HardwareInfo;
using Briteza.SenseModel;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Sqlite;
using Briteza.LanguageModel.Core;
using Briteza.Atlas;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.EventTracking;
using Snap.Core.EventTracking.UserEvents;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Sync;
using static Snap.Core.Sync.ClientCentricSyncModel;
using Syncable = Snap.Core.Sync.ClientCentricSyncModel;
#if !WINDOWS_UWP
using Briteza.Sas;
#if COGNITIVE_SPEECH_CS
using Snap.Speech.Recognition;
#endif
using AtlasCore;
#endif

namespace Snap.Core.EntityModel
{
  /// <summary>
  /// This is responsible for the contained PageSet-Info record and is it's primary interface.  This allows us to keep the database
  /// access hidden, and so that it can read data as it needs it, and cache the majority of the data on the client.
  /// Interface to a set of pages.
  /// </summary>
  public partial class PageSet:ConnectionOwner<SQLiteConnection>,IPageSet
  {
    private const int CachedPageCount = 10;

    private static DeviceInfo _deviceInfo;
    private static IHardwareInfo _hardwareInfo;

    private System.IDisposable _accessMethodSubscription;
    private Page _activeHomePage;
    private ActiveLayoutUpdater _activeLayoutUpdater;
    private PageSetButtonUsageTracker _buttonUsageTracker;
    private SimpleOneWayBindingContext<PageSet,PageSetButtonUsageTracker> _buttonUsageTrackerBinding;
    private IColorReplacementInfoProvider _colorReplacementInfoProvider;
    private System.IDisposable _commandSequenceStringsExecutionContext;
    private System.IDisposable _currentPageLanguageUpdater;
    private Page _dashboard;
    private System.Guid _dynamicHomePageUniqueID;
    private string _filePath;
    private bool _inModeChange;
    private Page _keyboardPage;

    private ILanguageModel _languageModel;
    private Page _messageBar;
    private PageSetMode _mode;
    private PageSetMode _prevMode;
    private PageSetProperties _properties;
    private System.IDisposable _searchResultSubscription;

    private ICommand _shareCommand;
    private bool _showButtonModelingUsageCounts;
    private bool _showButtonUsageCounts;
    private CurrentStringsLocaleUpdater _stringsLocaleUpdater;

    // These fields currently have a default and don't save state
    // This will need to be revisited when we do "real" state management
    // Since we do not keep a strong ref to the page set, we having singleton services seemed easiest above passing them through dependencies even
    // though it may not be the best search
    private ISymbolService _symbolService;
    private Synchronization _synchronization;
    private Action<ILanguageModel> _updateNeutralLanguageModel;
    /// <summary>
    ///   <para>
    /// Dictionary of tracked toolbar Guids keyed by the language of the pageset (founding language) that they were created against.
    /// As languages are added and removed from the device, a new page set or existing page set could have its home page change languages.
    /// The home page has a tool bar associated with it, so when the language changes the tool bar needs to change to.
    /// Even when the current active page isn't the home page it's tool bar might change languages depending on the current language for the pageset when languages are added or removed.
    /// The outcomes of the content could change, so if if language changes between application restarts, we'll continue to use the cached tool bar.
    /// However, this means that multiple tool bars can be created for the same home page and language combination.
    /// To minimize the number of tool bars the should be created in this situation, they're cached in the dictionary.
    /// Otherwise, each time the tool bar has to change, because FWs wanted to change languages by means other than changing the Language field, we'd create a new tool bar with a new guid
    /// but the same contents.
    ///   </para>
    ///   <para>
    /// The key of the dictionary is a string of the language of the pageset where the tool bar was originally created.  This is important because the outcome's of the
    /// page set's contents could be persisted and when it is loaded again, a tool bar generated on the last app start would still be valid for the current session.
    ///   </para>
    ///   <para>
    /// We don't use a dictionary of dictionaries because we don't save the data structure to disk.  If we need to restart, we'll generated all the tool bars necesssary and cache them
    /// all, and dump this data structure between application restarts.
    ///   </para>
    /// </summary>
    private readonly Dictionary<string,System.Guid> _perLanguageToolBarGuids = new Dictionary<string,System.Guid>(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Dictionary of Page by UniqueID GUID
    /// We cache the last 10 pages visited.  Any changes force the page to be invalidated.
    /// We may consider a more resource aware means of determining how many pages should be cached in the future.
    /// for example on windows mobile, 10 pages may be too many, but on the appple tablet, it could be too little.
    /// Additionally, the size of the pages could effect our choices.
    /// </summary>
    private readonly RecentObjectCache<System.Guid,Page> _pagesCache = new RecentObjectCache<System.Guid,Page>(CachedPageCount);

    /// <summary>
    /// inner field that holds the value of IsPreparedForUse this member is set to true when LoadSystemObjects has completed.  This member can
    /// be used to verify that the page set is ready for use before displaying it's contents.
    /// </summary>
    private bool _isPreparedForUse;

    /// <summary>
    /// inner field that holds the value of NeutralLanguageModel.
    /// </summary>
    private ILanguageModel _neutralLanguageModel;
    private ICommand _shareSharedCommand;
    private ICommand _toggleEyeGazeMenuCommand;
    private ICommand _toggleEyeGazeTrackStatusCommand;
    private ICommand _startCalibrationCommand;
    private ICommand _stopCalibrationCommand;
    private IPageSetNavigator _pageSetNavigator;
    private IPageSetEditor _pageSetEditor;
    private CommandProcessor _commandProcessor;
    private IPageSetSearchEngine _searchEngine;
    private IMessageWindow _messageWindow;
    private AccessMethodType _accessMethodType;
    private Page _currentToolbar;
    private ILanguageModel _languageModelOverride;
    private ICopyToMode _activeCopyToMode;

    private bool _isSyncDisposed;

    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PageSet>>();

    private IButtonModeStateDelegateOwner _buttonDelegateOwner;
    private IBehaviorSupport _behaviorSupport;
    private Page _currentToolBar;
    private ILanguageModel _activeLanguageModel;
    private ICopyToMode _copyToMode;
    private bool _whiteboardEditing;
    private ICommand _playYouTubeVideoCommand;

    private AtlasUtilityPage _atlasUtilityPage;
    private ICommand _shareSharedLocalCommand;

    private AlertDialogFunc _showAlertDialogDelegate;

    private System.DateTime _timeAtLastModeChange = System.DateTime.Now;

    private bool _vocabPlannerEnabled;
    private static IUser _migrationUser;

    private IVocabPlannerService _vocabPlannerService;
    private const string EmptyCommandString = "\"{\"\"$type\"\":\"\"1\"\",\"\"$values\"\":[]}\"";

    #region Constructors

    // Create a new PageSet from a PageSetDescriptor
    // This is tricky, because for us, the graph has to be up to date, and the files need to be in the right place
    // This constructor, sort of the same thing, returns a blank pageset.
    public PageSet(IPageSetDescriptor descriptor, IUser user, IMigrationCallback migrationCallback = null)
    {
      if (descriptor == null)
      {
        throw new System.ArgumentNullException("descriptor","Attempt to open a pageset with an invalid descriptor.");
      }

      if (user == null)
      {
        throw new System.ArgumentNullException("user","Attempt to open a pageset with an invalid user.");
      }

      User = user;
      Init(descriptor.FilePath,true,migrationCallback);

      //We have to set the unique id here because it may force migration first
      //The point of the fake ctor on LocalPageSetDescriptor is to allow us to
      //do lighter weight pageset metafile reads without completely opening
      //and running migration on a pageset. Prior bugs for converting pagesets
      //and running on another device would throw off the unique ids
      UniqueId = _properties.UniqueId;

      _buttonUsageTracker = new PageSetButtonUsageTracker(this);
      _buttonUsageTrackerBinding = new SimpleOneWayBindingContext<PageSet,PageSetButtonUsageTracker>(this,_buttonUsageTracker,ButtonUsageTrackerBindingDescription,true);
    }

    /// <summary>
    /// Create and populate a pageset based on a file path and the underlying persistence mechanism.
    /// </summary>
    /// <param name="filePath"></param>
    public PageSet(string filePath, IUser user = null, IMigrationCallback migrationCallback = null)
    {
      User = user;
      Init(filePath,false,migrationCallback);

      //We have to set the unique id here because it may force migration first
      //The point of the fake ctor on LocalPageSetDescriptor is to allow us to
      //do lighter weight pageset metafile reads without completely opening
      //and running migration on a pageset. Prior bugs for converting pagesets
      //and running on another device would throw off the unique ids
      UniqueId = _properties.UniqueId;

      _buttonUsageTracker = new PageSetButtonUsageTracker(this);
      _buttonUsageTrackerBinding = new SimpleOneWayBindingContext<PageSet,PageSetButtonUsageTracker>(this,_buttonUsageTracker,ButtonUsageTrackerBindingDescription,true);
    }

    #endregion Constructors

    #region Static Column definitions

    private static TableColumn PageIdCol
    {
      get { return _pageIdCol.Value; }
    }

    private static TableColumn PageTitleCol
    {
      get { return _pageTitleCol.Value; }
    }

    private static TableColumn PageUniqueIdCol
    {
      get { return _pageUniqueIdCol.Value; }
    }

    private static TableColumn PagePageSetImageIdCol
    {
      get { return _pagePageSetImageIdCol.Value; }
    }

    private static TableColumn PageLibrarySymbolIdCol
    {
      get { return _pageLibrarySymbolIdCol.Value; }
    }

    private static TableColumn PageLayoutIdColumn
    {
      get { return _pageLayoutIdColumn.Value; }
    }

    private static TableColumn PageLayoutSettingCol
    {
      get { return _pageLayoutSettingCol.Value; }
    }

    private static TableColumn PageLayoutPageIdCol
    {
      get { return _pageLayoutPageIdCol.Value; }
    }

    private static TableColumn ButtonIdCol
    {
      get { return _buttonIdCol.Value; }
    }

    private static TableColumn ButtonUniqueIdCol
    {
      get { return _buttonUniqueIdCol.Value; }
    }

    private static TableColumn ButtonElementReferenceIdCol
    {
      get { return _buttonElementReferenceIdCol.Value; }
    }

    private static TableColumn ButtonLabelCol
    {
      get { return _buttonLabelCol.Value; }
    }

    private static TableColumn ButtonContentTypeCol
    {
      get { return _buttonContentTypeCol.Value; }
    }

    private static TableColumn ButtonPageSetImageIdCol
    {
      get { return _buttonPageSetImageIdCol.Value; }
    }

    private static TableColumn ButtonLibrarySymbolIdCol
    {
      get { return _buttonLibrarySymbolIdCol.Value; }
    }

    private static TableColumn ElementPlacementGridPositionCol
    {
      get { return _elementPlacementGridPositionCol.Value; }
    }

    private static TableColumn ElementPlacementElementReferenceIdCol
    {
      get { return _elementPlacementElementReferenceIdCol.Value; }
    }

    private static TableColumn ElementPlacementPageLayoutIdCol
    {
      get { return _elementPlacementPageLayoutIdCol.Value; }
    }

    private static TableColumn PageSetDataIdCol
    {
      get { return _pageSetDataIdCol.Value; }
    }

    private static TableColumn PageSetDataIdentifierCol
    {
      get { return _pageSetDataIdentifierCol.Value; }
    }

    private static TableColumn ElementReferenceIdCol
    {
      get { return _elementReferenceIdCol.Value; }
    }

    private static TableColumn ElementReferencePageIdCol
    {
      get { return _elementReferencePageIdCol.Value; }
    }

    private static TableColumn ElementReferenceLanguageCol
    {
      get { return _elementReferenceLanguageCol.Value; }
    }

    private static TableColumn PageSetPropertiesLanguageCol
    {
      get { return _pageSetPropertiesLanguageCol.Value; }
    }

    #endregion Static Column definitions

    #region Static members

    public Snap.Core.Services.ISymbolService SymbolService
    {
      get { return _symbolService ?? (_symbolService = CoreIoc.Provider.Resolve<ISymbolService>()); }
    }

    private static DeviceInfo DeviceInfo
    {
      get { return _deviceInfo ?? (_deviceInfo = CoreIoc.Provider.Resolve<IDevice>().GetInfo()); }
    }

    private static IHardwareInfo HardwareInfo
    {
      get { return _hardwareInfo ?? (_hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo()); }
    }

    #endregion Static members

    #region Public Properties

    public bool IsPreparedForUse
    {
      get { return _isPreparedForUse; }
      private set
      {
        if(_isPreparedForUse == value)
        {
          return;
        }

        _isPreparedForUse = value;
        OnPropertyChanged(nameof(IsPreparedForUse));
      }
    }

    public ILanguageModel NeutralLanguageModel
    {
      get { return _neutralLanguageModel; }
      private set
      {
        if(object.Equals(_neutralLanguageModel,value))
        {
          return;
        }

        _neutralLanguageModel = value;
        OnPropertyChanged(nameof(NeutralLanguageModel));
      }
    }

    public Briteza.LanguageModel.Core.ILanguageModelProvider LanguageModelProvider
    {
      get
      {
        ILanguageModelProvider retVal = User;
        return retVal ?? CoreIoc.Provider.Resolve<Briteza.LanguageModel.Core.ILanguageModelProvider>();
      }
    }

    [SQLite.Net.Attributes.Ignore]
    private IColorReplacementInfoProvider ColorReplacementInfoProvider
    {
      get { return _colorReplacementInfoProvider ?? (_colorReplacementInfoProvider = new PeopleColorReplacementInfoProvider(() => SymbolPersonColors, null)); }
    }

    public System.Guid HomePageUniqueId
    {
      get { return GetActiveHomePageId(); }
      set
      {
        if(HomePageUniqueId == value)
        {
          return;
        }

        // There must always be a home page.  otherwise the page set is broken
        if(value != System.Guid.Empty)
        {
          _activeHomePage = null; // this gets the new one lazy loaded
          _properties.DefaultHomePageUniqueId = value;
          _properties.OverriddenHomePageUniqueIds.Clear();
          SearchEngine?.ResetIndex(true);
          _properties.Save(true);
          OnPropertyChanged(nameof(ActiveHomePage));
        }

        OnPropertyChanged(nameof(HomePageUniqueId));
      }
    }

    public System.Guid MessageBarUniqueId
    {
      get
      {
        return _properties.MessageBarUniqueId;
      }
    }

    public System.Windows.Input.ICommand ToggleEyeGazeMenuCommand
    {
      get { return _toggleEyeGazeMenuCommand; }
      set
      {
        if(object.Equals(_toggleEyeGazeMenuCommand,value))
        {
          return;
        }

        _toggleEyeGazeMenuCommand = value;
        OnPropertyChanged("ToggleEyeGazeMenuCommand");
      }
    }

    public ICommand ToggleEyeGazeTrackStatusCommand
    {
      get { return _toggleEyeGazeTrackStatusCommand; }
      set
      {
        if(object.Equals(_toggleEyeGazeTrackStatusCommand,value))
        {
          return;
        }

        _toggleEyeGazeTrackStatusCommand = value;
        OnPropertyChanged("ToggleEyeGazeTrackStatusCommand");
      }
    }

    public ICommand StartCalibrationCommand
    {
      get { return _startCalibrationCommand; }
      set
      {
        if(object.Equals(_startCalibrationCommand,value))
        {
          return;
        }

        _startCalibrationCommand = value;
        OnPropertyChanged("StartCalibrationCommand");
      }
    }

    public ICommand StopCalibrationCommand
    {
      get { return _stopCalibrationCommand; }
      set
      {
        if(object.Equals(_stopCalibrationCommand,value))
        {
          return;
        }

        _stopCalibrationCommand = value;
        OnPropertyChanged("StopCalibrationCommand");
      }
    }

    public Snap.Core.Services.IUser User { get; }

    #endregion Public Properties

    #region IPageSet Interface

    public IPageSetDescriptor GetDescriptor()
    {
      return new LocalPageSetDescriptor(_filePath,_properties);
    }

    public string FilePath { get { return _filePath; } }

    public System.Guid UniqueId {get;}

    public string FriendlyName
    {
      get { return _properties.FriendlyName; }
      set
      {
        if(string.Equals(FriendlyName,value,StringComparison.Ordinal))
        {
          return;
        }

        _properties.FriendlyName = value;
        _properties.Save(true);

        OnPropertyChanged("FriendlyName");
      }
    }

    public string Description
    {
      get
      {
        return _properties.Description;
      }
      set
      {
        if(string.Equals(Description,value,StringComparison.Ordinal))
        {
          return;
        }

        _properties.Description = value;
        _properties.Save(true);
        OnPropertyChanged("Description");
      }
    }

    public string ContentVersion { get { return _properties.ContentVersion; } }
    public string ContentIdentifier { get { return _properties.ContentIdentifier; } }
    public string SchemaVersion { get { return _properties.SchemaVersion; } }

    public IPageSetNavigator Navigator
    {
      get { return _pageSetNavigator; }
      private set
      {
        if(object.Equals(_pageSetNavigator,value))
        {
          return;
        }

        _pageSetNavigator = value;
        OnPropertyChanged(nameof(Navigator));
      }
    }

    public IPageSetEditor Editor
    {
      get { return _pageSetEditor; }
      private set
      {
        if(object.Equals(_pageSetEditor,value))
        {
          return;
        }

        _pageSetEditor = value;
        OnPropertyChanged(nameof(Editor));
      }
    }

    public CommandProcessor CommandProcessor
    {
      get { return _commandProcessor; }
      private set
      {
        if(object.Equals(_commandProcessor,value))
        {
          return;
        }

        _commandProcessor = value;
        OnPropertyChanged(nameof(CommandProcessor));
      }
    }

    public IPageSetSearchEngine SearchEngine
    {
      get { return _searchEngine; }
      private set
      {
        if(object.Equals(_searchEngine,value))
        {
          return;
        }

        _searchEngine = value;
        OnPropertyChanged(nameof(SearchEngine));
      }
    }

    public event OnPageAddRemove PageAdded;
    public event OnPageAddRemove PageRemoved;

    /// <summary>
    /// Reports the current mode and the outcome of the content evaluation to determine whether or not the message bar can display, and
    /// if it has any MEM's calling dynamically defined text for the symbol
    /// </summary>
    public bool ActiveMessageBarVisible
    {
      get
      {
        if(!SufficientGridSizeToDisplayMessageBar)
        {
          return false;
        }

        if(!ActivePageSupportsMessageBar)
        {
          return false;
        }

        return Navigator?.CurrentPage?.MessageBarVisible ?? MessageBarVisible;
      }
    }
    public bool ActivePageSupportsMessageBar
    {
      get
      {
        if(!(Navigator?.CurrentPage?.MessageWindows.Any() ?? false))
        {
          return true;
        }

        if(Mode == PageSetMode.CopyTo)
        {
          return true;
        }

        return false;
      }
    }

    public bool SufficientGridSizeToDisplayMessageBar
    {
      get
      {
        bool toolBarVisible = ActiveToolBarLocation != ToolbarLocation.Off;
        bool messageBarPresent = Navigator?.CurrentPage?.MessageWindows.Any() ?? false;
        int MessageBarModifier = Page.MinMessageBarColumns;

        if(messageBarPresent)
        {
          MessageBarModifier--;
        }

        int ToolBarModifier = 0;
        if(toolBarVisible)
        {
          ToolBarModifier++;
        }
        return (GridDimension.Columns + ToolBarModifier >= MessageBarModifier);
      }
    }

    /// <summary>
    /// Determines whether or not the ToolBar can be displayed in its applicable location.
    /// When the toolbar is located off, this member returns Off, otherwise it returns the ToolBarLocations member.
    /// </summary>
    /// <seealso cref="EntityModel.PageSet.ToolbarLocation"/>
    public ToolbarLocation ActiveToolBarLocation
    {
      get
      {
        if(!SufficientGridSizeToDisplayToolBar)
        {
          return ToolbarLocation.Off;
        }

        return ToolbarLocation;
      }
    }

    /// <summary>
    /// Determines whether or not there is a sufficient grid size to show the toolbar.
    /// </summary>
    public bool SufficientGridSizeToDisplayToolBar
    {
      get
      {
        return ToolBarGridDimension == null && (GridDimension.Rows < Page.MinToolBarRowsOrColumns || GridDimension.Columns < Page.MinToolBarRowsOrColumns) ? false : (ToolBarGridDimension != null && ToolBarGridDimension.Value.Rows < Page.MinToolBarRowsOrColumns || GridDimension.Columns < Page.MinToolBarRowsOrColumns) ? false : true;
      }
    }

    public bool ActiveMessageWindowVisible
    {
      get
      {
        // If this pageset is in Whiteboard editing mode, we do not allow the message window to show
        if(WhiteboardEditing)
        {
          return false;
        }

        // we've got one, but we may need to override it.
        if(ActiveMessageBarVisible)
        {
          return true;
        }

        // it's just asking if it has any dynamic text (the message window is there regardless)
        return Navigator?.CurrentPage?.MessageWindows.Any() ?? false;
      }
    }

    public bool ShouldUseNavigationButtons(GridDimension gridDimension)
    {
      if(HasSwipeNavigationCapability && !(User?.Settings.UseButtonNavigation ?? false))
        return false;

      // see if we can accomodate showing the navigation buttons
      return Page.CanShowNavigationButtons(gridDimension);
    }

    /// <summary>
    /// This is a read-only property that tries to get the Current Page, and if it cannot it resorts to the Page set default grid dimension.
    /// We go with the current active page's grid dimension because we cannot guarantee that the default is going to be right at all times.
    /// </summary>
    public PageLayoutSetting ActivePageLayoutSetting
    {
      get
      {
        GridDimension gridDim = Navigator?.CurrentPage?.GridDimension ?? GridDimension;
        bool useNavButtons = ShouldUseNavigationButtons(gridDim);
        return new PageLayoutSetting(gridDim,useNavButtons,User?.Settings.LanguageLevel ?? 0,null);
      }
    }

    public GridDimension GridDimension
    {
      get { return _properties.GridDimension; }
      set
      {
        if(EqualityComparer<GridDimension>.Default.Equals(GridDimension,value))
        {
          return;
        }

        _properties.GridDimension = value;
        _properties.Save(true);        
        OnPropertyChanged(nameof(GridDimension));
      }
    }

    public GridDimension? ToolBarGridDimension
    {
      get { return _properties.ToolBarGridDimension; }
      set
      {
        if(System.Nullable.Equals(ToolBarGridDimension,value))
        {
          return;
        }

        _properties.ToolBarGridDimension = value;
        _properties.Save(true);
        OnPropertyChanged(nameof(ToolBarGridDimension));
      }
    }

    public NameValidationResult ValidateNewPageName(string name, List<string> existingNames = null)
    {
      NameValidationResult isValidName = NameValidator.ValidateNameCommon(name,MaxPageNameLength);
      if(isValidName != NameValidationResult.Success)
      {
        return isValidName;
      }

      existingNames = existingNames ?? GetPageNames();

      return !existingNames.Contains(name) ? NameValidationResult.Success : NameValidationResult.AlreadyExists;
    }

    public List<string> GetPageNames()
    {
      var existingNames = new List<string>();
      var query = $"SELECT * FROM {PageTitleCol.TableName}";

      Execute<List<string>>((conn) =>
      {
        existingNames = conn.Query<Page>(query).Select(s => s.Title).ToList();
        return null;
      });

      return existingNames ?? new List<string>();
    }

    public void TrackButtonActivation(Button button,AccessMethodType activationMethod)
    {
      var mode = Mode;
      if((mode != PageSetMode.Use) && (mode != PageSetMode.Search))
      {
        return;
      }

      var user = User;
      if((user == null) || (!user.Settings.TrackButtonUsage))
      {
        return;
      }

      // We cannot reliably set the mode based on the user settings for the hook types, otherwise intentionally triggered MEMs
      // would be double counted.
      bool modelingMode = user.ButtonUsageModelingMode || InferModelingMode(activationMethod);
      user.EventTracker?.TrackEvent(new TrackedUserButtonActivationEvent(button,activationMethod,modelingMode,
        DeviceInfo.Name,HardwareInfo.HardwareIdentifier.Identifier,
        user.Descriptor.UniqueId,user.Descriptor.FriendlyName));

      _buttonUsageTracker?.TrackButtonActivation(button,activationMethod,modelingMode);
    }

    public bool ShowButtonUsageCounts
    {
      get { return _showButtonUsageCounts; }
      set
      {
        if(_showButtonUsageCounts == value)
        {
          return;
        }

        _showButtonUsageCounts = value;
        OnPropertyChanged(nameof(ShowButtonUsageCounts));

        // Important: This will cause a refresh
        _buttonUsageTracker.ShowButtonUsageCounts = value;
      }
    }

    public bool ShowButtonModelingUsageCounts
    {
      get { return _showButtonModelingUsageCounts; }
      set
      {
        if(_showButtonModelingUsageCounts == value)
        {
          return;
        }

        _showButtonModelingUsageCounts = value;
        OnPropertyChanged(nameof(ShowButtonModelingUsageCounts));

        // Important: This will cause a refresh
        _buttonUsageTracker.ShowButtonModelingUsageCounts = value;
      }
    }

    public void RemoveButtonUsages(Button button)
    {
      _buttonUsageTracker?.RemoveButtonUsages(button);
    }

    public void RemoveButtonUsagesForCurrentPage()
    {
      // Only clear usages for buttons that were added with the current pages's unique id
      var page = Navigator?.CurrentPage;
      RemoveButtonUsagesForPage(page);
    }

    public void RemoveButtonUsagesForMessageBar()
    {
      RemoveButtonUsagesForPage(MessageBar);
    }

    public void RemoveButtonUsagesForToolbar()
    {
      RemoveButtonUsagesForPage(CurrentToolBar);
    }

    public void RemoveAllButtonUsages()
    {
      _buttonUsageTracker?.RemoveAllButtonUsages();
      var pages = _pagesCache.Values();

      foreach(var page in pages)
      {
        foreach(var button in page.Buttons)
        {
          button.CachedUsageCount = null;
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion IPageSet Interface

    #region Properties

    public IMessageWindow MessageWindow
    {
      get { return _messageWindow; }
      private set
      {
        if(object.Equals(_messageWindow,value))
        {
          return;
        }

        _messageWindow = value;
        OnPropertyChanged(nameof(MessageWindow));
      }
    }

    public AccessMethodType AccessMethodType
    {
      get { return _accessMethodType; }
      private set
      {
        if(_accessMethodType == value)
        {
          return;
        }

        _accessMethodType = value;
        OnPropertyChanged(nameof(AccessMethodType));
      }
    }

    public ILanguageModel LanguageModel
    {
      get
      {
        return _languageModel ?? (_languageModel = LanguageModelProvider?.GetLanguageModel(_properties.Language));
      }
    }

    public string Language
    {
      get
      {
        // memory only pagesets will never be able to load a local language model
        // and so it's best to just give a silly illegal iso language code
        return _properties.Language ?? NullLanguage;
      }
      set
      {
        if(string.Equals(Language,value,StringComparison.Ordinal))
        {
          return;
        }

        // Otherwise, clear the language cache since it's no longer valid
        SetInflectorButtonsLanguageExplicitly();

        _languageModel = null;

        //the following messes up the casing if we have a language like 'Portuguese'
        //where the 'p' is lower cased.  this seems to be the easy fix for a platform
        //that ships with limited language support
        //Note: What this comment doesn't address is that changing case in autogenerated code for 'Portuguese' is strictly wrong, because ISO language codes are lower case
        // Language tags should always be lower case, no matter what our front end uses
        _properties.Language = (value != null) ? LanguageUtilities.ConformToIso(value) : NullLanguage;
        _properties.Save(true);

        this.SafeRaisePropertyChanged(nameof(LanguageModel));
        OnPropertyChanged(nameof(Language));
      }
    }

    public ILanguageModel GetLanguageModel(string locale)
    {
      // We hit neutral language a lot and this avoids constantly going to look up the language model provider for this item
      if(locale.Equals(Briteza.LanguageModel.Core.Impl.NeutralLanguageModel.NeutralLanguageModelName,StringComparison.OrdinalIgnoreCase))
        return NeutralLanguageModel;

      return LanguageModelProvider?.GetLanguageModel(locale);
    }

    public IBritezaImage GetImage(int pageSetImageId,int librarySymbolId)
    {
      return GetImage(pageSetImageId,librarySymbolId,null);
    }

    public IBritezaImage GetImage(int pageSetImageId,int librarySymbolId,IColorReplacementInfoProvider colorProvider)
    {
      IBritezaImage image = null;
      if(pageSetImageId != 0)
      {
        PageSetData psd = GetPageSetData(pageSetImageId);

        //This is a total hack to workaround the fact that at some point
        //      we inexplicably started losing ~3000 pagesetdata records from
        //      text users lexicons. I didn't make use of the caching in that
        //      path because service allowed us to get pagesetdata by id and
        //      we got a null. Should this change in the future, we could hit
        //      the IPageSetDataService interface here instead but it seemed
        //      like the better move to avoid the caching along that path 
        if(psd != null)
        {
          image = new PageSetImage(psd);
        }
        else
        {
          _logger.LogInformation($"Failed to retrieve pageSetImageId = {pageSetImageId}. The DB is likely corrupt. Hopefully this happened in a pre-release build.");
        }
      }
      else if(librarySymbolId != 0)
      {
        image = SymbolService.GetSymbolImage(librarySymbolId);
      }

      return TryColorizeImage(image,colorProvider);
    }

    public IBritezaImage TryColorizeImage(IBritezaImage image,IColorReplacementInfoProvider colorProvider)
    {
      if(image != null && colorProvider != null)
      {
        IColorReplacementInfo crInfo = colorProvider.GetColorReplacementInfo(image.Identifier,image.Data);
        if(crInfo != null)
        {
          var result = CoreIoc.Provider.Resolve<IColorizedImageFactory>().Create(image,crInfo);
          return result;
        }
      }
      return image;
    }

    public bool CanEmbedImage(IBritezaImage image,out ILibrarySymbolImage symbolLibraryImage)
    {
      symbolLibraryImage = image as ILibrarySymbolImage;

      // If this is not a symbol library image, it should be embedded
      if(symbolLibraryImage == null)
      {
        return true;
      }

      // If this is a symbol library image, it should be embedded if the service says so
      return !(SymbolService?.DontEmbed(symbolLibraryImage.LibrarySymbolId) ?? false);
    }

    // This method will save an image to the pageset database, or return a pointer to an existing image.
    // The caller should expect the pagesetimage returned to be completely different than the one stored in the pageset.
    public IPageSetImage SaveImage(IBritezaImage image)
    {
      var colorized = image as IColorizedImage;
      if(colorized != null)
      {
        throw new InvalidOperationException("developer error: IColorizedImage should not be saved.");
      }

      var psi = image as PageSetImage;
      var psd = psi?.PageSetData;

      if(psd == null)
      {
        // For writable images, move the data into a new PageSetData object and create a pagesetImage from that object.
        psd = new PageSetData(image);
        psi = new PageSetImage(psd);
      }

      var result = psd.Save(this);
      return result ? psi : null;
    }

    #endregion Properties
  }
}
