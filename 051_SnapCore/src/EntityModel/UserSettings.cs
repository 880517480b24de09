using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

using SQLite.Net.Attributes;

using Briteza.Access;
using Briteza.Access.BasicAccess;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;

namespace Snap.Core.EntityModel
{
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1602:EnumerationItemsMustBeDocumented", Justification = "Many values.")]
    public class UserSettings : IPersistable, INotifyPropertyChanged
    {
        /// <summary>
        /// Default user name.
        /// </summary>
        public static readonly string DefaultUserName = "Tobii Peltemex";

        /// <summary>
        /// The default SpeakOnInsertToMessageWindow value.
        /// </summary>
        public static readonly bool DefaultSpeakOnInsertToMessageWindow = true;

        /// <summary>
        /// The default SymbolateMessageWindow value.
        /// </summary>
        public static readonly bool DefaultSymbolateMessageWindow = false;

        /// <summary>
        /// The default highlight message window user on the touch bar.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultHighlightMessageWindow = true;

        /// <summary>
        /// The default SymbolatePredictorButtons value.
        /// </summary>
        public static readonly bool DefaultSymbolatePredictorButtons = true;

        /// <summary>
        /// The default SpeechInterruptsSpeech value.
        /// </summary>
        public static readonly bool DefaultSpeechInterruptsSpeech = true;

        /// <summary>
        /// The default ClearMessageWindowOnInsertAfterSpeaking value.
        /// </summary>
        public static readonly bool DefaultClearMessageWindowOnNextInsertAfterSpeaking = false;

        /// <summary>
        /// The default value for speaking characters.
        /// </summary>
        public static readonly bool DefaultSpeakCharacters = true;

        /// <summary>
        /// The default value for AutomorphGrammarButtonsEnabled.
        /// </summary>
        [System.ObsoleteAttribute("Migrated to PageSetProperties")]
        public static readonly bool DefaultAutomorphGrammarButtonsEnabled = true;

        /// <summary>
        /// The default value for FormContractionsEnabled.
        /// </summary>
        [System.ObsoleteAttribute("Migrated to PageSetProperties")]
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultFormContractionsEnabled = true;

        /// <summary>
        /// The default input AccessMethodType.
        /// </summary>
        public static readonly AccessMethodType DefaultAccessMethodType = AccessMethodType.Touch;

        /// <summary>
        /// The default navigation type for this user.
        /// </summary>
        public static readonly NavigationType DefaultNavigationType = NavigationType.Swipe;

        #region Touch defaults

        /// <summary>
        /// The default touch selection feedback sound.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Reviewed and unwilling to change base on FxCop False Positive.")]
        public static readonly bool DefaultTouchSelectionFeedbackSound = false;

        /// <summary>
        /// The default touch enter selection feedback sound.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultTouchEnterSelectionFeedbackSound = false;

        /// <summary>
        /// The default touch enter top bar navigation buttons accessible value
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultTouchEnterTopBarNavButtonsAccessible = true;

        /// <summary>
        /// The default touch exit selection feedback sound.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultTouchExitSelectionFeedbackSound = false;

        /// <summary>
        /// The default touch exit top bar navigation buttons accessible value
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultTouchExitTopBarNavButtonsAccessible = true;

        #endregion Touch defaults

        #region Auditory Touch defaults

        /// <summary>
        /// The default Auditory Touch selection feedback sound.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultAuditoryTouchSelectionFeedbackSound = false;

        /// <summary>
        /// The default Auditory Touch RequireTwoSelections setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultAuditoryTouchRequireTwoSelections = false;

        /// <summary>
        /// The default Auditory Touch TopBarNavButtonsAccessible setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultAuditoryTouchTopBarNavButtonsAccessible = true;

        /// <summary>
        /// The default Auditory Touch ButtonBoundaryFeedbackSound setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultAuditoryTouchButtonBoundaryFeedbackSound = true;

        #endregion Auditory Touch defaults

        /// <summary>
        /// The default value for touch or auditory touch hold time.
        /// </summary>
        public static readonly int DefaultHoldTime = 0;

        /// <summary>
        /// The default touch or auditory touch release time.
        /// </summary>
        public static readonly int DefaultReleaseTime = 0;

        /// <summary>
        /// The default touch delay time.
        /// </summary>
        public static readonly int DefaultDelayTime = 0;

        /// <summary>
        /// The default highlight type for cells.
        /// </summary>
        public static readonly AccessMethodHighlightType DefaultAccessMethodHighlightType =
            AccessMethodHighlightType.Outline;

        /// <summary>
        /// The default highlight color for cells.
        /// </summary>
        public static readonly BritezaColor DefaultAccessMethodHighlightColor = BritezaColors.Blue;

        /// <summary>
        /// The default inverse scan access method cell highlight thickness value.
        /// </summary>
        public static readonly AccessMethodHighlightThickness DefaultAccessMethodHighlightThickness =
            AccessMethodHighlightThickness.Medium;

        /// <summary>
        /// The default type of scan to apply to scanning on startup.
        /// </summary>
        public static readonly ScanType DefaultScanType = ScanType.AutoScan;

        /// <summary>
        /// The default SwitchHotKey for the first Scanning switch.
        /// </summary>
        public static readonly SwitchHotKey DefaultSwitch1Input = SwitchHotKey.Space;

        /// <summary>
        /// The default SwitchHotKey for the second Scanning switch.
        /// </summary>
        public static readonly SwitchHotKey DefaultSwitch2Input = SwitchHotKey.Enter;

