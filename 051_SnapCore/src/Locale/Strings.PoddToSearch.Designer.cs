namespace Snap.Core.Locale {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Strings {
        
        public static string PoddPageSetName {
            get {
                return ResourceManager.GetString("PoddPageSetName", resourceCulture);
            }
        }
        
        public static string PoddSubscriptionDescription {
            get {
                return ResourceManager.GetString("PoddSubscriptionDescription", resourceCulture);
            }
        }
        
        public static string PODDSubscriptionName {
            get {
                return ResourceManager.GetString("PODDSubscriptionName", resourceCulture);
            }
        }
        
        public static string PoorTitle {
            get {
                return ResourceManager.GetString("PoorTitle", resourceCulture);
            }
        }
        
        public static string PowderBlue {
            get {
                return ResourceManager.GetString("PowderBlue", resourceCulture);
            }
        }
        
        public static string PowerOperationNotAvailableNotificationKey {
            get {
                return ResourceManager.GetString("PowerOperationNotAvailableNotificationKey", resourceCulture);
            }
        }
        
        public static string PowerUserCmdCategoryNameKey {
            get {
                return ResourceManager.GetString("PowerUserCmdCategoryNameKey", resourceCulture);
            }
        }
        
        public static string PowerUserTagAttributeParameterLabel {
            get {
                return ResourceManager.GetString("PowerUserTagAttributeParameterLabel", resourceCulture);
            }
        }
        
        public static string PredictionSettingsTitle {
            get {
                return ResourceManager.GetString("PredictionSettingsTitle", resourceCulture);
            }
        }
        
        public static string PredictorButtonType_NextPredictions {
            get {
                return ResourceManager.GetString("PredictorButtonType_NextPredictions", resourceCulture);
            }
        }
        
        public static string PredictorButtonType_Normal {
            get {
                return ResourceManager.GetString("PredictorButtonType_Normal", resourceCulture);
            }
        }
        
        public static string PredictorButtonType_PrevPredictions {
            get {
                return ResourceManager.GetString("PredictorButtonType_PrevPredictions", resourceCulture);
            }
        }
        
        public static string PredictorHandlerConflicted {
            get {
                return ResourceManager.GetString("PredictorHandlerConflicted", resourceCulture);
            }
        }
        
        public static string PredictorTypeLabel {
            get {
                return ResourceManager.GetString("PredictorTypeLabel", resourceCulture);
            }
        }
        
        public static string PredictorTypeTitle {
            get {
                return ResourceManager.GetString("PredictorTypeTitle", resourceCulture);
            }
        }
        
        public static string PreferredPages {
            get {
                return ResourceManager.GetString("PreferredPages", resourceCulture);
            }
        }
        
        public static string PremiumVoiceEngineActivationKeyDescription {
            get {
                return ResourceManager.GetString("PremiumVoiceEngineActivationKeyDescription", resourceCulture);
            }
        }
        
        public static string PremiumVoiceEngineActivationKeyName {
            get {
                return ResourceManager.GetString("PremiumVoiceEngineActivationKeyName", resourceCulture);
            }
        }
        
        public static string PreparingPrintPages {
            get {
                return ResourceManager.GetString("PreparingPrintPages", resourceCulture);
            }
        }
        
        public static string PreReleasePageMessage {
            get {
                return ResourceManager.GetString("PreReleasePageMessage", resourceCulture);
            }
        }
        
        public static string PreReleasePageMessageWithPageName {
            get {
                return ResourceManager.GetString("PreReleasePageMessageWithPageName", resourceCulture);
            }
        }
        
        public static string PreReleasePageTitle {
            get {
                return ResourceManager.GetString("PreReleasePageTitle", resourceCulture);
            }
        }
        
        public static string PreReleaseVersionFormat {
            get {
                return ResourceManager.GetString("PreReleaseVersionFormat", resourceCulture);
            }
        }
        
        public static string PresetColorsTitle {
            get {
                return ResourceManager.GetString("PresetColorsTitle", resourceCulture);
            }
        }
        
        public static string Preview {
            get {
                return ResourceManager.GetString("Preview", resourceCulture);
            }
        }
        
        public static string PreviousPredictions {
            get {
                return ResourceManager.GetString("PreviousPredictions", resourceCulture);
            }
        }
        
        public static string PreviousVideoCue {
            get {
                return ResourceManager.GetString("PreviousVideoCue", resourceCulture);
            }
        }
        
        public static string PrimaryLanguageTitle {
            get {
                return ResourceManager.GetString("PrimaryLanguageTitle", resourceCulture);
            }
        }
        
        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        public static string PrintPagesDisabledReason {
            get {
                return ResourceManager.GetString("PrintPagesDisabledReason", resourceCulture);
            }
        }
        
        public static string PrintPagesTitle {
            get {
                return ResourceManager.GetString("PrintPagesTitle", resourceCulture);
            }
        }
        
        public static string PrintTaskFailed {
            get {
                return ResourceManager.GetString("PrintTaskFailed", resourceCulture);
            }
        }
        
        public static string PrintTaskSubmitted {
            get {
                return ResourceManager.GetString("PrintTaskSubmitted", resourceCulture);
            }
        }
        
        public static string PrintTaskSubmitting {
            get {
                return ResourceManager.GetString("PrintTaskSubmitting", resourceCulture);
            }
        }
        
        public static string PrintTooManyPagesWarningFormat {
            get {
                return ResourceManager.GetString("PrintTooManyPagesWarningFormat", resourceCulture);
            }
        }
        
        public static string PrivacyPolicy {
            get {
                return ResourceManager.GetString("PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string ProductManagerLogTitle {
            get {
                return ResourceManager.GetString("ProductManagerLogTitle", resourceCulture);
            }
        }
        
        public static string PronunciationExceptions {
            get {
                return ResourceManager.GetString("PronunciationExceptions", resourceCulture);
            }
        }
        
        public static string PronunciationExceptionsTitle {
            get {
                return ResourceManager.GetString("PronunciationExceptionsTitle", resourceCulture);
            }
        }
        
        public static string PronunciationTitle {
            get {
                return ResourceManager.GetString("PronunciationTitle", resourceCulture);
            }
        }
        
        public static string PulsatingDot {
            get {
                return ResourceManager.GetString("PulsatingDot", resourceCulture);
            }
        }
        
        public static string Pumpkin {
            get {
                return ResourceManager.GetString("Pumpkin", resourceCulture);
            }
        }
        
        public static string PurchasableHeader {
            get {
                return ResourceManager.GetString("PurchasableHeader", resourceCulture);
            }
        }
        
        public static string Purchased {
            get {
                return ResourceManager.GetString("Purchased", resourceCulture);
            }
        }
        
        public static string PurchasedContentMessageFormat {
            get {
                return ResourceManager.GetString("PurchasedContentMessageFormat", resourceCulture);
            }
        }
        
        public static string PurchaseOption {
            get {
                return ResourceManager.GetString("PurchaseOption", resourceCulture);
            }
        }
        
        public static string PurchaseOptionDescription {
            get {
                return ResourceManager.GetString("PurchaseOptionDescription", resourceCulture);
            }
        }
        
        public static string PurchaseOptionGet {
            get {
                return ResourceManager.GetString("PurchaseOptionGet", resourceCulture);
            }
        }
        
        public static string PurchaseOptionSubTitle {
            get {
                return ResourceManager.GetString("PurchaseOptionSubTitle", resourceCulture);
            }
        }
        
        public static string PurchaseRestoreLicenses {
            get {
                return ResourceManager.GetString("PurchaseRestoreLicenses", resourceCulture);
            }
        }
        
        public static string PurchaseVoicesHeader2 {
            get {
                return ResourceManager.GetString("PurchaseVoicesHeader2", resourceCulture);
            }
        }
        
        public static string Purchasing {
            get {
                return ResourceManager.GetString("Purchasing", resourceCulture);
            }
        }
        
        public static string PureBlack {
            get {
                return ResourceManager.GetString("PureBlack", resourceCulture);
            }
        }
        
        public static string PureWhite {
            get {
                return ResourceManager.GetString("PureWhite", resourceCulture);
            }
        }
        
        public static string PureYellow {
            get {
                return ResourceManager.GetString("PureYellow", resourceCulture);
            }
        }
        
        public static string Purple {
            get {
                return ResourceManager.GetString("Purple", resourceCulture);
            }
        }
        
        public static string QuickTour {
            get {
                return ResourceManager.GetString("QuickTour", resourceCulture);
            }
        }
        
        public static string QuickTourAndReview {
            get {
                return ResourceManager.GetString("QuickTourAndReview", resourceCulture);
            }
        }
        
        public static string RandomizeDescription {
            get {
                return ResourceManager.GetString("RandomizeDescription", resourceCulture);
            }
        }
        
        public static string RecommendedTag {
            get {
                return ResourceManager.GetString("RecommendedTag", resourceCulture);
            }
        }
        
        public static string Record {
            get {
                return ResourceManager.GetString("Record", resourceCulture);
            }
        }
        
        public static string Recording {
            get {
                return ResourceManager.GetString("Recording", resourceCulture);
            }
        }
        
        public static string RecordSoundDialogBecameInactive {
            get {
                return ResourceManager.GetString("RecordSoundDialogBecameInactive", resourceCulture);
            }
        }
        
        public static string RecordSoundDialogMicDeniediOS {
            get {
                return ResourceManager.GetString("RecordSoundDialogMicDeniediOS", resourceCulture);
            }
        }
        
        public static string RecordSoundDialogMicDeniedWin {
            get {
                return ResourceManager.GetString("RecordSoundDialogMicDeniedWin", resourceCulture);
            }
        }
        
        public static string RecordSoundDialogRecord {
            get {
                return ResourceManager.GetString("RecordSoundDialogRecord", resourceCulture);
            }
        }
        
        public static string RecordSoundDialogTimeLimitGuide {
            get {
                return ResourceManager.GetString("RecordSoundDialogTimeLimitGuide", resourceCulture);
            }
        }
        
        public static string RecordSoundDialogTimeLimitReached {
            get {
                return ResourceManager.GetString("RecordSoundDialogTimeLimitReached", resourceCulture);
            }
        }
        
        public static string RecordSoundDialogTitle {
            get {
                return ResourceManager.GetString("RecordSoundDialogTitle", resourceCulture);
            }
        }
        
        public static string RecordSoundDialogTooShortRecording {
            get {
                return ResourceManager.GetString("RecordSoundDialogTooShortRecording", resourceCulture);
            }
        }
        
        public static string Red {
            get {
                return ResourceManager.GetString("Red", resourceCulture);
            }
        }
        
        public static string RedoButtonLabel {
            get {
                return ResourceManager.GetString("RedoButtonLabel", resourceCulture);
            }
        }
        
        public static string RedoMessageWindowCmdDescKey {
            get {
                return ResourceManager.GetString("RedoMessageWindowCmdDescKey", resourceCulture);
            }
        }
        
        public static string RedoMessageWindowCmdNameKey {
            get {
                return ResourceManager.GetString("RedoMessageWindowCmdNameKey", resourceCulture);
            }
        }
        
        public static string RefreshedKeyPrompt {
            get {
                return ResourceManager.GetString("RefreshedKeyPrompt", resourceCulture);
            }
        }
        
        public static string RefreshQlmActivation {
            get {
                return ResourceManager.GetString("RefreshQlmActivation", resourceCulture);
            }
        }
        
        public static string RegionEyeGazeOn {
            get {
                return ResourceManager.GetString("RegionEyeGazeOn", resourceCulture);
            }
        }
        
        public static string RemindMeLater {
            get {
                return ResourceManager.GetString("RemindMeLater", resourceCulture);
            }
        }
        
        public static string Remote {
            get {
                return ResourceManager.GetString("Remote", resourceCulture);
            }
        }
        
        public static string RemoteButtonLearnInstructionsRecordBack {
            get {
                return ResourceManager.GetString("RemoteButtonLearnInstructionsRecordBack", resourceCulture);
            }
        }
        
        public static string RemoteButtonLearnInstructionsRecordBottom {
            get {
                return ResourceManager.GetString("RemoteButtonLearnInstructionsRecordBottom", resourceCulture);
            }
        }
        
        public static string RemoteButtonLearnInstructionsRecordGeneric {
            get {
                return ResourceManager.GetString("RemoteButtonLearnInstructionsRecordGeneric", resourceCulture);
            }
        }
        
        public static string RemoteButtonLearnInstructionsRecordTop {
            get {
                return ResourceManager.GetString("RemoteButtonLearnInstructionsRecordTop", resourceCulture);
            }
        }
        
        public static string RemoteButtonLearnInstructionsRerecordBack {
            get {
                return ResourceManager.GetString("RemoteButtonLearnInstructionsRerecordBack", resourceCulture);
            }
        }
        
        public static string RemoteButtonLearnInstructionsRerecordBottom {
            get {
                return ResourceManager.GetString("RemoteButtonLearnInstructionsRerecordBottom", resourceCulture);
            }
        }
        
        public static string RemoteButtonLearnInstructionsRerecordGeneric {
            get {
                return ResourceManager.GetString("RemoteButtonLearnInstructionsRerecordGeneric", resourceCulture);
            }
        }
        
        public static string RemoteButtonLearnInstructionsRerecordTop {
            get {
                return ResourceManager.GetString("RemoteButtonLearnInstructionsRerecordTop", resourceCulture);
            }
        }
        
        public static string RemoteDescription {
            get {
                return ResourceManager.GetString("RemoteDescription", resourceCulture);
            }
        }
        
        public static string RemoteWizardFail {
            get {
                return ResourceManager.GetString("RemoteWizardFail", resourceCulture);
            }
        }
        
        public static string RemoteWizardInstructions {
            get {
                return ResourceManager.GetString("RemoteWizardInstructions", resourceCulture);
            }
        }
        
        public static string RemoteWizardProgressFormat {
            get {
                return ResourceManager.GetString("RemoteWizardProgressFormat", resourceCulture);
            }
        }
        
        public static string RemoteWizardSuccess {
            get {
                return ResourceManager.GetString("RemoteWizardSuccess", resourceCulture);
            }
        }
        
        public static string RemoveButtonOperationDescription {
            get {
                return ResourceManager.GetString("RemoveButtonOperationDescription", resourceCulture);
            }
        }
        
        public static string RemovePageOperationDescription {
            get {
                return ResourceManager.GetString("RemovePageOperationDescription", resourceCulture);
            }
        }
        
        public static string Replace {
            get {
                return ResourceManager.GetString("Replace", resourceCulture);
            }
        }
        
        public static string ReplaceUser {
            get {
                return ResourceManager.GetString("ReplaceUser", resourceCulture);
            }
        }
        
        public static string ReRecord {
            get {
                return ResourceManager.GetString("ReRecord", resourceCulture);
            }
        }
        
        public static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        public static string ResetMessageBarUsageCounts {
            get {
                return ResourceManager.GetString("ResetMessageBarUsageCounts", resourceCulture);
            }
        }
        
        public static string ResetMessageBarUsageCountsConfirmation {
            get {
                return ResourceManager.GetString("ResetMessageBarUsageCountsConfirmation", resourceCulture);
            }
        }
        
        public static string ResetPageSetUsageCounts {
            get {
                return ResourceManager.GetString("ResetPageSetUsageCounts", resourceCulture);
            }
        }
        
        public static string ResetPageSetUsageCountsConfirmation {
            get {
                return ResourceManager.GetString("ResetPageSetUsageCountsConfirmation", resourceCulture);
            }
        }
        
        public static string ResetPageUsageCounts {
            get {
                return ResourceManager.GetString("ResetPageUsageCounts", resourceCulture);
            }
        }
        
        public static string ResetPageUsageCountsConfirmation {
            get {
                return ResourceManager.GetString("ResetPageUsageCountsConfirmation", resourceCulture);
            }
        }
        
        public static string ResetPredictionConfirmationLabel {
            get {
                return ResourceManager.GetString("ResetPredictionConfirmationLabel", resourceCulture);
            }
        }
        
        public static string ResetPredictorButtonsTitle {
            get {
                return ResourceManager.GetString("ResetPredictorButtonsTitle", resourceCulture);
            }
        }
        
        public static string ResetPredictorsDescriptionLabel {
            get {
                return ResourceManager.GetString("ResetPredictorsDescriptionLabel", resourceCulture);
            }
        }
        
        public static string ResetToolbarUsageCounts {
            get {
                return ResourceManager.GetString("ResetToolbarUsageCounts", resourceCulture);
            }
        }
        
        public static string ResetToolbarUsageCountsConfirmation {
            get {
                return ResourceManager.GetString("ResetToolbarUsageCountsConfirmation", resourceCulture);
            }
        }
        
        public static string ResetUsageCountsHeader {
            get {
                return ResourceManager.GetString("ResetUsageCountsHeader", resourceCulture);
            }
        }
        
        public static string ResetUsageCountsTitle {
            get {
                return ResourceManager.GetString("ResetUsageCountsTitle", resourceCulture);
            }
        }
        
        public static string ResizeButtonOperationDescription {
            get {
                return ResourceManager.GetString("ResizeButtonOperationDescription", resourceCulture);
            }
        }
        
        public static string ResolveConflictsBeforeContinuing {
            get {
                return ResourceManager.GetString("ResolveConflictsBeforeContinuing", resourceCulture);
            }
        }
        
        public static string ResolvePageConflictPromptFormat {
            get {
                return ResourceManager.GetString("ResolvePageConflictPromptFormat", resourceCulture);
            }
        }
        
        public static string ResolvePageConflictTitle {
            get {
                return ResourceManager.GetString("ResolvePageConflictTitle", resourceCulture);
            }
        }
        
        public static string Restart {
            get {
                return ResourceManager.GetString("Restart", resourceCulture);
            }
        }
        
        public static string RestartAndInstallUpdate {
            get {
                return ResourceManager.GetString("RestartAndInstallUpdate", resourceCulture);
            }
        }
        
        public static string RestartDeviceBtnLabel {
            get {
                return ResourceManager.GetString("RestartDeviceBtnLabel", resourceCulture);
            }
        }
        
        public static string RestartDeviceCmdDescKey {
            get {
                return ResourceManager.GetString("RestartDeviceCmdDescKey", resourceCulture);
            }
        }
        
        public static string RestartDeviceCmdNameKey {
            get {
                return ResourceManager.GetString("RestartDeviceCmdNameKey", resourceCulture);
            }
        }
        
        public static string RestartQuickTourLabel {
            get {
                return ResourceManager.GetString("RestartQuickTourLabel", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string RestoreCorruptFileError {
            get {
                return ResourceManager.GetString("RestoreCorruptFileError", resourceCulture);
            }
        }
        
        public static string RestoreDuplicateUserNameError {
            get {
                return ResourceManager.GetString("RestoreDuplicateUserNameError", resourceCulture);
            }
        }
        
        public static string RestoreFailed {
            get {
                return ResourceManager.GetString("RestoreFailed", resourceCulture);
            }
        }
        
        public static string RestoreFromLocalFile {
            get {
                return ResourceManager.GetString("RestoreFromLocalFile", resourceCulture);
            }
        }
        
        public static string RestoreNewVersionRequiredError {
            get {
                return ResourceManager.GetString("RestoreNewVersionRequiredError", resourceCulture);
            }
        }
        
        public static string RestoreOutOfSpaceError {
            get {
                return ResourceManager.GetString("RestoreOutOfSpaceError", resourceCulture);
            }
        }
        
        public static string RestorePackageDescription {
            get {
                return ResourceManager.GetString("RestorePackageDescription", resourceCulture);
            }
        }
        
        public static string RestorePackageFilter_PageSet {
            get {
                return ResourceManager.GetString("RestorePackageFilter_PageSet", resourceCulture);
            }
        }
        
        public static string RestorePackageFilter_User {
            get {
                return ResourceManager.GetString("RestorePackageFilter_User", resourceCulture);
            }
        }
        
        public static string RestorePackagePrompt {
            get {
                return ResourceManager.GetString("RestorePackagePrompt", resourceCulture);
            }
        }
        
        public static string RestorePoints {
            get {
                return ResourceManager.GetString("RestorePoints", resourceCulture);
            }
        }
        
        public static string RestorePurchasesHelpText {
            get {
                return ResourceManager.GetString("RestorePurchasesHelpText", resourceCulture);
            }
        }
        
        public static string RestorePurchasesTitle {
            get {
                return ResourceManager.GetString("RestorePurchasesTitle", resourceCulture);
            }
        }
        
        public static string RestorePurchaseTitle {
            get {
                return ResourceManager.GetString("RestorePurchaseTitle", resourceCulture);
            }
        }
        
        public static string RestoreSuccessful {
            get {
                return ResourceManager.GetString("RestoreSuccessful", resourceCulture);
            }
        }
        
        public static string RestoreUserAlreadyExistsWarning {
            get {
                return ResourceManager.GetString("RestoreUserAlreadyExistsWarning", resourceCulture);
            }
        }
        
        public static string RestoreUserOrPageSetTitle {
            get {
                return ResourceManager.GetString("RestoreUserOrPageSetTitle", resourceCulture);
            }
        }
        
        public static string Restoring {
            get {
                return ResourceManager.GetString("Restoring", resourceCulture);
            }
        }
        
        public static string RestoringPageSet {
            get {
                return ResourceManager.GetString("RestoringPageSet", resourceCulture);
            }
        }
        
        public static string RestoringUser {
            get {
                return ResourceManager.GetString("RestoringUser", resourceCulture);
            }
        }
        
        public static string ResultsTitle {
            get {
                return ResourceManager.GetString("ResultsTitle", resourceCulture);
            }
        }
        
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        public static string ReturnFromVisitCmdDescKey {
            get {
                return ResourceManager.GetString("ReturnFromVisitCmdDescKey", resourceCulture);
            }
        }
        
        public static string ReturnFromVisitCmdNameKey {
            get {
                return ResourceManager.GetString("ReturnFromVisitCmdNameKey", resourceCulture);
            }
        }
        
        public static string ReviewAppExpiredDescription {
            get {
                return ResourceManager.GetString("ReviewAppExpiredDescription", resourceCulture);
            }
        }
        
        public static string ReviewAppExpiredTitle {
            get {
                return ResourceManager.GetString("ReviewAppExpiredTitle", resourceCulture);
            }
        }
        
        public static string ReviewPageBundleTitle {
            get {
                return ResourceManager.GetString("ReviewPageBundleTitle", resourceCulture);
            }
        }
        
        public static string Rice {
            get {
                return ResourceManager.GetString("Rice", resourceCulture);
            }
        }
        
        public static string Rose {
            get {
                return ResourceManager.GetString("Rose", resourceCulture);
            }
        }
        
        public static string Rows {
            get {
                return ResourceManager.GetString("Rows", resourceCulture);
            }
        }
        
        public static string RowsHeader {
            get {
                return ResourceManager.GetString("RowsHeader", resourceCulture);
            }
        }
        
        public static string RoyalBlue {
            get {
                return ResourceManager.GetString("RoyalBlue", resourceCulture);
            }
        }
        
        public static string Rust {
            get {
                return ResourceManager.GetString("Rust", resourceCulture);
            }
        }
        
        public static string SafeSearchDescription {
            get {
                return ResourceManager.GetString("SafeSearchDescription", resourceCulture);
            }
        }
        
        public static string SafeSearchLabel {
            get {
                return ResourceManager.GetString("SafeSearchLabel", resourceCulture);
            }
        }
        
        public static string Saffron {
            get {
                return ResourceManager.GetString("Saffron", resourceCulture);
            }
        }
        
        public static string Sage {
            get {
                return ResourceManager.GetString("Sage", resourceCulture);
            }
        }
        
        public static string Salmon {
            get {
                return ResourceManager.GetString("Salmon", resourceCulture);
            }
        }
        
        public static string Sand {
            get {
                return ResourceManager.GetString("Sand", resourceCulture);
            }
        }
        
        public static string SaveACopyOfPageSet {
            get {
                return ResourceManager.GetString("SaveACopyOfPageSet", resourceCulture);
            }
        }
        
        public static string SaveACopyTitle {
            get {
                return ResourceManager.GetString("SaveACopyTitle", resourceCulture);
            }
        }
        
        public static string Saved {
            get {
                return ResourceManager.GetString("Saved", resourceCulture);
            }
        }
        
        public static string SaveLocation {
            get {
                return ResourceManager.GetString("SaveLocation", resourceCulture);
            }
        }
        
        public static string SavingFormat {
            get {
                return ResourceManager.GetString("SavingFormat", resourceCulture);
            }
        }
        
        public static string ScanAfter {
            get {
                return ResourceManager.GetString("ScanAfter", resourceCulture);
            }
        }
        
        public static string ScanAfterPageChange {
            get {
                return ResourceManager.GetString("ScanAfterPageChange", resourceCulture);
            }
        }
        
        public static string ScanAfterSelection {
            get {
                return ResourceManager.GetString("ScanAfterSelection", resourceCulture);
            }
        }
        
        public static string ScanAfterSpeakingBegins {
            get {
                return ResourceManager.GetString("ScanAfterSpeakingBegins", resourceCulture);
            }
        }
        
        public static string ScanAfterTitle {
            get {
                return ResourceManager.GetString("ScanAfterTitle", resourceCulture);
            }
        }
        
        public static string ScanBlankButtons {
            get {
                return ResourceManager.GetString("ScanBlankButtons", resourceCulture);
            }
        }
        
        public static string ScanFromLastSelection {
            get {
                return ResourceManager.GetString("ScanFromLastSelection", resourceCulture);
            }
        }
        
        public static string ScanGroupDelete {
            get {
                return ResourceManager.GetString("ScanGroupDelete", resourceCulture);
            }
        }
        
        public static string ScanGroupDraw {
            get {
                return ResourceManager.GetString("ScanGroupDraw", resourceCulture);
            }
        }
        
        public static string ScanGroupDrawInstruction {
            get {
                return ResourceManager.GetString("ScanGroupDrawInstruction", resourceCulture);
            }
        }
        
        public static string ScanGroupEditingNavTypeWarning {
            get {
                return ResourceManager.GetString("ScanGroupEditingNavTypeWarning", resourceCulture);
            }
        }
        
        public static string ScanGroupEditorMessageBarNonSelectable {
            get {
                return ResourceManager.GetString("ScanGroupEditorMessageBarNonSelectable", resourceCulture);
            }
        }
        
        public static string ScanGroupEditorToolbarNonSelectable {
            get {
                return ResourceManager.GetString("ScanGroupEditorToolbarNonSelectable", resourceCulture);
            }
        }
        
        public static string ScanGroupNameFormat {
            get {
                return ResourceManager.GetString("ScanGroupNameFormat", resourceCulture);
            }
        }
        
        public static string ScanGroups {
            get {
                return ResourceManager.GetString("ScanGroups", resourceCulture);
            }
        }
        
        public static string ScanGroupsExport {
            get {
                return ResourceManager.GetString("ScanGroupsExport", resourceCulture);
            }
        }
        
        public static string ScanGroupVisualizationType_Background {
            get {
                return ResourceManager.GetString("ScanGroupVisualizationType_Background", resourceCulture);
            }
        }
        
        public static string ScanGroupVisualizationType_None {
            get {
                return ResourceManager.GetString("ScanGroupVisualizationType_None", resourceCulture);
            }
        }
        
        public static string ScanGroupVisualizationType_Outline {
            get {
                return ResourceManager.GetString("ScanGroupVisualizationType_Outline", resourceCulture);
            }
        }
        
        public static string ScanMessageWindow {
            get {
                return ResourceManager.GetString("ScanMessageWindow", resourceCulture);
            }
        }
        
        public static string ScanPasses_Four {
            get {
                return ResourceManager.GetString("ScanPasses_Four", resourceCulture);
            }
        }
        
        public static string ScanPasses_Infinite {
            get {
                return ResourceManager.GetString("ScanPasses_Infinite", resourceCulture);
            }
        }
        
        public static string ScanPasses_One {
            get {
                return ResourceManager.GetString("ScanPasses_One", resourceCulture);
            }
        }
        
        public static string ScanPasses_Three {
            get {
                return ResourceManager.GetString("ScanPasses_Three", resourceCulture);
            }
        }
        
        public static string ScanPasses_Two {
            get {
                return ResourceManager.GetString("ScanPasses_Two", resourceCulture);
            }
        }
        
        public static string ScanPattern2 {
            get {
                return ResourceManager.GetString("ScanPattern2", resourceCulture);
            }
        }
        
        public static string ScanPatternTitle2 {
            get {
                return ResourceManager.GetString("ScanPatternTitle2", resourceCulture);
            }
        }
        
        public static string ScanPattern_ColumnRow {
            get {
                return ResourceManager.GetString("ScanPattern_ColumnRow", resourceCulture);
            }
        }
        
        public static string ScanPattern_Linear {
            get {
                return ResourceManager.GetString("ScanPattern_Linear", resourceCulture);
            }
        }
        
        public static string ScanPattern_RowColumn {
            get {
                return ResourceManager.GetString("ScanPattern_RowColumn", resourceCulture);
            }
        }
        
        public static string ScanPostPassAction_Reset {
            get {
                return ResourceManager.GetString("ScanPostPassAction_Reset", resourceCulture);
            }
        }
        
        public static string ScanPostPassAction_Stop {
            get {
                return ResourceManager.GetString("ScanPostPassAction_Stop", resourceCulture);
            }
        }
        
        public static string ScanTopBar {
            get {
                return ResourceManager.GetString("ScanTopBar", resourceCulture);
            }
        }
        
        public static string ScanType {
            get {
                return ResourceManager.GetString("ScanType", resourceCulture);
            }
        }
        
        public static string ScanTypeTitle {
            get {
                return ResourceManager.GetString("ScanTypeTitle", resourceCulture);
            }
        }
        
        public static string ScanType_AutoScan {
            get {
                return ResourceManager.GetString("ScanType_AutoScan", resourceCulture);
            }
        }
        
        public static string ScanType_Inverse {
            get {
                return ResourceManager.GetString("ScanType_Inverse", resourceCulture);
            }
        }
        
        public static string ScanType_OneSwitch {
            get {
                return ResourceManager.GetString("ScanType_OneSwitch", resourceCulture);
            }
        }
        
        public static string ScanType_OneSwitchDwell {
            get {
                return ResourceManager.GetString("ScanType_OneSwitchDwell", resourceCulture);
            }
        }
        
        public static string ScanType_TwoSwitch {
            get {
                return ResourceManager.GetString("ScanType_TwoSwitch", resourceCulture);
            }
        }
        
        public static string ScreenMirrorNotAvailable {
            get {
                return ResourceManager.GetString("ScreenMirrorNotAvailable", resourceCulture);
            }
        }
        
        public static string ScriptCmdDescKey {
            get {
                return ResourceManager.GetString("ScriptCmdDescKey", resourceCulture);
            }
        }
        
        public static string ScriptCmdNameKey {
            get {
                return ResourceManager.GetString("ScriptCmdNameKey", resourceCulture);
            }
        }
        
        public static string ScriptLine {
            get {
                return ResourceManager.GetString("ScriptLine", resourceCulture);
            }
        }
        
        public static string ScrollDownCue {
            get {
                return ResourceManager.GetString("ScrollDownCue", resourceCulture);
            }
        }
        
        public static string ScrollUpCue {
            get {
                return ResourceManager.GetString("ScrollUpCue", resourceCulture);
            }
        }
        
        public static string SeaFoam {
            get {
                return ResourceManager.GetString("SeaFoam", resourceCulture);
            }
        }
        
        public static string SeaGreen {
            get {
                return ResourceManager.GetString("SeaGreen", resourceCulture);
            }
        }
        
        public static string SearchActionsPlaceholderText {
            get {
                return ResourceManager.GetString("SearchActionsPlaceholderText", resourceCulture);
            }
        }
        
        public static string SearchBrands {
            get {
                return ResourceManager.GetString("SearchBrands", resourceCulture);
            }
        }
        
        public static string SearchCue {
            get {
                return ResourceManager.GetString("SearchCue", resourceCulture);
            }
        }
        
        public static string SearchFilterAllowDuplicateMatches {
            get {
                return ResourceManager.GetString("SearchFilterAllowDuplicateMatches", resourceCulture);
            }
        }
        
        public static string SearchFilterShowHiddenPaths {
            get {
                return ResourceManager.GetString("SearchFilterShowHiddenPaths", resourceCulture);
            }
        }
        
        public static string SearchPlaceholderText {
            get {
                return ResourceManager.GetString("SearchPlaceholderText", resourceCulture);
            }
        }
        
        public static string SearchResultCmdCategoryNameKey {
            get {
                return ResourceManager.GetString("SearchResultCmdCategoryNameKey", resourceCulture);
            }
        }
    }
}
