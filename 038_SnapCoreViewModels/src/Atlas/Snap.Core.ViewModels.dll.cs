/*
 * Declares the shared vocabulary of the view-model layer: enums that name modes, states and
 * sub-editor choices, interfaces that set contracts between view models and their delegates,
 * callbacks and presenters, and delegate types for events and factories. No method bodies or
 * fields appear, so nothing here holds state or fixes an order of calls; all behaviour lives in
 * implementers. Enum members without explicit values count up from zero in declaration order, so
 * each enum's first member is also its default value. Several namespaces are opened more than
 * once, and C# merges those blocks into one namespace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Button;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.Common.Command;
using Briteza.Access;
using Briteza.AccessIt;
using Briteza.Atlas.Types;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Atlas
{
	public enum FetchStatusType
	{
		Static,
		Indeterminate,
		Determinate
	}

	/// <summary>
	/// Any void method taking (bool, BritezaAtlasRect) can be assigned; a multicast instance calls
	/// each subscriber in turn with the same arguments.
	/// </summary>
	public delegate void InvalidateDrawingDelegate(bool drawNow, BritezaAtlasRect rect);

	/// <summary>
	/// None is 0, so an unset field or default(AtlasPlayerMenuCommand) reads as None rather than
	/// Back.
	/// </summary>
	public enum AtlasPlayerMenuCommand
	{
		None,
		Back,
		Library,
		Restart
	}
}

namespace Snap.Core.ViewModels.Common
{
	/// <summary>
	/// Implementers must supply Equals(IColorInfo); EqualityComparer&lt;IColorInfo&gt;.Default uses
	/// it, so GetHashCode has to agree with it for sets and dictionaries to work.
	/// </summary>
	public interface IColorInfo : IEquatable<IColorInfo>
	{
		string Name { get; }
	}

	public enum CollectionSelectionMode
	{
		Single,
		Multiple
	}

	/// <summary>
	/// Values run 0 to 2 from Hidden to Visible; default(ButtonVisibilityState) is Hidden, so an
	/// uninitialised value hides rather than shows.
	/// </summary>
	public enum ButtonVisibilityState
	{
		Hidden,
		Dimmed,
		Visible
	}

	/// <summary>
	/// ActualTextValue, Mode and Sound can be written through this contract and the rest only read;
	/// GetAudioPlaybackDeviceId is a function, so the device id is produced whenever it is invoked,
	/// not captured once.
	/// </summary>
	public interface IContentEditorVMAudioHelperDelegate
	{
		string ActualTextValue { get; set; }

		bool AllowText { get; }

		string FallbackTextValue { get; }

		Func<string> GetAudioPlaybackDeviceId { get; }

		IBritezaImage TextImage { get; }

		string TextTitle { get; }

		TextOrSoundMode Mode { get; set; }

		IBritezaSound Sound { get; set; }
	}

	/// <summary>
	/// CanSoftDismissCallback is a Func&lt;bool&gt;, so its answer is recomputed on every
	/// invocation instead of being fixed when the dialog info is built.
	/// </summary>
	public interface IDialogInfo
	{
		ModalViewModel Dialog { get; }

		Func<bool> CanSoftDismissCallback { get; }

		bool IsAccessible { get; }
	}

	/// <summary>
	/// Dialogs are shown from a concrete DialogInfo but listed as IDialogInfo, and closed by their
	/// MvxViewModel; OnCloseTopDialog carries no arguments, so subscribers learn only that the top
	/// dialog closed, not which one.
	/// </summary>
	public interface IDialogPresenter
	{
		event ShowDialogHandler OnShowDialog;

		event CloseTopDialogHandler OnCloseTopDialog;

		IEnumerable<IDialogInfo> Dialogs { get; }

		IDialogInfo CurrentDialog { get; }

		void ShowDialog(DialogInfo dialog);

		void CloseDialog(MvxViewModel dialog);
	}

	/// <summary>
	/// Because it extends INotifyPropertyChanged, bindings see new rects, dimensions or visibility
	/// only when implementers raise PropertyChanged for the changed member; get-only rects can only
	/// be read through this contract.
	/// </summary>
	public interface ISnapLayout : INotifyPropertyChanged
	{
		float BottomAttachedKeyboardHeight { get; set; }

		BritezaRect ContentAreaRect { get; }

		GridDimension ContentAreaGridDimension { get; }

		IGridLayoutValues ContentAreaLayoutValues { get; }

		float Margin { get; }

		/// <summary>
		/// EditorHeight is nullable, so null is a state distinct from any height; reading Value
		/// while HasValue is false throws InvalidOperationException, and ToolBarGridDimension
		/// follows the same rule.
		/// </summary>
		float? EditorHeight { get; set; }

		BritezaRect EditorRect { get; }

		float MarginFactor { get; set; }

		BritezaRect RightEditorBarRect { get; }

		IGridLayoutValues MessageBarLayoutValues { get; }

		BritezaRect MessageBarRect { get; }

		IGridLayoutValues GridPageLayoutValues { get; }

		BritezaRect PageSetRect { get; }

		GridDimension GridPageGridDimension { get; set; }

		GridDimension PageSetGridDimension { get; set; }

		BritezaRect PagesViewRect { get; }

		BritezaRect TopBarRect { get; }

		ToolbarLocation ToolbarLocation { get; set; }

		GridDimension? ToolBarGridDimension { get; set; }

		IGridLayoutValues ToolBarLayoutValues { get; }

		BritezaRect ToolBarRect { get; }

		EditorVisibilityState EditorVisibilityState { get; set; }

		bool MessageBarVisible { get; set; }

		BritezaRect WindowRect { get; set; }
	}

	/// <summary>
	/// Inheriting IImageTarget means a symbol picker delegate also reports a target size through
	/// GetTargetSize; SymbolAutoSetBySearch is set-only, so it cannot be read back through this
	/// contract.
	/// </summary>
	public interface ISymbolPickerViewModelDelegate : IImageTarget
	{
		bool CanEditSymbol { get; }

		ICommand SelectSymbolAndConfirm { get; }

		IBritezaImage Image { get; set; }

		bool SymbolAutoSetBySearch { set; }

		bool SymbolFollowsSearchTerm { get; set; }

		string SymbolSearchTerm { get; set; }

		ILanguageModel LanguageModel { get; }
	}

	/// <summary>
	/// Its Sound and GetAudioPlaybackDeviceId match members of IContentEditorVMAudioHelperDelegate,
	/// but the interfaces are unrelated, so an object must declare both to serve both roles.
	/// </summary>
	public interface ITextOrSoundViewModelDelegate
	{
		IBritezaSound Sound { get; set; }

		bool IsAudioCue { get; }

		Func<string> GetAudioPlaybackDeviceId { get; }
	}

	/// <summary>
	/// Hidden is 0 and the default, Collapsed 1, Expanded 2.
	/// </summary>
	public enum EditorVisibilityState
	{
		Hidden,
		Collapsed,
		Expanded
	}

	public delegate void CloseTopDialogHandler();

	/// <summary>
	/// Both suggestion methods return awaitable sequences while OnUserInputChanged is synchronous;
	/// the interface fixes no order between them, and TryAddItemAsync reports its outcome as a bool
	/// once awaited.
	/// </summary>
	public interface IAutoSuggestDelegate
	{
		Task<IEnumerable<string>> GetAllSuggestionsAsync();

		void OnUserInputChanged(string userInput);

		Task<IEnumerable<string>> GetUpdatedSuggestionsAsync(string userInput);

		Task<bool> TryAddItemAsync(string item);
	}

	public enum ImageChooserSource
	{
		None,
		Camera,
		PictureLibrary,
		SymbolPicker,
		WebImage
	}

	public interface IImageTarget
	{
		BritezaSize GetTargetSize();
	}

	/// <summary>
	/// Every member is set-only, so values are pushed into the delegate and cannot be read back
	/// here; the Func&lt;Task&lt;Stream&gt;&gt; defers opening the audio stream until the delegate
	/// invokes it.
	/// </summary>
	public interface IImportSoundDialogViewModelDelegate
	{
		string FileLocation { set; }

		string FileName { set; }

		Func<Task<Stream>> AudioFileInputStreamProvider { set; }
	}

	public enum ImportSoundDialogMode
	{
		Browse,
		Adding,
		Done,
		Cancelling
	}

	public interface ILockablePageInfoCallback
	{
		IBritezaImage GetLockImage();

		void OnLockButtonCommand(LockablePageInfo pageInfo);
	}

	/// <summary>
	/// A page view model exposes its Page and PageLayout and can also act as both an accessibility
	/// group and an accessibility item.
	/// </summary>
	public interface IPageViewModel : IAccessibilityGroup, IAccessibilityItem
	{
		Page Page { get; }

		PageLayout PageLayout { get; }
	}

	public delegate void OnCommandWillExecuteHandler(BritezaCommand sender, object parameter);

	/// <summary>
	/// Ok is 0, so default(ModalResult) and any uninitialised field read as Ok, not None; None is 2
	/// and Close 3, so code that means "no result yet" must assign None explicitly.
	/// </summary>
	public enum ModalResult
	{
		Ok,
		Cancel,
		None,
		Close
	}

	public enum GridDimensionPickerSubEditorType
	{
		Rows,
		Columns
	}

	public interface IGridItem
	{
		GridRect GridRect { get; set; }

		BritezaRect Frame { get; set; }
	}

	public interface IGridItemCollection
	{
		void UpdateFrames(IGridLayoutValues layoutValues);
	}

	/// <summary>
	/// Input and output are both IEnumerable, so an implementer may return a lazily evaluated
	/// sequence; callers that enumerate the result more than once should materialise it first.
	/// </summary>
	public interface IGridItemLayoutSynthesizer
	{
		IEnumerable<IGridItem> LayoutGridItems(IEnumerable<IGridItem> sourceItems, GridDimension gridDimensionConstraint, bool useNavigationButtons);
	}

	public interface IGridLayoutValues
	{
		BritezaPoint Offset { get; }

		float Margin { get; }

		BritezaSize NominalSize { get; }

		BritezaSize FinalMargin { get; }

		GridDimension GridDimension { get; }

		float ComputeMarginFactor();

		float RowPositionForYOffset(float yOffset, int rowsPerScreen, int numScreens);

		/// <summary>
		/// C# requires implementers to assign both out offsets on every return path, so callers
		/// always receive them alongside the position.
		/// </summary>
		GridPosition GridPositionForPoint(BritezaPoint point, int columns, int rowsPerScreen, int numScreens, out float offSetX, out float offsetY);

		GridRect GridRectForRect(BritezaRect rect, int columns, int rowsPerScreen, int numScreens);

		/// <summary>
		/// The default of false for forceSwap is compiled into each calling site, so callers that
		/// omit it pass false, and changing the default affects only callers that are recompiled.
		/// </summary>
		GridCursorPosition GridCursorPositionForDrag(BritezaRect itemRect, BritezaPoint itemTouchPoint, int columns, int rowsPerScreen, int numScreens, bool forceSwap = false);

		BritezaRect CursorRectForGridCursorPosition(GridCursorPosition gridCursorPosition, int rowsPerScreen, float heightPerScreen, out float lineWidth);

		BritezaRect RectForGridPosition(GridPosition gridPosition, GridSpan gridSpan, int rowsPerScreen, float heightPerScreen);

		BritezaPoint ConstrainPointToScreen(BritezaPoint point, int screen, int columns, int rowsPerScreen);

		/// <summary>
		/// Results come back through the two out parameters, one scale per axis, computed from a
		/// single nominal scale and the span.
		/// </summary>
		void ComputeHighlightScaleValues(float nominalHighlightscale, GridSpan gridSpan, out float xScale, out float yScale);

		float ComputeOutlineThickness();
	}

	public enum LanguageVoiceEditorSubEditorType
	{
		None,
		Language,
		VoiceInfo,
		PronunciationExceptions
	}

	public enum LoginMode
	{
		Login,
		Register,
		ForgotPassword
	}

	/// <summary>
	/// Adds a second disposal entry point beside IDisposable.Dispose; the interface does not define
	/// how the two relate, so that is left to implementers.
	/// </summary>
	public interface IUnconventionalDisposable : IDisposable
	{
		void UnconventionalDispose();
	}

	/// <summary>
	/// Listing IDisposable again has no effect, since IUnconventionalDisposable already inherits
	/// it.
	/// </summary>
	public interface IUnconventionalDisposableViewModel : IUnconventionalDisposable, IDisposable
	{
		bool UnconventionalDisposing { get; }
	}

	/// <summary>
	/// PlayingState and RecordingState share NoData, BadData and ReadyData at 0 to 2, but
	/// RecordingState inserts Capturing at 3, so Playing is 3 here and 4 there; casting between
	/// them by number goes wrong from that point on.
	/// </summary>
	public enum PlayingState
	{
		NoData,
		BadData,
		ReadyData,
		Playing,
		Paused
	}

	public enum PasscodeMode
	{
		Entry,
		Generation
	}

	public enum RecordingState
	{
		NoData,
		BadData,
		ReadyData,
		Capturing,
		Playing,
		Paused
	}

	/// <summary>
	/// Start is 0, so an unset RecordSoundMode reads as Start, not Denied.
	/// </summary>
	public enum RecordSoundMode
	{
		Start,
		Recording,
		Recorded,
		Playing,
		Paused,
		Denied
	}

	public delegate void ShowDialogHandler(DialogInfo dialogInfo);

	public enum StoreProductState
	{
		Available,
		Purchasing,
		Restoring,
		Purchased
	}

	public enum WizardNavigationType
	{
		New,
		Back,
		Forward
	}
}

namespace Snap.Core.ViewModels.Common
{
	public enum ColorSetMode
	{
		None,
		ColorWheel,
		TextEntry,
		Brightness
	}
}

namespace Snap.Core.ViewModels.Editor.Button
{
	/// <summary>
	/// Decides per property, given that property's reflection metadata, and answers with a bool.
	/// </summary>
	public interface IButtonPropertyChangeInterceptor
	{
		bool AllowModelPropertyUpdate(PropertyInfo propertyInfo);
	}

	public enum ButtonEditorAccessSettingsSubEditorType
	{
		EyeGazeDwellTime
	}

	public enum ButtonEditorAppearanceSubEditorType
	{
		BackgroundColor,
		BorderColor,
		BorderThickness,
		LabelColor,
		LabelSize,
		LabelFontName,
		LabelBold,
		SmartSymLayout,
		LinkIndicatorStyle
	}

	public enum ButtonEditorContentSubEditorType
	{
		ContentType
	}

	public enum ButtonEditorPreferencesSubEditorType
	{
		Language
	}

	/// <summary>
	/// This enum and the ContentTagUpdateType in Snap.Core.ViewModels.Editor.Page have identical
	/// members but are distinct types; converting needs an explicit cast, which maps by number (Add
	/// 0, Remove 1, Clear 2).
	/// </summary>
	public enum ContentTagUpdateType
	{
		Add,
		Remove,
		Clear
	}
}

namespace Snap.Core.ViewModels.Editor.Button.Content
{
	/// <summary>
	/// The three delegate members are named with their full Snap.Core.ViewModels.Common path so
	/// they bind to those interfaces; ActiveContentType and the three label members are writable,
	/// the visibility flags read-only.
	/// </summary>
	public interface IButtonContentSubEditorViewModelDelegate
	{
		ActiveContentType ActiveContentType { get; set; }

		Snap.Core.ViewModels.Common.IContentEditorVMAudioHelperDelegate AudioCueDelegate { get; }

		bool ContentEditorActiveTypePickerVisible { get; }

		bool ContentEditorAudioCueVisible { get; }

		bool ContentEditorLabelVisible { get; }

		bool ContentEditorMessageVisible { get; }

		bool ContentEditorSymbolPickerVisible { get; }

		string Label { get; set; }

		string LabelPlaceholder { get; set; }

		bool LabelSetByUser { get; set; }

		Snap.Core.ViewModels.Common.IContentEditorVMAudioHelperDelegate MessageDelegate { get; }

		Snap.Core.ViewModels.Common.ISymbolPickerViewModelDelegate SymbolPickerDelegate { get; }
	}

	public enum InflectionTarget
	{
		InflectMessageWindow,
		InflectGrammarButtons
	}

	public enum InflectorButtonEditorSubEditorType
	{
		InflectorType,
		InflectionTarget
	}

	public enum KeyboardButtonEditorSubEditorType
	{
		KeyType
	}

	public enum PredictorButtonEditorSubEditorType
	{
		PredictorType
	}

	/// <summary>
	/// Bit values are Label 1, Message 4 and AudioCue 8, with 2 unassigned; Label | AudioCue is 9
	/// and prints as "Label, AudioCue". HasFlag(None) is true for every value because None is 0, so
	/// test for None with equality.
	/// </summary>
	[Flags]
	public enum ContentEditorConfiguration
	{
		None = 0,
		Label = 1,
		Message = 4,
		AudioCue = 8
	}

	/// <summary>
	/// Both methods key on a PropertyInfo; MakeModifiedContentTypeHandler returns a
	/// ContentTypeHandlerBase, which can be stored back through the settable ContentTypeHandler.
	/// </summary>
	public interface IContentTypeHandlerOwner
	{
		ContentTypeHandlerBase ContentTypeHandler { get; set; }

		object GetContentTypeHandlerValue(PropertyInfo propertyInfo);

		ContentTypeHandlerBase MakeModifiedContentTypeHandler(PropertyInfo propertyInfo, object newValue);
	}
}

namespace Snap.Core.ViewModels.Editor.PageSet
{
	public enum LinkIndicatorSubEditorType
	{
		CornerTabColor
	}

	public enum NavigationButtonPreferencesSubEditorType
	{
		None,
		BackgroundColor,
		BorderColor,
		ArrowColor,
		BorderWidth
	}

	public enum PageSetAboutSubEditorType
	{
		None,
		ContentDeveloper
	}

	public enum PageSetAdaptiveButtonsSubEditorType
	{
		None,
		AccessibleTriangleButton,
		AccessibleSquareButton
	}

	public enum PageSetContentDeveloperSubEditorType
	{
		None,
		Language,
		PreferredGridSizes
	}

	/// <summary>
	/// AccessibleTriangleButton and AccessibleSquareButton sit at 1 and 2 here as in
	/// PageSetAdaptiveButtonsSubEditorType, but the enums are distinct types and need a cast to
	/// convert.
	/// </summary>
	public enum PageSetPreferencesSubEditorType
	{
		None,
		AccessibleTriangleButton,
		AccessibleSquareButton,
		ToolBarRows,
		ToolbarLocation,
		LanguageSettings,
		PageSetScanGroup
	}

	public enum PageSetSettingsSubEditorType
	{
		None,
		PageSet,
		HomePage,
		KeyboardPage
	}

	/// <summary>
	/// Seventeen members run from None 0 to NavigationButtonEditor 16; MessageWindowFont is 13, not
	/// next to MessageWindowFontSize at 4, and inserting a member anywhere but the end shifts every
	/// later value, including any stored numbers.
	/// </summary>
	public enum PageSetStyleSubEditorType
	{
		None,
		Font,
		FontSize,
		LabelPlacement,
		MessageWindowFontSize,
		MessageWindowTextColor,
		PageColor,
		MessageBarColor,
		MessageWindowColor,
		MessageWindowHighlightColor,
		ToolbarColor,
		GridMarginFactor,
		LinkVisualization,
		MessageWindowFont,
		SkinColor,
		HairColor,
		NavigationButtonEditor
	}
}

namespace Snap.Core.ViewModels.Editor.UserSettings
{
	public enum BackupAccountOption
	{
		None,
		CurrentAccount,
		OtherUser
	}

	public enum GoogleConsentScreenState
	{
		ScreenOne,
		ScreenTwo
	}

	public enum UserSettingsPreferencesSubEditorType
	{
		None,
		ResetLearnedPredictions
	}

	public enum UserSettingsSubEditorType
	{
		None,
		User,
		SpeechVoice,
		PronunciationExceptions,
		SpeechOutputDevice,
		LanguageVoices
	}
}

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
	public enum AmsAutoscanAfterSubEditorType
	{
		None,
		AutoScanAfterSpeaking
	}

	/// <summary>
	/// There is no None member, so the default is HighlightColor; FeedbackVoiceSubEditorType
	/// likewise defaults to Voice.
	/// </summary>
	public enum AmsHighlightSubEditorType
	{
		HighlightColor,
		HighlightThickness
	}

	public enum AmsScanPatternSubEditorType
	{
		None,
		Pattern,
		Passes
	}

	public enum AmsScanTypeSubEditorType
	{
		None,
		Switch1Input,
		Switch2Input,
		AutoscanSpeed,
		AutoscanTransTime,
		AutoscanScanAfter,
		OneSwitchPauseTime,
		InverseSpeed
	}

	/// <summary>
	/// Thirty-three members run from None 0 to GazeSelectionCalibration 32, grouped by their
	/// prefixes; values depend on position, so reordering changes every later number.
	/// </summary>
	public enum AmsSubEditorType
	{
		None,
		AccessMethod,
		TouchNavigationType,
		TouchEnterHoldTime,
		TouchEnterReleaseTime,
		TouchEnterDelayTime,
		TouchEnterHighlighting,
		TouchExitHoldTime,
		TouchExitReleaseTime,
		TouchExitDelayTime,
		TouchExitHighlighting,
		TouchExitFeedbackVoice,
		AuditoryTouchHoldTime,
		AuditoryTouchReleaseTime,
		AuditoryTouchDelayTime,
		AuditoryTouchHighlighting,
		AuditoryTouchFeedbackVoice,
		MouseDwellSelectionType,
		MouseDwellHighlighting,
		MouseDwellFeedbackVoice,
		ScanningScanType,
		ScanningScanPattern,
		ScanningHighlighting,
		ScanningHoldTime,
		ScanningReleaseTime,
		ScanningFeedbackVoice,
		GazeSelectionActivationType,
		GazeSelectionFeedback,
		GazeSelectionWindowsControlType,
		GazeSelectionFeedbackVoice,
		GazeSelectionOffscreenMenu,
		GazeSelectionDelayAfterPageChange,
		GazeSelectionCalibration
	}

	public enum FeedbackVoiceSubEditorType
	{
		Voice,
		PronunciationExceptions,
		AudioFeedbackOutputDevice,
		AudioFeedbackLanguageVoices
	}

	public enum GazeActivationSubEditorType
	{
		None,
		DwellTime,
		MinBlinkTime,
		MaxBlinkTime,
		SwitchInput,
		SwitchPressDuration,
		SwitchRepeatDuration
	}

	public enum GazeCalibrationSettingsSubEditorType
	{
		None,
		NumberOfPoints,
		EyeToTrack
	}

	public enum GazeFeedbackSubEditorType
	{
		None,
		FeedbackColor
	}

	public enum MouseDwellSelectionSubEditorType
	{
		None,
		DwellTime,
		SwitchInput
	}
}

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
	/// <summary>
	/// NoConnection is 0, so an unset fetch state reads as having no connection rather than as
	/// Retrieving.
	/// </summary>
	public enum DownloadableItemFetchState
	{
		NoConnection,
		Retrieving,
		Done
	}

	/// <summary>
	/// Success is 0, so an unassigned FinalizeResult reads as Success; a failure must be set
	/// explicitly.
	/// </summary>
	public enum FinalizeResult
	{
		Success,
		Failed
	}

	public interface INewUserWizardGridSizePickerItem
	{
		IMvxCommand SelectCommand { get; }

		string Title { get; }
	}
}

namespace Snap.Core.ViewModels.Editor.Common
{
	/// <summary>
	/// CommandViewModels is an ObservableCollection, so bound views follow inserts, moves and
	/// removals through CollectionChanged; the four commands are plain ICommand, whose CanExecute
	/// decides whether each action is offered.
	/// </summary>
	public interface IEditorCommandViewModel : IMvxViewModel, INotifyPropertyChanged
	{
		string Title { get; }

		string ParentTitle { get; }

		string DeleteLabel { get; }

		bool ShowNavigationBar { get; }

		bool DisableCommandEditing { get; }

		bool SuppressNavigationAnimation { get; }

		ObservableCollection<CommandViewModel> CommandViewModels { get; }

		CommandPickerViewModel CommandPickerViewModel { get; set; }

		ICommandParametersEditorViewModel CommandParametersEditorViewModel { get; set; }

		string CommandEditingDisabledLabel { get; }

		bool CanEditAndHasNoCommands { get; }

		string AddLabel { get; }

		ICommand EditCommand { get; }

		ICommand InsertCommand { get; }

		ICommand MoveCommand { get; }

		ICommand RemoveCommand { get; }
	}
}

namespace Snap.Core.ViewModels.Editor.Common.Command
{
	public enum ChangeAccessMethodParametersSubEditor
	{
		AccessMethod1,
		AccessMethod2
	}

	public interface ICommandPickerCallback
	{
		IBritezaImage FavoriteOffImage { get; }

		IBritezaImage FavoriteOnImage { get; }

		IBritezaImage InfoImage { get; }

		void FavoriteDidToggle(CommandPickerItem commandPickerItem);

		void ShowDescriptions(CommandPickerCategory commandPickerCategory);
	}

	public enum LineType
	{
		Title,
		ScriptLine
	}

	/// <summary>
	/// NA is 0 and therefore the default.
	/// </summary>
	public enum OptionalAccessMethodType
	{
		NA,
		Touch,
		TouchEnter,
		TouchExit,
		AuditoryTouch,
		MouseDwell,
		GazeSelection,
		Scanning
	}

	/// <summary>
	/// ActualViewModelType returns a System.Type, letting a caller inspect at run time the concrete
	/// view model type behind this interface.
	/// </summary>
	public interface ICommandParametersEditorViewModel : IMvxViewModel
	{
		CommandHandler Command { get; }

		Type ActualViewModelType { get; }

		string PageTitleText { get; }
	}
}

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
	/// <summary>
	/// Invalid is 0, so an unset modifier reads as Invalid rather than Ctrl.
	/// </summary>
	public enum AccessItModifier
	{
		Invalid,
		Ctrl,
		Alt,
		Shift,
		Gui
	}

	/// <summary>
	/// TryGetText follows the Try pattern: C# forces the out text to be assigned even when it
	/// returns false, and callers should use it only after a true result.
	/// </summary>
	public interface IAccessItKeySequence
	{
		IEnumerable<KeyboardEvent> GetKeys();

		IEnumerable<AccessItModifier> GetModifiers();

		bool TryGetText(out string text);
	}

	public enum SendKeyboardKeyParametersSubEditor
	{
		KeyEditor,
		DelayTime
	}

	public enum SendMouseClicksParametersSubEditor
	{
		ClickType,
		DelayTime
	}

	public enum SendMouseMovementParametersSubEditor
	{
		DelayTime
	}
}

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
	/// <summary>
	/// None is 6, not 0, so default(UiLearningStatus) is FailedToStart and an unset status reads as
	/// a failure; thirteen members run to FailedToLicense at 12.
	/// </summary>
	public enum UiLearningStatus
	{
		FailedToStart,
		FailedDuringLearn,
		Succeeded,
		LearningReadyForPress,
		LearningReadyForPressAndRelease,
		LearningReadyForRelease,
		None,
		TimedOut,
		DisablingEyeTracker,
		SendingTestSignal,
		TestSignalSent,
		FailedToSendTestSignal,
		FailedToLicense
	}
}

namespace Snap.Core.ViewModels.Editor.ImportExport
{
	/// <summary>
	/// Only deletion returns a Task that callers can await; RequestShowInfo and RequestShowSyncInfo
	/// return void.
	/// </summary>
	public interface IPackageInfoItemCallback
	{
		IBritezaImage CheckmarkImage { get; }

		IBritezaImage InfoImage { get; }

		string GetDeleteText(PackageInfoItem packageInfoItem);

		IBritezaImage GetSyncImage(PackageInfoItem packageInfoItem);

		string GetSyncInfoText(PackageInfoItem packageInfoItem);

		Task RequestDeleteAsync(PackageInfoItem packageInfoItem);

		void RequestShowInfo(PackageInfoItem packageInfoItem);

		void RequestShowSyncInfo(PackageInfoItem packageInfoItem);
	}

	public enum PackageItemSort
	{
		Date,
		Name,
		SharedBy
	}
}

namespace Snap.Core.ViewModels.Editor.Page
{
	public enum ContentTagUpdateType
	{
		Add,
		Remove,
		Clear
	}

	public interface IImportedPageInfoCallback
	{
		IBritezaImage GetConflictImage(ImportedPageInfo pageInfo);

		void OpenConflictResolution(ImportedPageInfo pageInfo);

		BritezaColor GetConflictBackgroundColor(ImportedPageInfo pageInfo);
	}

	/// <summary>
	/// None is 0, so an unset import source is neither of the two sources.
	/// </summary>
	public enum ImportSource
	{
		None,
		MyTobiiPeltemex,
		Local
	}
}

namespace Snap.Core.ViewModels.Editor.PageSet
{
	/// <summary>
	/// Implementers must provide both generic and non-generic GetEnumerator, and listing
	/// IEnumerable again adds nothing; PageSetOptions as IReadOnlyList gives indexed access and
	/// Count alongside enumeration.
	/// </summary>
	public interface IBasePageSetGrouping : ILocalizable, IEnumerable<NewPageSetItemInfo>, IEnumerable
	{
		CultureInfo CultureInfo { get; }

		IReadOnlyList<NewPageSetItemInfo> PageSetOptions { get; }

		string GroupTitleText { get; }

		string GroupDetailText { get; }
	}

	/// <summary>
	/// Most queries and requests take an IPageSetDescriptor, but RequestDelete and
	/// RequestShowSyncInfo take the PageSetItemInfo itself.
	/// </summary>
	public interface IPageSetItemCallback
	{
		IBritezaImage CheckmarkImage { get; }

		IBritezaImage EditImage { get; }

		IBritezaImage SaveImage { get; }

		IBritezaImage ShareImage { get; }

		IBritezaImage GetSyncImage(IPageSetDescriptor pageSetDescriptor);

		IUser CurrentUser { get; }

		string GetSyncInfoText(IPageSetDescriptor pageSetDescriptor);

		string GetSyncOwnerEmailIfNotOwner(IPageSetDescriptor pageSetDescriptor);

		bool IsSynced(IPageSetDescriptor pageSetDescriptor);

		void RequestDelete(PageSetItemInfo pageSetItem);

		void RequestEdit(IPageSetDescriptor pageSetDescriptor);

		void RequestSave(IPageSetDescriptor pageSetDescriptor);

		void RequestShare(IPageSetDescriptor pageSetDescriptor);

		void RequestShowSyncInfo(PageSetItemInfo pageSetItem);

		bool SyncIsInErrorState(IPageSetDescriptor pageSetDescriptor);
	}
}

namespace Snap.Core.ViewModels.Editor.Symbols
{
	public enum SymbolSetItemPickerType
	{
		SafeSearch,
		Installed,
		Downloadable,
		Message
	}
}

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
	public enum SystemSettingsPowerUserSubEditorType
	{
		Server,
		ScanGroupVisualization
	}

	public enum SystemSettingsPreferencesSubEditorType
	{
		None,
		Language,
		Passcode
	}
}

namespace Snap.Core.ViewModels.Content
{
	/// <summary>
	/// None is 0 and the default, so no ghost-button action is implied by an unset value.
	/// </summary>
	public enum GhostButtonChoice
	{
		None,
		LinkToNewPage,
		LinkToExistingPage,
		LinkToCopyOfExistingPage,
		LinkToQuadaDorPageAfterImport,
		LinkToLocalPageAfterImport,
		AddButton,
		AddMessageWindow
	}
}

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Find returns object, so callers must cast the result; the signature does not say what an
	/// unknown name yields.
	/// </summary>
	public interface IValueConverterLookup
	{
		object Find(string name);
	}
}

namespace Snap.Core.ViewModels.DataTracking
{
	/// <summary>
	/// None is 0 and the default, meaning no shortcut range is selected.
	/// </summary>
	public enum TimeRangeShortcut
	{
		None,
		Today,
		Yesterday,
		ThisWeek,
		LastWeek,
		ThisMonth,
		LastMonth
	}
}

namespace Snap.Core.ViewModels.Content
{
	public enum ButtonStyle
	{
		Standard,
		Folder,
		Select,
		Light
	}

	public interface IButtonElementViewModel
	{
		bool CanMove { get; }

		int CornerRadius { get; }

		ICommand DoubleTapped { get; }

		Snap.Core.ViewModels.Common.IGridLayoutValues GridLayoutValues { get; }

		ICommand Tapped { get; }
	}

	/// <summary>
	/// Initialize is a separate step from construction, and the interface fixes no order between it
	/// and Dispose; AccessibilityBounds is settable by whoever lays the element out.
	/// </summary>
	public interface IElementViewModel : IAccessibilitySelectable, IAccessibilityItem, IDisposable
	{
		bool CanMove { get; }

		BritezaAccessRect AccessibilityBounds { get; set; }

		IElement Model { get; }

		void Initialize();
	}

	/// <summary>
	/// The new Model hides IElementViewModel.Model, so an implementing class must satisfy both,
	/// usually by implementing the base one explicitly; the class and IElement constraint lets any
	/// TModel convert to IElement implicitly.
	/// </summary>
	public interface IElementViewModel<TModel> : IElementViewModel, IAccessibilitySelectable, IAccessibilityItem, IDisposable where TModel : class, IElement
	{
		new TModel Model { get; }
	}

	public interface IOffscreenViewModel : IAccessibilityGroup, IAccessibilityItem, ILocalizable
	{
		string AudioCueLanguage { get; set; }
	}

	public interface IOnlineVoiceConnectionNotification
	{
		void ShowContent();
	}

	public interface IPageSetViewModel
	{
		bool PrintingMode { get; }

		Snap.Core.EntityModel.PageSet PageSet { get; }
	}

	public interface IPremiumSymbolUsageHost
	{
		bool IsGuidedWalkthroughActive { get; }

		bool CanShowPurchaseDialogForProduct(SnapAppStoreProductType product);

		void ForceShowPurchaseDialogForProduct(SnapAppStoreProductType product);

		void ShowPremiumSymbolPurchaseMenu(SnapAppStoreProductType product);
	}

	public enum PageUiState
	{
		Loading,
		Visible,
		BeginScroll,
		EndScroll
	}

	/// <summary>
	/// Handlers receive both the new state and the page type, so one subscriber can react
	/// differently per page type.
	/// </summary>
	public delegate void PageUiStateChanged(PageUiState state, PageType pageType);

	public enum ScrollIndicatorLocation
	{
		None,
		Left,
		Right,
		EditLeft,
		EditRight
	}

	/// <summary>
	/// Any method or lambda that turns a parent GridElementViewModel and an IElement into an
	/// IElementViewModel can be plugged in.
	/// </summary>
	public delegate IElementViewModel ElementViewModelFactory(GridElementViewModel parent, IElement model);
}

namespace Snap.Core.ViewModels.Editor
{
	public interface IEditorViewModel : IMvxViewModel, ILocalizable
	{
		IPageSetEditor Editor { get; set; }
	}

	/// <summary>
	/// IMvxViewModel and ILocalizable are already inherited through IEditorViewModel, so listing
	/// them again has no effect; SubEditorViewModel is typed as a plain IMvxViewModel.
	/// </summary>
	public interface IParentEditorViewModel : IEditorViewModel, IMvxViewModel, ILocalizable
	{
		IMvxViewModel SubEditorViewModel { get; set; }
	}
}