        /// <summary>
        /// The default AutoScan Move time in ms.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1515:SingleLineCommentMustBePrecededByBlankLine",
            Justification = "This is existing code pre-dating the adoption of this rule.")]
        public static readonly int DefaultAutoscanMoveTime = 1000;

        /// <summary>
        /// The default AutoScan transition time in ms.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Reviewed. Suppression is OK here.")]
        public static readonly int DefaultAutoscanTransTime = 300;

        /// <summary>
        ///  The default time the switch must be held to activate a scan switch, in ms.
        /// </summary>
        public static readonly int DefaultScanSwitchHoldTime = 0;

        /// <summary>
        /// The default pause before scan starts pause time value.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Reviewed. Suppression is OK here.")]
        public static readonly int DefaultOneSwitchPauseTime = 1000;

        /// <summary>
        /// The default autoscan after selecting a cell setting.
        /// </summary>
        public static readonly bool DefaultAutoscanAfterSelection = true;

        /// <summary>
        /// The default value for whether scanning begins after a page change.
        /// </summary>
        public static readonly bool DefaultAutoscanAfterPageChange = true;

        /// <summary>
        /// The default value for whether Autoscan begins after speaking.
        /// </summary>
        public static readonly AutoScanAfterSpeaking DefaultAutoscanAfterSpeaking =
            AutoScanAfterSpeaking.SpeakingFinished;

        /// <summary>
        /// The default value for Autoscan speaking full cue.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultAutoscanSpeakFullCue = false;

        /// <summary>
        /// The default value for Inverse scan speaking full cue.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultInverseScanSpeakFullCue = false;

        /// <summary>
        /// The default scan pattern.
        /// </summary>
        public static readonly ScanPattern DefaultScanPattern = ScanPattern.RowColumn;

        /// <summary>
        /// The default scan passes value.
        /// </summary>
        public static readonly ScanPasses DefaultScanPasses = ScanPasses.Two;

        /// <summary>
        /// The default scan post pass action value.
        /// </summary>
        public static readonly ScanPostPassAction DefaultScanPostPassAction = ScanPostPassAction.Reset;

        /// <summary>
        /// The default group scan value.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultGroupScan = false;

        /// <summary>
        /// The default scan from last setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultScanFromLast = false;

        /// <summary>
        /// The default scan top bar setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultScanTopBar = false;

        /// <summary>
        /// The default scan blank buttons setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultScanBlankBtns = false;

        /// <summary>
        /// The default InverseScan Move time in ms.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Reviewed. Suppression is OK here.")]
        public static readonly int DefaultInverseScanMoveTime = 1000;

        /// <summary>
        /// The default ScanningZoom setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultScanningZoom = false;

        /// <summary>
        /// The default scanning selection feedback sound.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultScanningSelectionFeedbackSound = false;

        /// <summary>
        /// The default UseFeedbackVoice setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultUseFeedbackVoice = false;

        /// <summary>
        /// The default mouse-dwell DwellTime setting.
        /// </summary>
        public static readonly int DefaultDwellTime = 1000;

        /// <summary>
        /// The default value for the mouse-dwell SelectType setting.
        /// </summary>
        public static readonly MouseDwellSelectType DefaultMouseDwellSelectType = MouseDwellSelectType.Dwell;

        /// <summary>
        /// The default value for PauseAccessMethodButtonEnabled.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultPauseAccessMethodButtonEnabled = true;

        /// <summary>
        /// The default value for MouseDwellSelectionFeedbackSound.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultMouseDwellSelectionFeedbackSound = false;

        /// <summary>
        /// The default value for MouseDwellTopBarNavButtonsAccessible.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultMouseDwellTopBarNavButtonsAccessible = true;

        /// <summary>
        /// The default filter tags.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Reviewed. Suppression is OK here.")]
        public static readonly string DefaultFilterTags = string.Empty;

        /// <summary>
        /// The default value for the use of a button select type navigation.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultUseButtonNavigation = false;

        /// <summary>
        /// The default user level number.
        /// </summary>
        public static readonly int DefaultLanguageLevel = 0;

        /// <summary>
        /// The default maximum blink time.
        /// </summary>
        public static readonly int DefaultMaxBlinkTime = 4000;

        /// <summary>
        /// The default minimum blink time.
        /// </summary>
        public static readonly int DefaultMinBlinkTime = 800;

        /// <summary>
        /// The default switch repeat duration.
        /// </summary>
        public static readonly int DefaultSwitchRepeatDuration = 1500;

        /// <summary>
        /// The default switch press duration.
        /// </summary>
        public static readonly int DefaultSwitchPressDuration = 0;

        /// <summary>
        /// The default feedback radius.
        /// </summary>
        public static readonly double DefaultFeedbackRadius = 30.0;

        /// <summary>
        /// The default activation method for gaze selections.
        /// </summary>
        public static readonly GazeSelectionActivationMethod DefaultActivationMethod =
            GazeSelectionActivationMethod.Dwell;

        /// <summary>
        /// The default visual feedback to be displayed by gaze selection.
        /// </summary>
        public static readonly DwellFeedbackType DefaultDwellFeedbackType = DwellFeedbackType.Clock;

        /// <summary>
        /// The default static visual feedback to be displayed by gaze selection.
        /// </summary>
        public static readonly StaticFeedbackType DefaultStaticFeedbackType = StaticFeedbackType.PulsatingDot;

        /// <summary>
        /// The default auditory feedback to be displayed by gaze selection.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultGazeSelectionSelectionFeedbackSound = false;

        /// <summary>
        /// The default value for GazeSelectionTopBarNavButtonsAccessible.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultGazeSelectionTopBarNavButtonsAccessible = true;

        /// <summary>
        /// The default value allowing gaze position to be tracked.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultTrackGazePosition = false;

        /// <summary>
        /// The default value preventing reselection.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultPreventReselection = true;

        /// <summary>
        /// The default value for offscreen pause.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultOffscreenPause = true;

        /// <summary>
        /// The default value for offscreen sleep.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultOffscreenSleep = false;

        /// <summary>
        /// The default value for allowing cells to be selected natively while paused.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultOffscreenNativeAccess = false;

        /// <summary>
        /// The default value for TopBarSyncVisible.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultTopBarSyncVisible = true;

        /// <summary>
        /// The default value for TrackButtonUsage.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultTrackButtonUsage = false;

        /// <summary>
        /// The default value for ShowButtonUsageCounts.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultShowButtonUsageCounts = false;

        /// <summary>
        /// The default value for whether button modeling is allowed to be displayed.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultShowButtonModelingUsageCounts = false;

        /// <summary>
        /// The default value for whether the lightbulb button is enabled in use mode.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultLightbulbVisibleInUseMode = true;

        /// <summary>
        /// The default value for AtlasPlayerMenuButtonDock.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly AtlasPlayerMenuButtonDock DefaultAtlasPlayerMenuButtonDock =
            AtlasPlayerMenuButtonDock.BottomRight;

        public static readonly string DefaultCommandPickerFavoritesCmdHandlers =
            "{\"$type\":\"1\",\"$values\":" +
                "[" +
                "{\"$type\":\"2\"},{\"$type\":\"3\"},{\"$type\":\"4\"},{\"$type\":\"58\"}," +
                "{\"$type\":\"54\"},{\"$type\":\"8\"},{\"$type\":\"9\"},{\"$type\":\"67\"}" +
                "]" +
            "}";

        public static readonly bool DefaultAlwaysShowMessageWindowCaret = true;

        /// <summary>
        /// The default value for SegmentUniqueUserId.
        /// </summary>
        public static readonly string DefaultSegmentUniqueUserId = string.Empty;

        /// <summary>
        /// The default calibration number of points.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly GazeCalibrationNumberOfPoints DefaultNumberOfCalibrationPoints =
            GazeCalibrationNumberOfPoints.Nine;

        /// <summary>
        /// The default calibration eye-to-track setting.
        /// </summary>
        public static readonly GazeCalibrationEyeToTrack DefaultCalibrationEyeToTrack =
            GazeCalibrationEyeToTrack.Both;

        /// <summary>
        /// The default calibration randomization.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultCalibrationRandomize = false;

        /// <summary>
        /// The default stepthrough calibration setting.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public static readonly bool DefaultCalibrationStepthrough = false;

        /// <summary>
        /// The default auto-capitalization setting.
        /// </summary>
        public static readonly bool DefaultAutocapitalizeMessageWindow = true;

        /// <summary>
        /// The default mix feedback setting.
        /// </summary>
        public static readonly bool DefaultMixFeedback = false;

        /// <summary>
        /// The default audio feedback volume.
        /// </summary>
        public static readonly int DefaultFeedbackVolume = 100;

        /// <summary>
        /// The default automatically speak sentences setting.
        /// </summary>
        public static readonly bool DefaultAutomaticallySpeakSentences = false;

        /// <summary>
        /// The access selection sharpen duration in ms.
        /// </summary>
        public const int AccessSelectionSharpenDurationMS = 350;

        private bool _muteAudioFeedback;

        private List<Guid> _preferredLibraryOrder;

        private Dictionary<string, SecureCredentials> _securedCredentials;

        private string _serializedFilterTags;

        private string _serializedLibraryOrder;

        private string _serializedSecuredCredentials;

        private HashSet<Tag> _userFilterTags;

        private IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner;

        private string _serializedElevenLabsSettings;

        private ElevenLabsSettings _elevenLabsSettings;

        [PrimaryKey, AutoIncrement]
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder",
            Justification = "Auto-generating properties here are not considered Fields.")]
        public int Id { get; private set; }

        public string Version { get; set; }

        public DateTime Timestamp { get; private set; }

        public string Name { get; set; }

        public Guid PageSetGuid { get; set; }

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool SymbolateMessageWindow { get; set; }
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool HighlightMessageWindow { get; set; } = true;

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool SymbolatePredictorButtons { get; set; }

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool SpeakOnInsertToMessageWindow { get; set; }

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool SpeechInterruptsSpeech { get; set; }

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool ClearMessageWindowOnInsertAfterSpeaking { get; set; }

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool SpeakCharacters { get; set; }

        /// <summary>
        /// Indicates whether the user type is a Grammar User or non-Grammar User type.
        ///
        /// This is a read-only property for older users who have not migrated this to page set properties.
        /// </summary>
        [System.ObsoleteAttribute("Migrated to PageSetProperties, but should be retained immutably in perpetuity to support migration.")]
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool AutomorphGrammarButtonsEnabled { get; set; }

        /// <summary>
        /// Indicates whether contractions should be formed.
        /// This applies only to messages using automorph grammar buttons.
        /// </summary>
        [System.ObsoleteAttribute("Migrated to PageSetProperties, but should be retained immutably in perpetuity to support migration.")]
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool FormContractionsEnabled { get; set; }

        /// <summary>
        /// The input method by which this user interacts with the device.
        /// </summary>
        public AccessMethodType AccessMethodType { get; set; }

        /// <summary>
        /// The type of navigation to apply when using Touch input.
        /// </summary>
        public NavigationType TouchNavigationType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether selections in touch mode should be accompanied by audio feedback.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool TouchSelectionFeedbackSound { get; set; } = DefaultTouchSelectionFeedbackSound;

        /// <summary>
        /// Gets or sets the amount of time a user must hold before a selection is made.
        /// </summary>
        public int TouchEnterHoldTime { get; set; }

        /// <summary>
        /// Gets or sets the amount of time a user must release a selection before it is cancelled.
        /// </summary>
        public int TouchEnterReleaseTime { get; set; }

        /// <summary>
        /// Gets or sets the amount of time a user must move away from a selection before it is cancelled.
        /// Note: Actual delay time is based off 100ms intervals.
        /// </summary>
        public int TouchEnterDelayTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether selections in touchEnter mode should be
        /// accompanied by audio feedback.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool TouchEnterSelectionFeedbackSound { get; set; } = DefaultTouchEnterSelectionFeedbackSound;

        /// <summary>
        /// The highlight type to display while Touch Enter is active.
        /// </summary>
        public AccessMethodHighlightType TouchEnterHighlightType { get; set; }

        /// <summary>
        /// The highlight color to display while Touch Enter is active.
        /// </summary>
        public BritezaColor TouchEnterHighlightColor { get; set; }

        /// <summary>
        /// The highlight thickness to display while Touch Enter is active.
        /// </summary>
        public AccessMethodHighlightThickness TouchEnterHighlightThickness { get; set; }
            = DefaultAccessMethodHighlightThickness;

        /// <summary>
        /// Gets or sets a value indicating whether the buttons that enable scrolling back and forth
        /// in page history are enabled while Touch Enter is active.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool TouchEnterTopBarNavButtonsAccessible { get; set; } = DefaultTouchEnterTopBarNavButtonsAccessible;

        /// <summary>
        /// Gets or sets the amount of time a user must hold before a selection registers as exited.
        /// </summary>
        public int TouchExitHoldTime { get; set; }

        /// <summary>
        /// Gets or sets the amount of time a user must release a selection before it is considered
        /// intentionally exited.
        /// </summary>
        public int TouchExitReleaseTime { get; set; }

        /// <summary>
        /// Gets or sets the amount of time a user must move away from a selection before it registers
        /// as an exit.
        /// </summary>
        public int TouchExitDelayTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exits in touchExit mode should be accompanied by
        /// audio feedback.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool TouchExitSelectionFeedbackSound { get; set; } = DefaultTouchExitSelectionFeedbackSound;

        /// <summary>
        /// Gets or sets a value indicating whether exits in touchExit mode should have the buttons that
        /// enable scrolling back and forth in page history accessible.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool TouchExitTopBarNavButtonsAccessible { get; set; } = DefaultTouchExitTopBarNavButtonsAccessible;

        /// <summary>
        /// The highlight type to display while Touch Exit is active.
        /// </summary>
        public AccessMethodHighlightType TouchExitHighlightType { get; set; }

        /// <summary>
        /// The highlight color to display while Touch Exit is active.
        /// </summary>
        public BritezaColor TouchExitHighlightColor { get; set; }

        /// <summary>
        /// The highlight thickness to display while Touch Exit is active.
        /// </summary>
        public AccessMethodHighlightThickness TouchExitHighlightThickness { get; set; }
            = DefaultAccessMethodHighlightThickness;

        /// <summary>
        /// The value indicating whether the accessmethod voice should be used to speak feedback when a
        /// selection is made.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool TouchExitUseFeedbackVoice { get; set; }

        /// <summary>
        /// The value indicating whether the audio feedback mixes support.
        /// </summary>
        public bool TouchExitMixFeedback { get; set; }

        /// <summary>
        /// The value indicating the audio feedback volume.
        /// </summary>
        public int TouchExitFeedbackVolume { get; set; }

        /// <summary>
        /// Gets or sets the time in ms to hold Auditory Touch before selecting a button.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Auto-generating properties here are not considered Fields.")]
        public int AuditoryTouchHoldTime { get; set; }

        /// <summary>
        /// Gets or sets the amount of time a user must release Auditory Touch before it is cancelled.
        /// </summary>
        public int AuditoryTouchReleaseTime { get; set; }

        /// <summary>
        /// Gets or sets the amount of time a user must move away from a selection in Auditory Touch
        /// before it is cancelled.
        /// Note: Actual delay time is based off 100ms intervals.
        /// </summary>
        public int AuditoryTouchDelayTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether selections in AuditoryTouch mode should be accompanied
        /// by audio feedback.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool AuditoryTouchSelectionFeedbackSound { get; set; } = DefaultAuditoryTouchSelectionFeedbackSound;

        /// <summary>
        /// Gets or sets a value of the type of cell highlighting used during Auditory Touch.
        /// </summary>
        public AccessMethodHighlightType AuditoryTouchHighlightType { get; set; }

        /// <summary>
        /// Gets or sets a value of the cell highlight color used during Auditory Touch.
        /// </summary>
        public BritezaColor AuditoryTouchHighlightColor { get; set; }

        /// <summary>
        /// Gets or sets a value of the cell highlight thickness used during Auditory Touch.
        /// </summary>
        public AccessMethodHighlightThickness AuditoryTouchHighlightThickness { get; set; }
            = DefaultAccessMethodHighlightThickness;

        /// <summary>
        /// Gets or sets the unique identifier of the Audio Device to use for AuditoryTouch feedback audio.
        /// </summary>
        public string AuditoryTouchFeedbackOutputDeviceId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Auditory Touch requires two selections with a rest before either one
        /// to make a selection on a second swipe.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool AuditoryTouchRequireTwoSelections { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Auditory Touch have the buttons that enable scrolling back and
        /// forth in page history accessible.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool AuditoryTouchTopBarNavButtonsAccessible { get; set; } =
            DefaultAuditoryTouchTopBarNavButtonsAccessible;

        /// <summary>
        /// Gets or sets a value indicating whether Auditory Touch should play distinct feedback sounds when touch
        /// enters and touch exits and 'button' boundaries.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool AuditoryTouchButtonBoundaryFeedbackSound { get; set; } =
            DefaultAuditoryTouchButtonBoundaryFeedbackSound;

        /// <summary>
        /// The value indicating if auditory touch should mix feedback with other audio.
        /// </summary>
        public bool AuditoryTouchMixFeedback { get; set; }

        /// <summary>
        /// The value indicating the volume at which the feedback audio should be played.
        /// </summary>
        public int AuditoryTouchFeedbackVolume { get; set; }

        /// <summary>
        /// The type of scan to use to access questions.
        /// </summary>
        public ScanType ScanningScanType { get; set; }

        /// <summary>
        /// The switch for first activator in scanning episode.
        /// </summary>
        public SwitchHotKey ScanningSwitch1Input { get; set; }

        /// <summary>
        /// The switch for second activator in scanning episode.
        /// </summary>
        public SwitchHotKey ScanningSwitch2Input { get; set; }

        /// <summary>
        /// The time for move in ms.
        /// </summary>
        public int ScanningAutoscanMoveTime { get; set; }

        /// <summary>
        /// The time for transition.
        /// </summary>
        public int ScanningAutoscanTransTime { get; set; }

        /// <summary>
        /// Whether scanning should pause after group selection.
        /// </summary>
        public bool ScanningAutoscanAfterSelection { get; set; }

        /// <summary>
        /// Whether scanning should pause after a page change.
        /// </summary>
        public bool ScanningAutoscanAfterPageChange { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether Autoscan begins after speaking.
        /// </summary>
        public AutoScanAfterSpeaking ScanningAutoscanAfterSpeaking { get; set; }

        /// <summary>
        /// The value indicating whether AutoScan should read the entirety of a scan cue if able.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed and unwilling to change as base on FxCop False Positive.")]
        public bool ScanningAutoscanSpeakFullCue { get; set; } = DefaultAutoscanSpeakFullCue;

        /// <summary>
        /// The type of pattern to scan with.
        /// </summary>
        public ScanPattern ScanningScanPattern { get; set; }

        /// <summary>
        /// Whether to skip groups with one object in them after the first pass.
        /// </summary>
        public ScanPasses ScanningScanPasses { get; set; }

        /// <summary>
        /// The value indicating what to do after a group completes a scan pass.
        /// </summary>
        public ScanPostPassAction ScanningScanPostPassAction { get; set; }

        /// <summary>
        /// Whether scanning should highlight entire groups or individual cells.
        /// </summary>
        public bool ScanningGroupScan { get; set; }

        /// <summary>
        /// The value indicating whether the last group scanned should be inverse scanned.
        /// </summary>
        public bool ScanningScanFromLastSelection { get; set; }

        /// <summary>
        /// The value indicating whether the full page should be scanned or the top bar should be ignored.
        /// </summary>
        public bool ScanningScanTopBar { get; set; }

        /// <summary>
        /// The value indicating whether scanning buttons that are blank.
        /// </summary>
        public bool ScanningScanBlankButtons { get; set; }

        /// <summary>
        /// The highlight type to display while Scanning is active or suspended.
        /// </summary>
        public AccessMethodHighlightType ScanningHighlightType { get; set; }

        /// <summary>
        /// The highlight color to display while Scanning is active or suspended.
        /// </summary>
        public BritezaColor ScanningHighlightColor { get; set; }

        /// <summary>
        /// The highlight thickness to display while Scanning is active or suspended.
        /// </summary>
        public AccessMethodHighlightThickness ScanningHighlightThickness { get; set; }
            = DefaultAccessMethodHighlightThickness;

        /// <summary>
        /// The amount of time (in ms) the scanning switch must be held in order for a selection to be made.
        /// </summary>
        public int ScanningHoldTime { get; set; }

        /// <summary>
        /// The amount of time (in ms) for which the scanning switch can be continuously held before a press
        /// event is repeated.
        /// </summary>
        public int ScanningReleaseTime { get; set; }

        /// <summary>
        /// The pause time (in ms) to pause scanning on the first group.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Reviewed. Suppression is OK here.")]
        public int ScanningOneSwitchPauseTime { get; set; } = DefaultOneSwitchPauseTime;

        /// <summary>
        /// The value indicating whether the accessMethod voice should be used to speak feedback
        /// when a selection is made.
        /// </summary>
        public bool ScanningUseFeedbackVoice { get; set; }

        /// <summary>
        /// The value indicating whether the pause access method button is enabled.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool ScanningPauseAccessMethodButtonEnabled { get; set; } = DefaultPauseAccessMethodButtonEnabled;

        /// <summary>
        /// The inverse scan delay (in ms).
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Reviewed. Suppression is OK here.")]
        public int ScanningInverseMoveTime { get; set; } = DefaultInverseScanMoveTime;

        /// <summary>
        /// The value indicating whether inverse scan should read the entirety of a scan cue if able.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool ScanningInverseSpeakFullCue { get; set; } = DefaultInverseScanSpeakFullCue;

        /// <summary>
        /// The value indicating whether scanning should zoom the screen at the location of selection.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool ScanningZoom { get; set; } = DefaultScanningZoom;

        /// <summary>
        /// The value indicating whether scanning selection feedback sound will be played.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool ScanningSelectionFeedbackSound { get; set; } = DefaultScanningSelectionFeedbackSound;

        /// <summary>
        /// The value indicating if scanning should mix feedback with other audio.
        /// </summary>
        public bool ScanningMixFeedback { get; set; }

        /// <summary>
        /// The value indicating the volume at which the feedback audio should be played.
        /// </summary>
        public int ScanningFeedbackVolume { get; set; }

        /// <summary>
        /// The value indicating the amount of time in ms to wait to dwell on a cell before
        /// selecting it.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore",
            Justification = "Reviewed. Suppression is OK here.")]
        public int MouseDwellDwellTime { get; set; }

        /// <summary>
        /// The value indicating the type of cell highlighting for MouseDwell.
        /// </summary>
        public AccessMethodHighlightType MouseDwellHighlightType { get; set; }

        /// <summary>
        /// The value indicating the cell highlight color for MouseDwell.
        /// </summary>
        public BritezaColor MouseDwellHighlightColor { get; set; }

        /// <summary>
        /// The value indicating the cell highlight thickness for MouseDwell.
        /// </summary>
        public AccessMethodHighlightThickness MouseDwellHighlightThickness { get; set; }
            = DefaultAccessMethodHighlightThickness;

        /// <summary>
        /// The value indicating the selection type for MouseDwell.
        /// </summary>
        public MouseDwellSelectType MouseDwellSelectType { get; set; }

        /// <summary>
        /// The value indicating the the key to use for switch events when switch is
        /// the select type.  Only used when using external switched input.
        /// </summary>
        public SwitchHotKey MouseDwellSwitchInput { get; set; }

        /// <summary>
        /// The value indicating whether the accessMethod voice should be used to speak feedback
        /// when a selection is made.
        /// </summary>
        public bool MouseDwellUseFeedbackVoice { get; set; }

        /// <summary>
        /// The value indicating whether the pause access method button is enabled.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool MouseDwellPauseAccessMethodButtonEnabled { get; set; } = DefaultPauseAccessMethodButtonEnabled;

        /// <summary>
        /// The value indicating whether dwell selection feedback sound is allowed.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool MouseDwellSelectionFeedbackSound { get; set; } = DefaultMouseDwellSelectionFeedbackSound;

        /// <summary>
        /// The value indicating whether the buttons that enable scrolling back and forth
        /// in page history are enabled.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool MouseDwellTopBarNavButtonsAccessible { get; set; } = DefaultMouseDwellTopBarNavButtonsAccessible;

        /// <summary>
        /// The value indicating if MouseDwell should mix feedback with other audio.
        /// </summary>
        public bool MouseDwellMixFeedback { get; set; }

        /// <summary>
        /// The value indicating the volume at which the feedback audio should be played.
        /// </summary>
        public int MouseDwellFeedbackVolume { get; set; }

        /// <summary>
        /// The serialized FilterTags value.
        /// </summary>
        public string SerializedFilterTags
        {
            [DebuggerNonUserCode]
            get => GetFilterTags();

            [DebuggerNonUserCode]
            private set
            {
                if (string.Equals(_serializedFilterTags, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetFilterTags(value);

                OnPropertyChanged(nameof(FilterTags));
                OnPropertyChanged(nameof(SerializedFilterTags));
            }
        }

        /// <summary>
        /// Gets or sets allows all symbols that have any of the given filter tags.
        /// </summary>
        [Ignore]
        public HashSet<Tag> FilterTags
        {
            [DebuggerNonUserCode]
            get
            {
                if (_userFilterTags == null && _serializedFilterTags != null)
                {
                    _userFilterTags = JsonConvert.DeserializeObject<HashSet<Tag>>(_serializedFilterTags);
                    _serializedFilterTags = null;
                }

                // Remove any filter tags that are no longer supported.
                if (_userFilterTags != null)
                {
                    var symbolService = CoreIoc.Provider.Resolve<ISymbolService>();

                    _userFilterTags.RemoveWhere(tag => !symbolService.GetAllTags().Contains(tag));
                }

                return _userFilterTags ?? (_userFilterTags = new HashSet<Tag>());
            }

            [DebuggerNonUserCode]
            set
            {
                if (Equals(FilterTags, value))
                {
                    return;
                }

                _userFilterTags = value;
                Save(bSaveChildren: true);

                OnPropertyChanged(nameof(SerializedFilterTags));
                OnPropertyChanged(nameof(FilterTags));
            }
        }

        /// <summary>
        /// The serialized symbol library order value.
        /// </summary>
        public string SerializedSymbolLibraryOrder
        {
            [DebuggerNonUserCode]
            get => GetLibraryOrder();

            [DebuggerNonUserCode]
            private set
            {
                // Only allow changes if the value actually changed
                // to prevent recursion.
                if (string.Equals(SerializedSymbolLibraryOrder, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Set before notifying to prevent recursion.
                SetLibraryOrder(value);

                OnPropertyChanged(nameof(SerializedSymbolLibraryOrder));
            }
        }

        /// <summary>
        /// Gets or sets the Order in which to search for symbols.
        /// </summary>
        [Ignore]
        public List<Guid> PreferredLibraryOrder
        {
            [DebuggerNonUserCode]
            get
            {
                if (_preferredLibraryOrder == null && _serializedLibraryOrder != null)
                {
                    var libraryDisplayNames = JsonConvert.DeserializeObject<List<string>>(_serializedLibraryOrder);

                    var upgradedLibraryIds = new List<Guid>();

                    foreach (string displayName in libraryDisplayNames)
                    {
                        if (Guid.TryParse(displayName, out Guid id))
                        {
                            upgradedLibraryIds.Add(id);
                        }
                        else
                        {
                            if (PreferredLibraryOrderUpgradeMap.TryGetValue(displayName, out string libraryIdString)
                                && Guid.TryParse(libraryIdString, out id))
                            {
                                upgradedLibraryIds.Add(id);
                            }
                        }
                    }

                    _preferredLibraryOrder = upgradedLibraryIds;
                    _serializedLibraryOrder = null;
                }

                return _preferredLibraryOrder;
            }

            [DebuggerNonUserCode]
            set
            {
                if (Equals(_preferredLibraryOrder, value))
                {
                    return;
                }

                _preferredLibraryOrder = value;

                OnPropertyChanged(nameof(SerializedSymbolLibraryOrder));
                OnPropertyChanged(nameof(PreferredLibraryOrder));
                Save(bSaveChildren: true);
            }
        }

        [Ignore]
        public IConnectionOwner<SQLite.Net.SQLiteConnection> ConnectionOwner
        {
            [DebuggerNonUserCode]
            get => connectionOwner;

            [DebuggerNonUserCode]
            private set
            {
                if (Equals(connectionOwner, value))
                {
                    return;
                }

                connectionOwner = value;

                OnPropertyChanged(nameof(ConnectionOwner));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserSettings buttons are using button navigation.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool UseButtonNavigation { get; set; }

        /// <summary>
        /// The value indicating the user language level.
        /// </summary>
        public int LanguageLevel { get; set; }

        /// <summary>
        /// The value indicating the sensitivity of safe search used in
        /// searching the symbol libraries.
        ///
        /// False: Allows results that might reveal pornographic imagery.
        /// True:  Filters out pornographic results.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool SafeSearch { get; set; }

        /// <summary>
        /// The value indicating the user's MyTobiiPeltemex (MyTbd) email address.
        /// </summary>
        public string MyTbdEmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the value indicating the user's DPAPI encrypted MyTbd password.
        /// </summary>
        public byte[] MyTbdPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicating whether the
        /// user has MuteAudioFeedback turned on.
        /// </summary>
        [Ignore]
        public bool MuteAudioFeedback
        {
            get => _muteAudioFeedback;

            set
            {
                if (_muteAudioFeedback == value)
                {
                    return;
                }

                // Only allow certain access methods to mute audio feedback for them.
                switch (AccessMethodType)
                {
                    case AccessMethodType.TouchExit:
                    case AccessMethodType.AuditoryTouch:
                    case AccessMethodType.MouseDwell:
                    case AccessMethodType.Scanning:
                    case AccessMethodType.GazeSelection:
                        _muteAudioFeedback = value;
                        OnPropertyChanged(nameof(MuteAudioFeedback));
                        break;
                    default:
                        _muteAudioFeedback = false;
                        OnPropertyChanged(nameof(MuteAudioFeedback));
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value indicating the audio output device used for speech by the user.
        /// </summary>
        public string SpeechOutputDeviceId { get; set; }

        /// <summary>
        /// The value indicating the audio output device to use for feedback audio when using touch exit.
        /// </summary>
        public string TouchExitFeedbackOutputDeviceId { get; set; }

        /// <summary>
        /// The value indicating the audio output device to use for feedback audio when using mouse dwell.
        /// </summary>
        public string MouseDwellFeedbackOutputDeviceId { get; set; }

        /// <summary>
        /// The value indicating the audio output device to use for feedback audio when using scanning.
        /// </summary>
        public string ScanningFeedbackOutputDeviceId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether synchronization is enabled in use mode.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool SyncEnabledInUseMode { get; set; } = true;

        [Ignore]
        internal Dictionary<string, SecureCredentials> SecuredCredentials
            => _securedCredentials ?? (_securedCredentials = DeserializeSecuredCredentials());

        /// <summary>
        /// The switch for activator in gaze selection episode.
        /// </summary>
        public SwitchHotKey GazeSelectionSwitchInput { get; set; }

        /// <summary>
        /// The value indicating whether the accessMethod voice should be used to speak feedback when a
        /// selection is made.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice here.")]
        public bool GazeSelectionUseFeedbackVoice { get; set; }

        /// <summary>
        /// Gets or sets the value indicating the audio output device to use for feedback audio.
        /// </summary>
        public string GazeSelectionFeedbackOutputDeviceId { get; set; }

        /// <summary>
        /// The value indicating the amount of time to wait to dwell on a cell before selecting it.
        /// </summary>
        public int GazeSelectionDwellTime { get; set; } = DefaultDwellTime;

        /// <summary>
        /// The value indicating the maximum amount of time that may pass with no gaze data while
        /// tracking the eyes before they will not be considered gone, but blinking.
        /// </summary>
        public int GazeSelectionMaxBlinkTime { get; set; } = DefaultMaxBlinkTime;

        /// <summary>
        /// The value indicating the minimum amount of time that must pass with no gaze data while
        /// tracking the eyes before they will be considered gone, but blinking.
        /// </summary>
        public int GazeSelectionMinBlinkTime { get; set; } = DefaultMinBlinkTime;

        /// <summary>
        /// The value indicating the amount of time after a switch press of s suspended switch to repeat
        /// a scan, in ms.
        /// </summary>
        public int GazeSelectionSwitchRepeatDuration { get; set; } = DefaultSwitchRepeatDuration;

        /// <summary>
        /// The value indicating the hold time in ms required to activate a switch.
        /// </summary>
        public int GazeSelectionSwitchPressDuration { get; set; } = DefaultSwitchPressDuration;

        /// <summary>
        /// The value indicating the color of the visual feedback.
        /// </summary>
        public BritezaColor GazeSelectionFeedbackColor { get; set; } = DefaultAccessMethodHighlightColor;

        /// <summary>
        /// The value indicating the radius of the visual feedback.
        /// </summary>
        public double GazeSelectionFeedbackRadius { get; set; } = DefaultFeedbackRadius;

        /// <summary>
        /// The value indicating the type of highlighting that will take place.
        /// </summary>
        public AccessMethodHighlightType GazeSelectionHighlightType { get; set; } =
            DefaultAccessMethodHighlightType;

        /// <summary>
        /// The value indicating the thickness of the highlighting that will take place when
        /// the highlight type is an outline.
        /// </summary>
        public AccessMethodHighlightThickness GazeSelectionHighlightThickness { get; set; }
            = DefaultAccessMethodHighlightThickness;

        /// <summary>
        /// The value indicating the method of signaling selection activation.
        /// </summary>
        public GazeSelectionActivationMethod GazeSelectionActivationMethod { get; set; } =
            DefaultActivationMethod;

        /// <summary>
        /// The value indicating the visual feedback to be displayed by gaze selection.
        /// </summary>
        public DwellFeedbackType GazeSelectionDwellFeedbackType { get; set; } =
            DefaultDwellFeedbackType;

        /// <summary>
        /// The value indicating the static visual feedback to be displayed by gaze selection.
        /// </summary>
        public StaticFeedbackType GazeSelectionStaticFeedbackType { get; set; } =
            DefaultStaticFeedbackType;

        /// <summary>
        /// The value indicating the amount of time in ms after a page change before dwelling
        /// on the first cell is allowed.
        /// </summary>
        public int GazeSelectionDelayAfterPageChange { get; set; }

        /// <summary>
        /// The value indicating whether the pause access method button is enabled.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeSelectionPauseAccessMethodButtonEnabled { get; set; } =
            DefaultPauseAccessMethodButtonEnabled;

        /// <summary>
        /// The value indicating whether dwell selection feedback sound is allowed.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeSelectionSelectionFeedbackSound { get; set; } =
            DefaultGazeSelectionSelectionFeedbackSound;

        /// <summary>
        /// The value indicating whether dwell followed by selection on the same cell is disallowed.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeSelectionPreventReselection { get; set; } = DefaultPreventReselection;

        /// <summary>
        /// The value indicating whether Snap should pause the access method while the
        /// gaze position is off screen.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeSelectionOffscreenPause { get; set; } = DefaultOffscreenPause;

        /// <summary>
        /// The value indicating whether the tracker should sleep while the
        /// gaze position is off screen.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeSelectionOffscreenSleep { get; set; } = DefaultOffscreenSleep;

        /// <summary>
        /// The value indicating whether selections are allowed while paused when the native
        /// modeless pause highlighting access is enabled.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeSelectionOffscreenNativeAccess { get; set; } = DefaultOffscreenNativeAccess;

        /// <summary>
        /// The value indicating whether the buttons that enable scrolling back and forth
        /// in page history are accessible.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeSelectionTopBarNavButtonsAccessible { get; set; } =
            DefaultGazeSelectionTopBarNavButtonsAccessible;

        /// <summary>
        /// The value indicating the desired number of points for calibration.
        /// </summary>
        public GazeCalibrationNumberOfPoints GazeCalibrationNumberOfPoints { get; set; } =
            DefaultNumberOfCalibrationPoints;

        /// <summary>
        /// The value indicating what eyes to track during calibration.
        /// </summary>
        public GazeCalibrationEyeToTrack GazeCalibrationEyeToTrack { get; set; } =
            DefaultCalibrationEyeToTrack;

        /// <summary>
        /// The value indicating whether the calibration points should be presented in a random order.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeCalibrationRandomize { get; set; } = DefaultCalibrationRandomize;

        /// <summary>
        /// The value indicating whether the calibration point should animate in and out from their locations rather than simply disappear and reappear.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeCalibrationStepthrough { get; set; } = DefaultCalibrationStepthrough;

        /// <summary>
        /// The value indicating whether or not to store gaze positions for post-processing analysis.
        /// </summary>
        [Obsolete("Deprecated when Windows Eye Control (UWP) Eye Tracking was removed from Snap.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool GazeSelectionTrackGazePosition { get; set; } = DefaultTrackGazePosition;

        /// <summary>
        /// The value indicating whether or not to use the Tech.Uwp interaction library to connect to the native UWP
        /// EyeControl tracking service and track eye movements.
        /// True indicates that the Uwp tracker/access method will be used,
        /// false to not use it and use the native BRITEZA access method (and corresponding tracker) instead
        /// </summary>
        [Obsolete("Deprecated when Windows Eye Control (UWP) Eye Tracking was removed from Snap.")]
        public bool GazeSelectionUseTechUwpInteractionLib { get; set; }

        /// <summary>
        /// Determines if gaze selection feedback will mix with other audio.
        /// </summary>
        public bool GazeSelectionMixFeedback { get; set; }

        /// <summary>
        /// Gets or sets the value indicating the audio feedback volume.
        /// </summary>
        public int GazeSelectionFeedbackVolume { get; set; }

        /// <summary>
        /// The value indicating whether the user is being tracked on button usage.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool TrackButtonUsage { get; set; }

        /// <summary>
        /// The value indicating whether individual buttons may show a usage count, depending on patterns of use.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool ShowButtonUsageCounts { get; set; }

        /// <summary>
        /// The value indicating whether pages may shown button usage count, depending on patterns of user.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool ShowButtonModelingUsageCounts { get; set; }

        /// <summary>
        /// The value indicating whether the data tracking button is shown on the top bar.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool ShowTopBarDataTrackingButton { get; set; }

        /// <summary>
        /// The value indicating the unique identifier of the preferred AccessIt device.
        /// </summary>
        public string PreferredAccessItDeviceId { get; set; }

        /// <summary>
        /// Indicated whether the lightbulb button is visible in "Use Mode".
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool LightbulbButtonEnabledInUseMode { get; set; } = DefaultLightbulbVisibleInUseMode;

        /// <summary>
        /// Indicate where the Atlas player picker menu button should be.
        /// </summary>
        public AtlasPlayerMenuButtonDock AtlasPlayerMenuButtonDock { get; set; } =
            DefaultAtlasPlayerMenuButtonDock;

        /// <summary>
        /// User's favorites cmdHandlers.
        /// </summary>
        public string CommandPickerFavoritesCmdHandlers { get; set; } = DefaultCommandPickerFavoritesCmdHandlers;

        /// <summary>
        /// Value indicating whether the user has choosen to always show the caret in the message window.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor",
            Justification = "Reviewed. Not a choice.")]
        public bool AlwaysShowMessageWindowCaret { get; set; } = DefaultAlwaysShowMessageWindowCaret;

        /// <summary>
        /// The value for whether this user has a Tobii Peltemex -assigned GUID for use in analytics.
        /// </summary>
        public string SegmentUniqueUserId { get; set; } = DefaultSegmentUniqueUserId;

        /// <summary>
        /// Serialized form of the secured credentials.
        /// </summary>
        public string SerializedSecuredCredentials
        {
            [DebuggerNonUserCode]
            get => GetSerializedSecuredCredentials();

            [DebuggerNonUserCode]
            set
            {
                if (string.Equals(_serializedSecuredCredentials, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetSerializedSecuredCredentials(value);

                OnPropertyChanged(nameof(SecuredCredentials));
                OnPropertyChanged(nameof(SerializedSecuredCredentials));
            }
        }

        /// <summary>
        /// Serialized form of ElevenLabs settings.
        /// </summary>
        public string SerializedElevenLabsSettings
        {
            [DebuggerNonUserCode]
            get => GetSerializedElevenLabsSettings();

            [DebuggerNonUserCode]
            set
            {
                if (string.Equals(_serializedElevenLabsSettings, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetSerializedElevenLabsSettings(value);

                OnPropertyChanged(nameof(ElevenLabsSettings));
                OnPropertyChanged(nameof(SerializedElevenLabsSettings));
            }
        }

        /// <summary>
        /// Gets or sets whether or not the message window should automatically capitalize the first
        /// symbol when typing a symbol in the message window.
        /// </summary>
        public bool AutocapitalizeMessageWindow { get; set; } = DefaultAutocapitalizeMessageWindow;

        /// <summary>
        /// Gets or sets whether or not the message window speaks messages as it is typed.
        /// </summary>
        public bool AutomaticallySpeakSentences { get; set; } = DefaultAutomaticallySpeakSentences;

        /// <summary>
        /// The ElevenLabs Settings.
        /// </summary>
        [Ignore]
        public ElevenLabsSettings ElevenLabsSettings
        {
            [DebuggerNonUserCode]
            get => _elevenLabsSettings ?? (_elevenLabsSettings = DeserializeElevenLabsSettings());

            [DebuggerNonUserCode]
            set
            {
                if (Equals(_elevenLabsSettings, value))
                {
                    return;
                }

                _elevenLabsSettings = value;

                OnPropertyChanged(nameof(SerializedElevenLabsSettings));
                OnPropertyChanged(nameof(ElevenLabsSettings));

                Save(bSaveChildren: true);
            }
        }

        public UserSettings()
        {
        }

        [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="bSaveChildren">
        /// True to recursively save this object along with its child hierarchy; false to save only this instance.
        /// </param>
        /// <returns>
        /// True if successful; otherwise false.
        /// </returns>
        public bool Save(bool bSaveChildren = true)
        {
            var connectionOwner = ConnectionOwner;
            if (connectionOwner == null)
            {
                return true;
            }

            // Save to the DB.
            if (Id == 0)
            {
                if (connectionOwner.Execute(db => db.Insert(this) == 0))
                {
                    return false;
                }
            }
            else
            {
                if (connectionOwner.Execute(db => db.Update(this) == 0))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes this instance.
        /// </summary>
        /// <returns>
        /// True if successful; otherwise false.
        /// </returns>
        public bool Remove()
        {
            if (Id != 0)
            {
                if (ConnectionOwner.Execute(db => db.Delete(this) == 0))
                {
                    return false;
                }
            }

            Id = 0;
            return true;
        }

        private string GetFilterTags()
            => _serializedFilterTags ?? (FilterTags?.Count > 0
                ? JsonConvert.SerializeObject(FilterTags) : null);

        private string GetLibraryOrder()
            => _serializedLibraryOrder ?? (PreferredLibraryOrder?.Count > 0
                ? JsonConvert.SerializeObject(PreferredLibraryOrder) : null);

        private void SetFilterTags(string tags)
            => _serializedFilterTags = tags;

        private void SetLibraryOrder(string libraryDisplayNames)
            => _serializedLibraryOrder = libraryDisplayNames;

        /// <summary>
        /// Factory method to generate a UserSettings with app default values.
        /// </summary>
        /// <returns></returns>
        public static UserSettings Factory()
        {
            return new UserSettings
            {
                Name = DefaultUserName,
                Version = SnapVersions.UserVersion.ToString(),

                SpeakOnInsertToMessageWindow = DefaultSpeakOnInsertToMessageWindow,
                SymbolateMessageWindow = DefaultSymbolateMessageWindow,
                HighlightMessageWindow = DefaultHighlightMessageWindow,
                SymbolatePredictorButtons = DefaultSymbolatePredictorButtons,
                SpeechInterruptsSpeech = DefaultSpeechInterruptsSpeech,
                ClearMessageWindowOnInsertAfterSpeaking = DefaultClearMessageWindowOnNextInsertAfterSpeaking,
                SpeakCharacters = DefaultSpeakCharacters,
                AutomorphGrammarButtonsEnabled = DefaultAutomorphGrammarButtonsEnabled,
                FormContractionsEnabled = DefaultFormContractionsEnabled,

                // Generic
                AccessMethodType = DefaultAccessMethodType,

                // Touch
                TouchNavigationType = DefaultNavigationType,
                TouchEnterHoldTime = DefaultHoldTime,
                TouchEnterReleaseTime = DefaultReleaseTime,
                TouchEnterDelayTime = DefaultDelayTime,
                TouchEnterHighlightType = DefaultAccessMethodHighlightType,
                TouchEnterHighlightColor = DefaultAccessMethodHighlightColor,
                TouchEnterHighlightThickness = DefaultAccessMethodHighlightThickness,
                TouchEnterTopBarNavButtonsAccessible = DefaultTouchEnterTopBarNavButtonsAccessible,

                TouchExitHoldTime = DefaultHoldTime,
                TouchExitReleaseTime = DefaultReleaseTime,
                TouchExitDelayTime = DefaultDelayTime,
                TouchExitHighlightType = DefaultAccessMethodHighlightType,
                TouchExitHighlightColor = DefaultAccessMethodHighlightColor,
                TouchExitHighlightThickness = DefaultAccessMethodHighlightThickness,
                TouchExitUseFeedbackVoice = DefaultUseFeedbackVoice,
                TouchExitTopBarNavButtonsAccessible = DefaultTouchExitTopBarNavButtonsAccessible,
                TouchExitMixFeedback = DefaultMixFeedback,
                TouchExitFeedbackVolume = DefaultFeedbackVolume,

                AuditoryTouchHoldTime = DefaultHoldTime,
                AuditoryTouchReleaseTime = DefaultReleaseTime,
                AuditoryTouchDelayTime = DefaultDelayTime,
                AuditoryTouchHighlightType = DefaultAccessMethodHighlightType,
                AuditoryTouchHighlightColor = DefaultAccessMethodHighlightColor,
                AuditoryTouchHighlightThickness = DefaultAccessMethodHighlightThickness,
                AuditoryTouchSelectionFeedbackSound = DefaultAuditoryTouchSelectionFeedbackSound,
                AuditoryTouchRequireTwoSelections = DefaultAuditoryTouchRequireTwoSelections,
                AuditoryTouchTopBarNavButtonsAccessible = DefaultAuditoryTouchTopBarNavButtonsAccessible,
                AuditoryTouchButtonBoundaryFeedbackSound = DefaultAuditoryTouchButtonBoundaryFeedbackSound,
                AuditoryTouchMixFeedback = DefaultMixFeedback,
                AuditoryTouchFeedbackVolume = DefaultFeedbackVolume,

                // Scanning
                ScanningScanType = DefaultScanType,
                ScanningSwitch1Input = DefaultSwitch1Input,
                ScanningSwitch2Input = DefaultSwitch2Input,
                ScanningAutoscanMoveTime = DefaultAutoscanMoveTime,
                ScanningAutoscanTransTime = DefaultAutoscanTransTime,
                ScanningAutoscanAfterSelection = DefaultAutoscanAfterSelection,
                ScanningAutoscanAfterPageChange = DefaultAutoscanAfterPageChange,
                ScanningAutoscanAfterSpeaking = DefaultAutoscanAfterSpeaking,
                ScanningScanPattern = DefaultScanPattern,
                ScanningScanPasses = DefaultScanPasses,
                ScanningScanPostPassAction = DefaultScanPostPassAction,
                ScanningGroupScan = DefaultGroupScan,
                ScanningScanFromLastSelection = DefaultScanFromLast,
                ScanningScanTopBar = DefaultScanTopBar,
                ScanningScanBlankButtons = DefaultScanBlankBtns,
                ScanningHighlightType = DefaultAccessMethodHighlightType,
                ScanningHighlightColor = DefaultAccessMethodHighlightColor,
                ScanningHighlightThickness = DefaultAccessMethodHighlightThickness,
                ScanningHoldTime = DefaultScanSwitchHoldTime,
                ScanningUseFeedbackVoice = DefaultUseFeedbackVoice,
                ScanningPauseAccessMethodButtonEnabled = DefaultPauseAccessMethodButtonEnabled,
                ScanningInverseMoveTime = DefaultInverseScanMoveTime,
                ScanningZoom = DefaultScanningZoom,
                ScanningMixFeedback = DefaultMixFeedback,
                ScanningFeedbackVolume = DefaultFeedbackVolume,

                // Gaze Selection
                GazeSelectionSwitchInput = DefaultSwitch1Input,
                GazeSelectionUseFeedbackVoice = DefaultUseFeedbackVoice,
                GazeSelectionPauseAccessMethodButtonEnabled = DefaultPauseAccessMethodButtonEnabled,
                GazeSelectionPreventReselection = DefaultPreventReselection,
                GazeSelectionOffscreenPause = DefaultOffscreenPause,
                GazeSelectionTopBarNavButtonsAccessible = DefaultGazeSelectionTopBarNavButtonsAccessible,

                GazeCalibrationNumberOfPoints = DefaultNumberOfCalibrationPoints,
                GazeCalibrationEyeToTrack = DefaultCalibrationEyeToTrack,
                GazeCalibrationRandomize = DefaultCalibrationRandomize,
                GazeCalibrationStepthrough = DefaultCalibrationStepthrough,
                GazeSelectionMixFeedback = DefaultMixFeedback,
                GazeSelectionFeedbackVolume = DefaultFeedbackVolume,

                // Mouse-Based Dwell Selection
                MouseDwellDwellTime = DefaultDwellTime,
                MouseDwellHighlightColor = DefaultAccessMethodHighlightColor,
                MouseDwellHighlightThickness = DefaultAccessMethodHighlightThickness,
                MouseDwellHighlightType = DefaultAccessMethodHighlightType,
                MouseDwellSelectType = DefaultMouseDwellSelectType,
                MouseDwellUseFeedbackVoice = DefaultUseFeedbackVoice,
                MouseDwellSwitchInput = DefaultSwitch1Input,
                MouseDwellPauseAccessMethodButtonEnabled = DefaultPauseAccessMethodButtonEnabled,
                MouseDwellTopBarNavButtonsAccessible = DefaultMouseDwellTopBarNavButtonsAccessible,
                MouseDwellMixFeedback = DefaultMixFeedback,
                MouseDwellFeedbackVolume = DefaultFeedbackVolume,

                // Filter tags.
                SerializedFilterTags = DefaultFilterTags,

                // Button navigation.
                UseButtonNavigation = DefaultUseButtonNavigation,

                // User language level.
                LanguageLevel = DefaultLanguageLevel,

                // Button usage tracking.
                TrackButtonUsage = DefaultTrackButtonUsage,
                ShowButtonUsageCounts = DefaultShowButtonUsageCounts,
                ShowButtonModelingUsageCounts = DefaultShowButtonModelingUsageCounts,

                // Lightbulb button in use mode.
                LightbulbButtonEnabledInUseMode = DefaultLightbulbVisibleInUseMode,

                // Command picker favorites.
                CommandPickerFavoritesCmdHandlers = DefaultCommandPickerFavoritesCmdHandlers,

                // Analytics
                SegmentUniqueUserId = DefaultSegmentUniqueUserId
            };
        }

        /// <summary>
        /// Allows internal(!) code to set the connection owner for the item.
        /// </summary>
        /// <param name="connectionOwner"></param>
        public void __InternalSetConnectionOwner(IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner)
        {
            ConnectionOwner = connectionOwner;
        }

        /// <summary>
        /// Creates a shallow copy for use in temporarily changing settings.
        /// </summary>
        /// <returns>A shallow copy-this should never be saved or sync'd</returns>
        public UserSettings ShallowCopy()
            => (UserSettings)MemberwiseClone();

        /// <summary>
        /// Gets the audio feedback device id for the current access method.
        /// </summary>
        /// <returns>The current device id.</returns>
        public string GetAudioFeedbackDeviceId()
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    return TouchExitFeedbackOutputDeviceId;
                case AccessMethodType.AuditoryTouch:
                    return AuditoryTouchFeedbackOutputDeviceId;
                case AccessMethodType.MouseDwell:
                    return MouseDwellFeedbackOutputDeviceId;
                case AccessMethodType.Scanning:
                    return ScanningFeedbackOutputDeviceId;
                case AccessMethodType.GazeSelection:
                    return GazeSelectionFeedbackOutputDeviceId;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the highlight color for the current type of access method.
        /// </summary>
        /// <returns>The color to highlight with for the current type of access method.</returns>
        public BritezaColor GetHighlightColor()
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    return TouchExitHighlightColor;
                case AccessMethodType.AuditoryTouch:
                    return AuditoryTouchHighlightColor;
                case AccessMethodType.TouchEnter:
                    return TouchEnterHighlightColor;
                case AccessMethodType.MouseDwell:
                    return MouseDwellHighlightColor;
                case AccessMethodType.Scanning:
                    return ScanningHighlightColor;
                case AccessMethodType.GazeSelection:
                    return GazeSelectionFeedbackColor;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the highlight outline thickness for the current type of access method.
        /// </summary>
        /// <returns>The outline thickness to highlight with for the current type of access method.</returns>
        public AccessMethodHighlightThickness GetHighlightThickness()
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    return TouchExitHighlightThickness;
                case AccessMethodType.AuditoryTouch:
                    return AuditoryTouchHighlightThickness;
                case AccessMethodType.TouchEnter:
                    return TouchEnterHighlightThickness;
                case AccessMethodType.MouseDwell:
                    return MouseDwellHighlightThickness;
                case AccessMethodType.Scanning:
                    return ScanningHighlightThickness;
                case AccessMethodType.GazeSelection:
                    return GazeSelectionHighlightThickness;
                default:
                    return AccessMethodHighlightThickness.Medium;
            }
        }

        /// <summary>
        /// Gets the highlight type for the given state.
        /// </summary>
        /// <returns>The type of highlight to use for the current access method.</returns>
        public AccessMethodHighlightType GetHighlightType()
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    return TouchExitHighlightType;
                case AccessMethodType.AuditoryTouch:
                    return AuditoryTouchHighlightType;
                case AccessMethodType.TouchEnter:
                    return TouchEnterHighlightType;
                case AccessMethodType.MouseDwell:
                    return MouseDwellHighlightType;
                case AccessMethodType.Scanning:
                    return ScanningHighlightType;
                case AccessMethodType.GazeSelection:
                    return GazeSelectionHighlightType;
                default:
                    return AccessMethodHighlightType.None;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating if selection feedback is enabled for
        /// the current access method.
        /// </summary>
        /// <returns>
        /// True if feedback is enabled for the current access method, otherwise false.
        /// </returns>
        public bool GetSelectionFeedbackSound()
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    return TouchExitSelectionFeedbackSound;
                case AccessMethodType.AuditoryTouch:
                    return AuditoryTouchSelectionFeedbackSound;
                case AccessMethodType.TouchEnter:
                    return TouchEnterSelectionFeedbackSound;
                case AccessMethodType.MouseDwell:
                    return MouseDwellSelectionFeedbackSound;
                case AccessMethodType.Scanning:
                    return ScanningSelectionFeedbackSound;
                case AccessMethodType.GazeSelection:
                    return GazeSelectionSelectionFeedbackSound;
                default:
                    return TouchSelectionFeedbackSound;
            }
        }

        /// <summary>
        /// The access method sharpen to use for the given access method.
        /// </summary>
        public AccessMethodSharpen GetAccessMethodSharpen(HighlightTiming timing)
        {
            if (AccessMethodType == AccessMethodType.GazeSelection)
            {
                return GetGazeSelectionSharpen(timing);
            }

            return AccessMethodSharpen.Disabled;
        }

        /// <summary>
        /// Determines whether the access-selected cell edges should be sharpened.
        /// </summary>
        /// <returns>True if the access-selected cell edges should be sharpened, otherwise false.</returns>
        public bool ShouldAccessSelectionSharpen()
            => AccessMethodType == AccessMethodType.GazeSelection
                && GazeSelectionHighlightType == AccessMethodHighlightType.None;

        /// <summary>
        /// Gets a value indicating whether or not to scan with a magnified view.
        /// </summary>
        /// <returns>True to zoom the locked scan position while scanning, otherwise false.</returns>
        public bool GetAccessMethodZoom()
            => AccessMethodType == AccessMethodType.Scanning && ScanningZoom;

        /// <summary>
        /// Gets a value indicating whether or not audio feedback should mix with other audio.
        /// </summary>
        /// <returns>True if audio feedback should mix, false if it should duck.</returns>
        public bool GetMixAudioFeedback()
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    return TouchExitMixFeedback;
                case AccessMethodType.AuditoryTouch:
                    return AuditoryTouchMixFeedback;
                case AccessMethodType.MouseDwell:
                    return MouseDwellMixFeedback;
                case AccessMethodType.Scanning:
                    return ScanningMixFeedback;
                case AccessMethodType.GazeSelection:
                    return GazeSelectionMixFeedback;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sets a value indicating whether or not audio feedback should mix with other audio.
        /// </summary>
        /// <param name="value">True to mix audio feedback, false to duck.</param>
        public void SetMixAudioFeedback(bool value)
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    TouchExitMixFeedback = value;
                    break;
                case AccessMethodType.AuditoryTouch:
                    AuditoryTouchMixFeedback = value;
                    break;
                case AccessMethodType.MouseDwell:
                    MouseDwellMixFeedback = value;
                    break;
                case AccessMethodType.Scanning:
                    ScanningMixFeedback = value;
                    break;
                case AccessMethodType.GazeSelection:
                    GazeSelectionMixFeedback = value;
                    break;
            }
        }

        /// <summary>
        /// Gets a value indicating the audio feedback volume.
        /// </summary>
        public float GetAudioFeedbackVolume()
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    return TouchExitFeedbackVolume.Clamp(0, 100) * 0.01f;
                case AccessMethodType.AuditoryTouch:
                    return AuditoryTouchFeedbackVolume.Clamp(0, 100) * 0.01f;
                case AccessMethodType.MouseDwell:
                    return MouseDwellFeedbackVolume.Clamp(0, 100) * 0.01f;
                case AccessMethodType.Scanning:
                    return ScanningFeedbackVolume.Clamp(0, 100) * 0.01f;
                case AccessMethodType.GazeSelection:
                    return GazeSelectionFeedbackVolume.Clamp(0, 100) * 0.01f;
                default:
                    return 1.0f;
            }
        }

        /// <summary>
        /// Sets a value indicating the audio feedback volume.
        /// </summary>
        public void SetAudioFeedbackVolume(float value)
        {
            var volume = (int)(value * 100.0f + 0.5f);
            switch (AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    TouchExitFeedbackVolume = volume;
                    break;
                case AccessMethodType.AuditoryTouch:
                    AuditoryTouchFeedbackVolume = volume;
                    break;
                case AccessMethodType.MouseDwell:
                    MouseDwellFeedbackVolume = volume;
                    break;
                case AccessMethodType.Scanning:
                    ScanningFeedbackVolume = volume;
                    break;
                case AccessMethodType.GazeSelection:
                    GazeSelectionFeedbackVolume = volume;
                    break;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the user has enabled audio feedback
        /// for the current pointing device type.
        /// </summary>
        /// <returns>True if the settings indicate that the user should receive audio
        /// feedback for this active pointing device type.</returns>
        public bool GetUseAudioFeedback()
        {
            switch (AccessMethodType)
            {
                case AccessMethodType.AuditoryTouch:
                    return true;
                case AccessMethodType.TouchExit:
                    return TouchExitUseFeedbackVoice;
                case AccessMethodType.Scanning:
                    return ScanningUseFeedbackVoice;
                case AccessMethodType.MouseDwell:
                    return MouseDwellUseFeedbackVoice;
                case AccessMethodType.GazeSelection:
                    return GazeSelectionUseFeedbackVoice;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the adjusted highlight color based on HighlightState.
        /// </summary>
        /// <param name="highlightState">The state of the highlight.</param>
        /// <returns>The adjusted highlight color if one exists, otherwise null.</returns>
        public BritezaColor GetAdjustedHighlightColor(HighlightState highlightState)
        {
            var primaryColor = GetHighlightColor();
            var highlightType = GetHighlightType();

            BritezaColor adjustedColor = null;

            if ((highlightState == HighlightState.Primary) || (highlightState == HighlightState.Primed))
            {
                adjustedColor = (highlightType == AccessMethodHighlightType.Overlay)
                                    ? new BritezaColor(
                                        primaryColor.R,
                                        primaryColor.G,
                                        primaryColor.B,
                                        (byte)(primaryColor.A / 2))
                                    : primaryColor;
            }
            else if (highlightState == HighlightState.Secondary)
            {
                // Check for null, just in case.
                var color = primaryColor;
                if (color != null)
                {
                    adjustedColor = new BritezaColor(color.R, color.G, color.B, (byte)(color.A / 5));
                }
            }

            return adjustedColor;
        }

        private AccessMethodSharpen GetGazeSelectionSharpen(HighlightTiming timing)
        {
            if (GazeSelectionActivationMethod == GazeSelectionActivationMethod.Dwell)
            {
                return AccessMethodSharpen.Create(
                        GetSharpenType(GazeSelectionDwellFeedbackType),
                        GazeSelectionFeedbackRadius,
                        timing);
            }
            else if (GazeSelectionActivationMethod == GazeSelectionActivationMethod.Switch
                || GazeSelectionActivationMethod == GazeSelectionActivationMethod.Blink)
            {
                return AccessMethodSharpen.Create(
                    GetSharpenType(GazeSelectionStaticFeedbackType),
                    GazeSelectionFeedbackRadius,
                    timing);
            }

            return AccessMethodSharpen.Disabled;
        }

        private string GetSerializedSecuredCredentials()
        {
            if (_securedCredentials == null)
            {
                return _serializedSecuredCredentials;
            }

            if (_securedCredentials.Count == 0)
            {
                return null;
            }

            return JsonConvert.SerializeObject(_securedCredentials);
        }

        private void SetSerializedSecuredCredentials(string value)
        {
            _serializedSecuredCredentials = value;
            _securedCredentials = null;
        }

        private Dictionary<string, SecureCredentials> DeserializeSecuredCredentials()
        {
            if (string.IsNullOrEmpty(_serializedSecuredCredentials))
            {
                return new Dictionary<string, SecureCredentials>();
            }

            return JsonConvert.DeserializeObject<Dictionary<string, SecureCredentials>>(_serializedSecuredCredentials);
        }

        private string GetSerializedElevenLabsSettings()
        {
            if (_elevenLabsSettings == null)
            {
                return _serializedElevenLabsSettings;
            }

            return JsonConvert.SerializeObject(_elevenLabsSettings);
        }

        private void SetSerializedElevenLabsSettings(string value)
        {
            _serializedElevenLabsSettings = value;
            _elevenLabsSettings = null;
        }

        private ElevenLabsSettings DeserializeElevenLabsSettings()
        {
            if (string.IsNullOrEmpty(_serializedElevenLabsSettings))
            {
                return new ElevenLabsSettings();
            }

            return JsonConvert.DeserializeObject<ElevenLabsSettings>(_serializedElevenLabsSettings)
                   ?? new ElevenLabsSettings();
        }

        private static SharpenType GetSharpenType(DwellFeedbackType dwellFeedbackType)
        {
            switch (dwellFeedbackType)
            {
                case DwellFeedbackType.ShrinkingDot:
                    return SharpenType.ShrinkingDot;
                case DwellFeedbackType.Clock:
                    return SharpenType.Clock;
                default:
                    return SharpenType.None;
            }
        }

        private static SharpenType GetSharpenType(StaticFeedbackType staticFeedbackType)
        {
            switch (staticFeedbackType)
            {
                case StaticFeedbackType.PulsatingDot:
                    return SharpenType.PulsatingDot;
                default:
                    return SharpenType.None;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Correcting mislabeled libraries...
        /// </summary>
        private static readonly Dictionary<string, string> PreferredLibraryOrderUpgradeMap =

            new Dictionary<string, string>
            {
                { "SnapCoreSymbolsName", "43E7F6F2-5023-419E-A834-75397EB3F9E2" },
                { "MetacomSymbolsName", "6EFF97D5-232F-4723-BEE4-089BF12F12AB" },
                { "Snap Core Symbols", "43E7F6F2-5023-419E-A834-75397EB3F9E2" },
                { "Metacom Symbols", "6EFF97D5-232F-4723-BEE4-089BF12F12AB" },

                { "PCS Countries: Australia", "9F633707-729D-4232-BAC8-699E5C7CDBA8" },
                { "PCS Countries: Austria", "E1026589-F51C-446E-BD64-898F5CF6209B" },
                { "PCS Countries: Brazil", "B5266884-31AA-4A2E-AAC7-7A83D61F1180" },
                { "PCS Countries: Canada", "FE320D7D-6CAB-401D-9A9C-DBA1AF200291" },
                { "PCS Countries: Chile", "E29A07A2-EA71-40A4-AF5C-59644D79FB3D" },
                { "PCS Countries: All", "71130C83-1357-4A17-866D-088B6BC74C14" },
                { "PCS Countries: Czech Republic", "FAEDCFFC-0D1C-45AD-B654-1565AFCC1CD6" },
                { "PCS Countries: Denmark", "942A7EDC-5737-41C2-B903-E144F258F72E" },
                { "PCS Countries: Finland", "9704A19E-9783-43C9-9640-63AFA4747395" },
                { "PCS Countries: France", "A1859E4C-0632-4ABD-BE39-99E56CC64D75" },
                { "PCS Countries: Germany", "A86C162A-E28A-485D-89D9-D34B21EFBD7E" },
                { "PCS High Contrast Symbols", "B8E8BFFC-F771-4124-843E-3E26F339D254" },
                { "PCS Countries: Hungary", "1F14AF98-DE46-49C7-A0E1-E86C05ABE676" },
                { "PCS Countries: India", "ABB4671B-1BAA-47B6-B3A9-84E75F6120F8" },
                { "PCS Countries: Israel", "5FB9D912-49C6-4086-956C-503FCB99F1D3" },
                { "PCS Countries: Italy", "8F284AE8-6629-4131-9FCC-6C333BCD0CDF" },
                { "PCS Countries: Japan", "4D1253BE-9651-47C6-A44D-6026469FECFE" },
                { "PCS Countries: Malaysia", "FCBFDE27-6778-4DBC-972A-A984FA1E3413" },
                { "PCS Countries: Mexico", "CD679F54-69D9-4CA9-B336-BD1F33DE9C9B" },
                { "PCS Countries: Netherlands", "5C3DF2DD-687F-408F-83B2-18D4AC2A2C1F" },
                { "PCS Countries: New Zealand", "EC7ADD9E-A7BA-4329-B78B-753350730964" },
                { "PCS Countries: Poland", "F920FB43-0AD0-41D7-9FE5-1FFD6E1C9843" },
                { "PCS Safeguard Symbols", "61297220-875D-4F56-B9B2-11D1015D2D6B" },
                { "PCS Countries: Russia", "85060B74-21EF-4D25-9AA2-B1D9BE26D84D" },
                { "PCS Countries: Scotland", "7CDF3E42-784E-4CC1-BDDC-5E2F8FE09E0A" },
                { "PCS Sign Language Symbols", "A8871E1D-8436-4F24-825B-7B9EB7507505" },
                { "PCS Countries: Spain", "3FF89457-4F6D-4EF4-BC76-77E8743BC3FD" },
                { "PCS Countries: Sweden", "B957879A-60EB-4E85-B3C9-994D37E81CF6" },
                { "PCS Countries: UK", "5E4C5247-2DBC-4838-8805-26EA43E80490" },
                { "PCS Countries: UK-Newcastle", "49EABA5F-ABCB-40E5-AAF9-33B04980BD99" },
                { "Snap Extended Symbols", "7A1A3C6F-2D73-43A5-B4A6-852CB0862E7A" }
            };
    }
}
