/*
 * Defines a page set: it runs SQLite work through IConnectionOwner, raises page add, remove and
 * property-change events, and exposes pages, the message window, navigator, editor, search engine,
 * command processor and display settings. Many changes come as IEditOperation objects from the
 * Factory...Operation methods rather than through setters, each tagged with a description key.
 * Images and audio are saved, fetched by int id and removed here. An image can be recolored with
 * an IColorReplacementInfoProvider, which the page set itself also is.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.Services;
using Snap.Core.LanguageModel;
using Snap.Core.Sync;
using Snap.Core.Commands;

using SQLite.Net;
using Briteza.LanguageModel.Core;
using Briteza.Access;
using Briteza.SymbolColoring.Interfaces;
using Page = Snap.Core.EntityModel.Page;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Signature shared by the PageAdded and PageRemoved handlers, which receive a PageInfo, not a
    /// Page.
    /// </summary>
    public delegate void OnPageAddRemove(PageInfo pageInfo);

    /// <summary>
    /// Unknown is 0, so a SyncState field that is never assigned reads as Unknown.
    /// </summary>
    public enum SyncState
    {
        Unknown,
        NotSynced,
        Synced
    }

    /// <summary>
    /// Callers reach the SQLiteConnection only inside Execute delegates, because no member exposes
    /// the connection directly.
    /// </summary>
    public interface IPageSet:
        IConnectionOwner<SQLiteConnection>,
        IColorReplacementInfoProvider,
        INotifyPropertyChanged,
        IDisposable
    {
        event OnPageAddRemove PageAdded;

        event OnPageAddRemove PageRemoved;
        
        event EventHandler PageSetScanGroupsUpdated;

        ILanguageModel LanguageModel { get; }

        IVocabPlannerService VocabPlannerService { get; }

        PageSetMode Mode { get; set; }

        GridDimension GridDimension { get; set; }

        IUser User { get; }

        /// <summary>
        /// Nullable, unlike GridDimension, so a caller must handle a page set with no toolbar grid
        /// dimension set.
        /// </summary>
        GridDimension? ToolBarGridDimension { get; set; }

        /// <summary>
        /// Several settings pair a settable value with a read-only Active counterpart, such as
        /// ToolbarLocation with ActiveToolBarLocation and MessageBarVisible with
        /// ActiveMessageBarVisible; only the settable member can be written here.
        /// </summary>
        ToolbarLocation ActiveToolBarLocation { get; }

        string ContentIdentifier { get; }
        
        bool ActiveMessageWindowVisible { get; }

        IMessageWindow MessageWindow { get; }

        IPageSetNavigator Navigator { get; }

        ToolbarLocation ToolbarLocation { get; set; }

        Page ActiveHomePage { get; }

        Guid DynamicHomePageUniqueID { get; set; }

        ICommand ShareCommand { get; }

        Guid DashboardUniqueId { get; }

        bool WhiteboardEditing { get; set; }

        IBehaviorSupport ActiveBehaviorSupport { get; set; }

        bool SufficientGridSizeToDisplayMessageBar { get; }

        ICopyToMode CopyToMode { get; }

        AtlasUtilityPage AtlasUtilityPage { get; set; }

        bool HasVocabPlannerCapability { get; }

        bool VocabPlannerEnabled { get; set; }

        bool HasSwipeNavigationCapability { get; }

        IPageSetSearchEngine SearchEngine { get; }

        ICommand PlayYouTubeVideoCommand { get; }

        CommandProcessor CommandProcessor { get; }

        Page CurrentToolBar { get; }

        /// <summary>
        /// An AlertDialogFunc: call it with title and message keys and await the Task&lt;bool&gt;
        /// it returns.
        /// </summary>
        AlertDialogFunc ShowAlertDialogHandler { get; }

        IPageSetEditor Editor { get; }

        LanguageSettingsCollection LanguageSettingsCollection { get; }

        bool ButtonSearchPathIsAccessible { get; set; }

        IButtonModeStateDelegateOwner ButtonModeStateDelegateOwner { get; }

        Page DefaultHomePage { get; }

        bool MessageBarVisible { get; set; }

        Guid UniqueId { get; }

        string FriendlyName { get; }

        BritezaColor PageBackgroundColor { get; set; }

        BritezaColor MessageWindowTextColor { get; set; }

        float MessageWindowFontSize { get; set; }

        BritezaColor MessageWindowBackgroundColor { get; set; }

        BritezaFontStyle MessageWindowFontStyle { get; }

        BritezaColor MessageWindowHighlightColor { get; set; }

        string MessageWindowFontFamily { get; set; }

        bool MessageWindowLabelAboveSymbol { get; }

        AccessMethodType AccessMethodType { get; }

        BritezaColor ToolBarBackgroundColor { get; set; }

        BritezaColor MessageBarBackgroundColor { get; set; }

        ILanguageModel ActiveLanguageModel { get; }

        string FontFamily { get; set; }

        float FontSize { get; set; }

        BritezaFontStyle FontStyle { get; set; }

        BritezaColor LinkIndicatorCornerTabColor { get; set; }

        LinkIndicatorStyle LinkIndicatorStyle { get; set; }

        bool ShowButtonModelingUsageCounts { get; set; }

        bool ShowButtonUsageCounts { get; set; }

        SmartSymLayout SmartSymLayout { get; set; }

        BritezaColor ScrollButtonArrowColor { get; set; }

        BritezaColor ScrollButtonBackgroundColor { get; set; }

        BritezaColor ScrollButtonBorderColor { get; set; }

        float ScrollButtonBorderWidth { get; set; }

        bool UseDefaultScrollButtonStyle { get; set; }

        bool GridVisible { get; }

        bool ActiveMessageBarVisible { get; }

        Page Dashboard { get; }

        Page KeyboardPage { get; }

        /// <summary>
        /// KeyboardPageId is a settable Guid, while KeyboardPage is read-only.
        /// </summary>
        Guid KeyboardPageId { get; set; }

        PageLayoutSetting ActivePageLayoutSetting { get; }

        bool ButtonSearchAllowDuplicateMatches { get; set; }

        bool ButtonSearchShowHiddenPaths { get; set; }

        Page MessageBar { get; }

        string Language { get; set; }

        /// <summary>
        /// The setter replaces the whole collection, while single entries are added or removed as
        /// edits through FactoryAddRemovePreferredGridDimensionOperation.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<GridDimensionInfo> PreferredGridDimensions { get; set; }

        /// <summary>
        /// A nullable bool, while ShouldUseNavigationButtons gives a plain bool for a given grid
        /// dimension.
        /// </summary>
        bool? PreferNavigationButtons { get; set; }

        /// <summary>
        /// Both offscreen command collections are get-only and observable, so their contents are
        /// changed in place.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<CommandHandler> OffscreenButton1Commands { get; }

        System.Collections.ObjectModel.ObservableCollection<CommandHandler> OffscreenButton2Commands { get; }

        string ContentVersion { get; }

        string Description { get; set; }

        bool SceneVisible { get; set; }

        string SchemaVersion { get; }

        bool HasDynamicGridCapability { get; }

        bool HasToolBarCapability { get; }

        bool HasMessageBarToggleCapability { get; }

        bool HasMessageBarCapability { get; }

        bool HasPageMessageBarToggleOverrideCapability { get; }

        string FilePath { get; }

        ISymbolPersonColors SymbolPersonColors { get; }

        float GridMarginFactor { get; set; }

        /// <summary>
        /// Three settable scan groups, for pages, toolbar and message bar; the GetScanGroup...
        /// methods look one up by PageType.
        /// </summary>
        PageSetScanGroup PagePageSetScanGroup { get; set; }

        PageSetScanGroup ToolbarPageSetScanGroup { get; set; }

        PageSetScanGroup MessageBarPageSetScanGroup { get; set; }

        bool SufficientGridSizeToDisplayToolBar { get; }

        bool ActivePageSupportsMessageBar { get; }

        /// <summary>
        /// Each Factory...Operation method returns an IEditOperation carrying descriptionKey, the
        /// type IEditingContext.AddOperation accepts, so the change can enter undo history.
        /// </summary>
        IEditOperation FactoryChangeSymbolPersonColorsOperation(ISymbolPersonColors newColors, string descriptionKey);

        IEditOperation FactoryAddRemovePageOperation(Page page, string descriptionKey);

        /// <summary>
        /// index defaults to -1 when no position is passed.
        /// </summary>
        IEditOperation FactoryAddRemovePreferredGridDimensionOperation(GridDimensionInfo gdi, string descriptionKey, int index = -1);

        Page AddPageFromExternalPageSet(Page newPage);

        /// <summary>
        /// Besides the bool, hands back an ILibrarySymbolImage through symbolLibraryImage.
        /// </summary>
        bool CanEmbedImage(IBritezaImage image, out ILibrarySymbolImage symbolLibraryImage);

        /// <summary>
        /// Runs without returning a Task and takes page unique ids, a target path and names, a
        /// CancellationToken, and a progress callback that defaults to null.
        /// </summary>
        void ExportPackage(System.Collections.Generic.IEnumerable<System.Guid> uniqueIds, string exportPageSetPath, string pageSetFriendlyName, string indexHomePageTitle, string pageSetDescription, System.Threading.CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);

        /// <summary>
        /// title, image and language are optional and default to null.
        /// </summary>
        Page FactoryPage(PageType pageType, string title = null, IBritezaImage image = null, string language = null);

        IEditOperation FactoryUpdatePageSetScanGroupAudioCueRecordingOperation(PageSetScanGroup pageSetScanGroup, IBritezaSound newRecording, string descriptionKey);

        IEditOperation FactoryUpdatePageSetScanGroupAudioCueTextOperation(PageSetScanGroup pageSetScanGroup, string newText, string descriptionKey);

        IEditOperation FactoryUpdatePageSetScanGroupOrderOperation(PageSetScanGroup pageSetScanGroup, int newOrder, string descriptionKey);

        IEditOperation FactoryUpdatePageSetScanGroupStayInsideOperation(PageSetScanGroup pageSetScanGroup, bool stayInside, string descriptionKey);

        IEditOperation FactoryUpdatePageSetScanGroupUseAudioCueRecordingOperation(PageSetScanGroup pageSetScanGroup, bool? useRecording, string descriptionKey);

        /// <summary>
        /// Audio and images are addressed by int ids, while pages use Guid unique ids.
        /// </summary>
        IBritezaSound GetAudio(int pageSetAudioId, SoundMetadata metadata);

        int? GetCustomScanOrder(PageType pageType);

        IPageSetDescriptor GetDescriptor();

        /// <summary>
        /// This overload takes any IColorReplacementInfoProvider, and because IPageSet is one, a
        /// caller can pass the page set itself.
        /// </summary>
        IBritezaImage GetImage(int pageSetImageId, int librarySymbolId, IColorReplacementInfoProvider colorProvider);

        IBritezaImage GetImage(int pageSetImageId, int librarySymbolId);

        ILanguageModel GetLanguageModel(string language);

        /// <summary>
        /// Looks up a linked page's image, and the next method its name, by Guid.
        /// </summary>
        IBritezaImage GetPageImage(Guid linkedPageId);

        string GetPageName(Guid linkedPageId);

        System.Collections.Generic.List<string> GetPageNames();

        IBritezaSound GetScanGroupAudioCueRecording(PageType pageType);

        string GetScanGroupAudioCueText(PageType pageType);

        PageSetScanGroup GetScanGroupForPage(PageType pageType);

        bool GetScanGroupStayInside(PageType pageType);

        bool? GetScanGroupUseAudioCueRecording(PageType pageType);

        bool IsAHomePageId(System.Guid uniqueId);

        /// <summary>
        /// visible defaults to false when omitted.
        /// </summary>
        Page LoadPage(Guid uniqueId, bool visible = false);

        /// <summary>
        /// debugAction is an optional callback that is given strings, and it defaults to null.
        /// </summary>
        void MaybeReplaceDashboard(Page possibleCurrentDashboard, Page possibleNewDashboard, Action<string> debugAction = null);

        void MaybeReplaceHomePage(Guid possibleCurrentHomePageUniqueId, Guid possibleNewHomePageUniqueId, Action<string> debugAction = null);

        bool ModeSupportsAccessMethod();

        void OverwritePageFromExternalPageSet(Page oldPage, Page newPage);

        /// <summary>
        /// Usage removal covers all buttons, one button, the current page, the message bar or the
        /// toolbar.
        /// </summary>
        void RemoveAllButtonUsages();

        bool RemoveAudio(IBritezaSound audio);

        void RemoveButtonUsages(Button button);

        void RemoveButtonUsagesForCurrentPage();

        void RemoveButtonUsagesForMessageBar();

        void RemoveButtonUsagesForToolbar();

        /// <summary>
        /// RemoveImage and RemoveAudio report their outcome as a bool.
        /// </summary>
        bool RemoveImage(IBritezaImage image);

        IPageSetAudio SaveAudio(IBritezaSound messageSound);

        IPageSetImage SaveImage(IBritezaImage image);

        bool ShouldUseNavigationButtons(GridDimension pageSetGridDimension);

        void TrackButtonActivation(Button button, AccessMethodType activationMethod);

        IBritezaImage TryColorizeImage(IBritezaImage image, IColorReplacementInfoProvider provider);

        void UpdateSyncValue(SyncValue syncValue);

        /// <summary>
        /// existingNames is optional, and the List&lt;string&gt; from GetPageNames has the matching
        /// type to pass here.
        /// </summary>
        NameValidationResult ValidateNewPageName(string name, System.Collections.Generic.List<string> existingNames = null);
    }
}
