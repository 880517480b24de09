namespace Snap.Core.Locale {
    public partial class Strings {

        public static string NavigationTypeConflict_NoKeepDisabled {
            get {
                return ResourceManager.GetString("NavigationTypeConflict_NoKeepDisabled", resourceCulture);
            }
        }
        
        public static string NavigationTypeConflict_NoKeepEnabled {
            get {
                return ResourceManager.GetString("NavigationTypeConflict_NoKeepEnabled", resourceCulture);
            }
        }
        
        public static string NavigationTypeConflict_PageSetDisabledAccessMethodRequired {
            get {
                return ResourceManager.GetString("NavigationTypeConflict_PageSetDisabledAccessMethodRequired", resourceCulture);
            }
        }
        
        public static string NavigationTypeConflict_PageSetDisabledUserEnabled {
            get {
                return ResourceManager.GetString("NavigationTypeConflict_PageSetDisabledUserEnabled", resourceCulture);
            }
        }
        
        public static string NavigationTypeConflict_PageSetEnabledUserDisabled {
            get {
                return ResourceManager.GetString("NavigationTypeConflict_PageSetEnabledUserDisabled", resourceCulture);
            }
        }
        
        public static string NavigationTypeConflict_YesDisableNavigationButtons {
            get {
                return ResourceManager.GetString("NavigationTypeConflict_YesDisableNavigationButtons", resourceCulture);
            }
        }
        
        public static string NavigationTypeConflict_YesEnableNavigationButtons {
            get {
                return ResourceManager.GetString("NavigationTypeConflict_YesEnableNavigationButtons", resourceCulture);
            }
        }
        
        public static string NavigationTypeTitle {
            get {
                return ResourceManager.GetString("NavigationTypeTitle", resourceCulture);
            }
        }
        
        public static string NavigationType_Both {
            get {
                return ResourceManager.GetString("NavigationType_Both", resourceCulture);
            }
        }
        
        public static string NavigationType_NavigationButtons {
            get {
                return ResourceManager.GetString("NavigationType_NavigationButtons", resourceCulture);
            }
        }
        
        public static string NavigationType_Swipe {
            get {
                return ResourceManager.GetString("NavigationType_Swipe", resourceCulture);
            }
        }
        
        public static string Navy {
            get {
                return ResourceManager.GetString("Navy", resourceCulture);
            }
        }
        
        public static string NetworkWarning {
            get {
                return ResourceManager.GetString("NetworkWarning", resourceCulture);
            }
        }
        
        public static string NeutralLanguageName {
            get {
                return ResourceManager.GetString("NeutralLanguageName", resourceCulture);
            }
        }
        
        public static string NewColor {
            get {
                return ResourceManager.GetString("NewColor", resourceCulture);
            }
        }
        
        public static string NewFromExisting {
            get {
                return ResourceManager.GetString("NewFromExisting", resourceCulture);
            }
        }
        
        public static string NewLanguageVoiceHeader {
            get {
                return ResourceManager.GetString("NewLanguageVoiceHeader", resourceCulture);
            }
        }
        
        public static string NewLearnedButton {
            get {
                return ResourceManager.GetString("NewLearnedButton", resourceCulture);
            }
        }
        
        public static string NewLearnedButtonFormat {
            get {
                return ResourceManager.GetString("NewLearnedButtonFormat", resourceCulture);
            }
        }
        
        public static string NewMyTbdAccount {
            get {
                return ResourceManager.GetString("NewMyTbdAccount", resourceCulture);
            }
        }
        
        public static string NewRemote {
            get {
                return ResourceManager.GetString("NewRemote", resourceCulture);
            }
        }
        
        public static string NewRemoteFormat {
            get {
                return ResourceManager.GetString("NewRemoteFormat", resourceCulture);
            }
        }
        
        public static string NewRemoteWizard {
            get {
                return ResourceManager.GetString("NewRemoteWizard", resourceCulture);
            }
        }
        
        public static string NewUser {
            get {
                return ResourceManager.GetString("NewUser", resourceCulture);
            }
        }
        
        public static string NewUserDescription {
            get {
                return ResourceManager.GetString("NewUserDescription", resourceCulture);
            }
        }
        
        public static string NewUserGridSizeInstructions {
            get {
                return ResourceManager.GetString("NewUserGridSizeInstructions", resourceCulture);
            }
        }
        
        public static string NewUserWizardAccessMethodPromptFormat {
            get {
                return ResourceManager.GetString("NewUserWizardAccessMethodPromptFormat", resourceCulture);
            }
        }
        
        public static string NewUserWizardGetStartedLabel {
            get {
                return ResourceManager.GetString("NewUserWizardGetStartedLabel", resourceCulture);
            }
        }
        
        public static string NewUserWizardSelectAccessMethodTitle {
            get {
                return ResourceManager.GetString("NewUserWizardSelectAccessMethodTitle", resourceCulture);
            }
        }
        
        public static string NewUserWizardSelectPageSetInstructionFormat {
            get {
                return ResourceManager.GetString("NewUserWizardSelectPageSetInstructionFormat", resourceCulture);
            }
        }
        
        public static string NewVocabList {
            get {
                return ResourceManager.GetString("NewVocabList", resourceCulture);
            }
        }

        public static string NewWhiteboardTitle {
            get {
                return ResourceManager.GetString("NewWhiteboardTitle", resourceCulture);
            }
        }

        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string NextPredictions {
            get {
                return ResourceManager.GetString("NextPredictions", resourceCulture);
            }
        }
        
        public static string NextVideoCue {
            get {
                return ResourceManager.GetString("NextVideoCue", resourceCulture);
            }
        }
        
        public static string NoAccount {
            get {
                return ResourceManager.GetString("NoAccount", resourceCulture);
            }
        }
        
        public static string NoActionsTitle {
            get {
                return ResourceManager.GetString("NoActionsTitle", resourceCulture);
            }
        }
        
        public static string NoActivities {
            get {
                return ResourceManager.GetString("NoActivities", resourceCulture);
            }
        }
        
        public static string NoAvailableImageSearchServices {
            get {
                return ResourceManager.GetString("NoAvailableImageSearchServices", resourceCulture);
            }
        }
        
        public static string NoButtonSelectedDescription {
            get {
                return ResourceManager.GetString("NoButtonSelectedDescription", resourceCulture);
            }
        }
        
        public static string NoCurrentActivityInProgress {
            get {
                return ResourceManager.GetString("NoCurrentActivityInProgress", resourceCulture);
            }
        }
        
        public static string NoCurrentActivityInProgressTitle {
            get {
                return ResourceManager.GetString("NoCurrentActivityInProgressTitle", resourceCulture);
            }
        }
        
        public static string NoDescriptionAvailable {
            get {
                return ResourceManager.GetString("NoDescriptionAvailable", resourceCulture);
            }
        }
        
        public static string NoLocalPageSetRestorePackagesAvailable {
            get {
                return ResourceManager.GetString("NoLocalPageSetRestorePackagesAvailable", resourceCulture);
            }
        }
        
        public static string NoLocalUserRestorePackagesAvailable {
            get {
                return ResourceManager.GetString("NoLocalUserRestorePackagesAvailable", resourceCulture);
            }
        }
        
        public static string NoPageBundlesAvailable {
            get {
                return ResourceManager.GetString("NoPageBundlesAvailable", resourceCulture);
            }
        }
        
        public static string NoPageSetRestorePackagesAvailable {
            get {
                return ResourceManager.GetString("NoPageSetRestorePackagesAvailable", resourceCulture);
            }
        }
        
        public static string NoPageSetsAvailable {
            get {
                return ResourceManager.GetString("NoPageSetsAvailable", resourceCulture);
            }
        }
        
        public static string NoResultsTitle {
            get {
                return ResourceManager.GetString("NoResultsTitle", resourceCulture);
            }
        }
        
        public static string NoSymbol {
            get {
                return ResourceManager.GetString("NoSymbol", resourceCulture);
            }
        }
        
        public static string NoSymbolColor {
            get {
                return ResourceManager.GetString("NoSymbolColor", resourceCulture);
            }
        }
        
        public static string NoSymbolSetsAvailable {
            get {
                return ResourceManager.GetString("NoSymbolSetsAvailable", resourceCulture);
            }
        }
        
        public static string NoTextImageConflictedInfo {
            get {
                return ResourceManager.GetString("NoTextImageConflictedInfo", resourceCulture);
            }
        }
        
        public static string NoTextImageContentInfoFormat {
            get {
                return ResourceManager.GetString("NoTextImageContentInfoFormat", resourceCulture);
            }
        }
        
        public static string NotMuted {
            get {
                return ResourceManager.GetString("NotMuted", resourceCulture);
            }
        }
        
        public static string NotNow {
            get {
                return ResourceManager.GetString("NotNow", resourceCulture);
            }
        }
        
        public static string NotNowTitle {
            get {
                return ResourceManager.GetString("NotNowTitle", resourceCulture);
            }
        }
        
        public static string NotSpeaking {
            get {
                return ResourceManager.GetString("NotSpeaking", resourceCulture);
            }
        }
        
        public static string NotSupported {
            get {
                return ResourceManager.GetString("NotSupported", resourceCulture);
            }
        }
        
        public static string NoUserRestorePackagesAvailable {
            get {
                return ResourceManager.GetString("NoUserRestorePackagesAvailable", resourceCulture);
            }
        }
        
        public static string NoVocabListsAvailable {
            get {
                return ResourceManager.GetString("NoVocabListsAvailable", resourceCulture);
            }
        }
        
        public static string NoVocabularyMatches {
            get {
                return ResourceManager.GetString("NoVocabularyMatches", resourceCulture);
            }
        }
        
        public static string NoVoicesAvailable {
            get {
                return ResourceManager.GetString("NoVoicesAvailable", resourceCulture);
            }
        }
        
        public static string NoVoicesForFilter {
            get {
                return ResourceManager.GetString("NoVoicesForFilter", resourceCulture);
            }
        }
        
        public static string NoVoicesInstalled {
            get {
                return ResourceManager.GetString("NoVoicesInstalled", resourceCulture);
            }
        }
        
        public static string Nuance2 {
            get {
                return ResourceManager.GetString("Nuance2", resourceCulture);
            }
        }
        
        public static string NuanceEnginePurchaseName2 {
            get {
                return ResourceManager.GetString("NuanceEnginePurchaseName2", resourceCulture);
            }
        }
        
        public static string NumberOfPasses {
            get {
                return ResourceManager.GetString("NumberOfPasses", resourceCulture);
            }
        }
        
        public static string OffscreenMenuTitle {
            get {
                return ResourceManager.GetString("OffscreenMenuTitle", resourceCulture);
            }
        }
        
        public static string OKGoBack {
            get {
                return ResourceManager.GetString("OKGoBack", resourceCulture);
            }
        }
        
        public static string OldRose {
            get {
                return ResourceManager.GetString("OldRose", resourceCulture);
            }
        }
        
        public static string OneHundredFifty_Percent {
            get {
                return ResourceManager.GetString("OneHundredFifty_Percent", resourceCulture);
            }
        }
        
        public static string OneHundredSeventyFive_Percent {
            get {
                return ResourceManager.GetString("OneHundredSeventyFive_Percent", resourceCulture);
            }
        }
        
        public static string OneHundredTwentyFive_Percent {
            get {
                return ResourceManager.GetString("OneHundredTwentyFive_Percent", resourceCulture);
            }
        }
        
        public static string OneHundred_Percent {
            get {
                return ResourceManager.GetString("OneHundred_Percent", resourceCulture);
            }
        }
        
        public static string OneSwitchOptions {
            get {
                return ResourceManager.GetString("OneSwitchOptions", resourceCulture);
            }
        }
        
        public static string OneSwitchPauseTime {
            get {
                return ResourceManager.GetString("OneSwitchPauseTime", resourceCulture);
            }
        }
        
        public static string OnlineVoiceProviderOfflineError {
            get {
                return ResourceManager.GetString("OnlineVoiceProviderOfflineError", resourceCulture);
            }
        }
        
        public static string OnlineVoiceProviderOfflineErrorDescription {
            get {
                return ResourceManager.GetString("OnlineVoiceProviderOfflineErrorDescription", resourceCulture);
            }
        }
        
        public static string OnlineVoices {
            get {
                return ResourceManager.GetString("OnlineVoices", resourceCulture);
            }
        }
        
        public static string OnlineVoiceVendorLoginInfoFormat {
            get {
                return ResourceManager.GetString("OnlineVoiceVendorLoginInfoFormat", resourceCulture);
            }
        }
        
        public static string Opacity {
            get {
                return ResourceManager.GetString("Opacity", resourceCulture);
            }
        }
        
        public static string OpenAtlasLibraryCmdDescKey {
            get {
                return ResourceManager.GetString("OpenAtlasLibraryCmdDescKey", resourceCulture);
            }
        }
        
        public static string OpenAtlasLibraryCmdNameKey {
            get {
                return ResourceManager.GetString("OpenAtlasLibraryCmdNameKey", resourceCulture);
            }
        }
        
        public static string OpenAtlasLibraryItemCmdDescKey {
            get {
                return ResourceManager.GetString("OpenAtlasLibraryItemCmdDescKey", resourceCulture);
            }
        }
        
        public static string OpenAtlasLibraryItemCmdNameKey {
            get {
                return ResourceManager.GetString("OpenAtlasLibraryItemCmdNameKey", resourceCulture);
            }
        }
        
        public static string OpenCurrentAtlasActivityCmdDescKey {
            get {
                return ResourceManager.GetString("OpenCurrentAtlasActivityCmdDescKey", resourceCulture);
            }
        }
        
        public static string OpenCurrentAtlasActivityCmdNameKey {
            get {
                return ResourceManager.GetString("OpenCurrentAtlasActivityCmdNameKey", resourceCulture);
            }
        }
        
        public static string OpenDashboardCmdDescKey {
            get {
                return ResourceManager.GetString("OpenDashboardCmdDescKey", resourceCulture);
            }
        }
        
        public static string OpenDashboardCmdNameKey {
            get {
                return ResourceManager.GetString("OpenDashboardCmdNameKey", resourceCulture);
            }
        }
        
        public static string OpenDashboardCmdParamIsVisitDescKey {
            get {
                return ResourceManager.GetString("OpenDashboardCmdParamIsVisitDescKey", resourceCulture);
            }
        }
        
        public static string OpenDashboardCmdParamIsVisitNameKey {
            get {
                return ResourceManager.GetString("OpenDashboardCmdParamIsVisitNameKey", resourceCulture);
            }
        }
        
        public static string OpenGazeInteractionSettings {
            get {
                return ResourceManager.GetString("OpenGazeInteractionSettings", resourceCulture);
            }
        }
        
        public static string OpeniOSSettings {
            get {
                return ResourceManager.GetString("OpeniOSSettings", resourceCulture);
            }
        }
        
        public static string OpenKeyboardCmdDescKey {
            get {
                return ResourceManager.GetString("OpenKeyboardCmdDescKey", resourceCulture);
            }
        }
        
        public static string OpenKeyboardCmdNameKey {
            get {
                return ResourceManager.GetString("OpenKeyboardCmdNameKey", resourceCulture);
            }
        }
        
        public static string OpenKeyboardCmdParamIsVisitDescKey {
            get {
                return ResourceManager.GetString("OpenKeyboardCmdParamIsVisitDescKey", resourceCulture);
            }
        }
        
        public static string OpenKeyboardCmdParamIsVisitNameKey {
            get {
                return ResourceManager.GetString("OpenKeyboardCmdParamIsVisitNameKey", resourceCulture);
            }
        }
        
        public static string OpenWhiteboardCmdDescKey {
            get {
                return ResourceManager.GetString("OpenWhiteboardCmdDescKey", resourceCulture);
            }
        }
        
        public static string OpenWhiteboardCmdNameKey {
            get {
                return ResourceManager.GetString("OpenWhiteboardCmdNameKey", resourceCulture);
            }
        }
        
        public static string OpenWindowsSettings {
            get {
                return ResourceManager.GetString("OpenWindowsSettings", resourceCulture);
            }
        }
        
        public static string OperationNotSupportedOnDevice {
            get {
                return ResourceManager.GetString("OperationNotSupportedOnDevice", resourceCulture);
            }
        }
        
        public static string OptimizedGridSizesLabel {
            get {
                return ResourceManager.GetString("OptimizedGridSizesLabel", resourceCulture);
            }
        }
        
        public static string OptionsTitle {
            get {
                return ResourceManager.GetString("OptionsTitle", resourceCulture);
            }
        }
        
        public static string OtherColorsTitle {
            get {
                return ResourceManager.GetString("OtherColorsTitle", resourceCulture);
            }
        }
        
        public static string Overwrite {
            get {
                return ResourceManager.GetString("Overwrite", resourceCulture);
            }
        }
        
        public static string OwnedByFormat {
            get {
                return ResourceManager.GetString("OwnedByFormat", resourceCulture);
            }
        }
        
        public static string PackageItemSort_Date {
            get {
                return ResourceManager.GetString("PackageItemSort_Date", resourceCulture);
            }
        }
        
        public static string PackageItemSort_Name {
            get {
                return ResourceManager.GetString("PackageItemSort_Name", resourceCulture);
            }
        }
        
        public static string PackageItemSort_SharedBy {
            get {
                return ResourceManager.GetString("PackageItemSort_SharedBy", resourceCulture);
            }
        }
        
        public static string Page {
            get {
                return ResourceManager.GetString("Page", resourceCulture);
            }
        }
        
        public static string PageActiveContentTypeChangeDescription {
            get {
                return ResourceManager.GetString("PageActiveContentTypeChangeDescription", resourceCulture);
            }
        }
        
        public static string PageAlphaIndex {
            get {
                return ResourceManager.GetString("PageAlphaIndex", resourceCulture);
            }
        }
        
        public static string PageBackground {
            get {
                return ResourceManager.GetString("PageBackground", resourceCulture);
            }
        }
        
        public static string PageBackgroundColorChangeDescription {
            get {
                return ResourceManager.GetString("PageBackgroundColorChangeDescription", resourceCulture);
            }
        }
        
        public static string PageBundle {
            get {
                return ResourceManager.GetString("PageBundle", resourceCulture);
            }
        }
        
        public static string PageBundleFileTitle {
            get {
                return ResourceManager.GetString("PageBundleFileTitle", resourceCulture);
            }
        }
        
        public static string PageBundleShareToSelfError {
            get {
                return ResourceManager.GetString("PageBundleShareToSelfError", resourceCulture);
            }
        }
        
        public static string PageChange {
            get {
                return ResourceManager.GetString("PageChange", resourceCulture);
            }
        }
        
        public static string PageConflictAlertTitle {
            get {
                return ResourceManager.GetString("PageConflictAlertTitle", resourceCulture);
            }
        }
        
        public static string PageConflictCannotBeImportedMessageFormat {
            get {
                return ResourceManager.GetString("PageConflictCannotBeImportedMessageFormat", resourceCulture);
            }
        }
        
        public static string PageContentImageChangeDescription {
            get {
                return ResourceManager.GetString("PageContentImageChangeDescription", resourceCulture);
            }
        }
        
        public static string PageContentLabelAndImageChangeDescription {
            get {
                return ResourceManager.GetString("PageContentLabelAndImageChangeDescription", resourceCulture);
            }
        }
        
        public static string PageContentLabelChangeDescription {
            get {
                return ResourceManager.GetString("PageContentLabelChangeDescription", resourceCulture);
            }
        }
        
        public static string PageContentTagChangeDescription {
            get {
                return ResourceManager.GetString("PageContentTagChangeDescription", resourceCulture);
            }
        }
        
        public static string PageContentTypeChangeDescription {
            get {
                return ResourceManager.GetString("PageContentTypeChangeDescription", resourceCulture);
            }
        }
        
        public static string PageContentTypeHandlerChangeDescription {
            get {
                return ResourceManager.GetString("PageContentTypeHandlerChangeDescription", resourceCulture);
            }
        }
        
        public static string PageEditorCategory_GridSize {
            get {
                return ResourceManager.GetString("PageEditorCategory_GridSize", resourceCulture);
            }
        }
        
        public static string PageEditorCategory_ImportExport {
            get {
                return ResourceManager.GetString("PageEditorCategory_ImportExport", resourceCulture);
            }
        }
        
        public static string PageEditorCategory_Page {
            get {
                return ResourceManager.GetString("PageEditorCategory_Page", resourceCulture);
            }
        }
        
        public static string PageEditorCategory_PowerUser {
            get {
                return ResourceManager.GetString("PageEditorCategory_PowerUser", resourceCulture);
            }
        }
        
        public static string PageEditorCategory_Preferences {
            get {
                return ResourceManager.GetString("PageEditorCategory_Preferences", resourceCulture);
            }
        }
        
        public static string PageEditorCategory_PrintPages {
            get {
                return ResourceManager.GetString("PageEditorCategory_PrintPages", resourceCulture);
            }
        }
        
        public static string PageEditorCategory_Style {
            get {
                return ResourceManager.GetString("PageEditorCategory_Style", resourceCulture);
            }
        }
        
        public static string PageGridDimensionChangeDescription {
            get {
                return ResourceManager.GetString("PageGridDimensionChangeDescription", resourceCulture);
            }
        }
        
        public static string PageGridDimensionTitle {
            get {
                return ResourceManager.GetString("PageGridDimensionTitle", resourceCulture);
            }
        }
        
        public static string PageImageChangeDescription {
            get {
                return ResourceManager.GetString("PageImageChangeDescription", resourceCulture);
            }
        }
        
        public static string PageLanguageChangeDescription {
            get {
                return ResourceManager.GetString("PageLanguageChangeDescription", resourceCulture);
            }
        }
        
        public static string PageLanguageSettingTitle {
            get {
                return ResourceManager.GetString("PageLanguageSettingTitle", resourceCulture);
            }
        }
        
        public static string PageLayoutAddScanGroupDescription {
            get {
                return ResourceManager.GetString("PageLayoutAddScanGroupDescription", resourceCulture);
            }
        }
        
        public static string PageLayoutAddToScanGroupDescription {
            get {
                return ResourceManager.GetString("PageLayoutAddToScanGroupDescription", resourceCulture);
            }
        }
        
        public static string PageLayoutChangeScanGroupAudioCueRecordingDescription {
            get {
                return ResourceManager.GetString("PageLayoutChangeScanGroupAudioCueRecordingDescription", resourceCulture);
            }
        }
        
        public static string PageLayoutChangeScanGroupAudioCueTextDescription {
            get {
                return ResourceManager.GetString("PageLayoutChangeScanGroupAudioCueTextDescription", resourceCulture);
            }
        }
        
        public static string PageLayoutChangeScanGroupUseAudioCueRecordingDescription {
            get {
                return ResourceManager.GetString("PageLayoutChangeScanGroupUseAudioCueRecordingDescription", resourceCulture);
            }
        }
        
        public static string PageLayoutDeleteScanGroupDescription {
            get {
                return ResourceManager.GetString("PageLayoutDeleteScanGroupDescription", resourceCulture);
            }
        }
        
        public static string PageLayoutRemoveFromScanGroupDescription {
            get {
                return ResourceManager.GetString("PageLayoutRemoveFromScanGroupDescription", resourceCulture);
            }
        }
        
        public static string PageLayoutSettingsTitle {
            get {
                return ResourceManager.GetString("PageLayoutSettingsTitle", resourceCulture);
            }
        }
        
        public static string PageLayoutToggleStayInScanGroupDescription {
            get {
                return ResourceManager.GetString("PageLayoutToggleStayInScanGroupDescription", resourceCulture);
            }
        }
        
        public static string PageLinkTitle {
            get {
                return ResourceManager.GetString("PageLinkTitle", resourceCulture);
            }
        }
        
        public static string PageMessageBarVisibleChangeDescription {
            get {
                return ResourceManager.GetString("PageMessageBarVisibleChangeDescription", resourceCulture);
            }
        }
        
        public static string PageMessageBarVisibleLabel {
            get {
                return ResourceManager.GetString("PageMessageBarVisibleLabel", resourceCulture);
            }
        }
        
        public static string PageMessageBarVisibleSectionHeader {
            get {
                return ResourceManager.GetString("PageMessageBarVisibleSectionHeader", resourceCulture);
            }
        }
        
        public static string PageNameAndImageTitle {
            get {
                return ResourceManager.GetString("PageNameAndImageTitle", resourceCulture);
            }
        }
        
        public static string PageNameCellTextFieldPlaceholder {
            get {
                return ResourceManager.GetString("PageNameCellTextFieldPlaceholder", resourceCulture);
            }
        }
        
        public static string PageNameLabel {
            get {
                return ResourceManager.GetString("PageNameLabel", resourceCulture);
            }
        }
        
        public static string Pages {
            get {
                return ResourceManager.GetString("Pages", resourceCulture);
            }
        }
        
        public static string PagesDescriptionPlaceholder {
            get {
                return ResourceManager.GetString("PagesDescriptionPlaceholder", resourceCulture);
            }
        }
        
        public static string PageSet {
            get {
                return ResourceManager.GetString("PageSet", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Aphasia {
            get {
                return ResourceManager.GetString("PageSetCategory_Aphasia", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Aphasia_Description {
            get {
                return ResourceManager.GetString("PageSetCategory_Aphasia_Description", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Blank {
            get {
                return ResourceManager.GetString("PageSetCategory_Blank", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Blank_Description {
            get {
                return ResourceManager.GetString("PageSetCategory_Blank_Description", resourceCulture);
            }
        }
        
        public static string PageSetCategory_CoreFirst {
            get {
                return ResourceManager.GetString("PageSetCategory_CoreFirst", resourceCulture);
            }
        }
        
        public static string PageSetCategory_CoreFirst_Description {
            get {
                return ResourceManager.GetString("PageSetCategory_CoreFirst_Description", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Express {
            get {
                return ResourceManager.GetString("PageSetCategory_Express", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Express_Description {
            get {
                return ResourceManager.GetString("PageSetCategory_Express_Description", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Gateway {
            get {
                return ResourceManager.GetString("PageSetCategory_Gateway", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Gateway_Description {
            get {
                return ResourceManager.GetString("PageSetCategory_Gateway_Description", resourceCulture);
            }
        }
        
        public static string PageSetCategory_MotorPlanning {
            get {
                return ResourceManager.GetString("PageSetCategory_MotorPlanning", resourceCulture);
            }
        }
        
        public static string PageSetCategory_MotorPlanning_Description {
            get {
                return ResourceManager.GetString("PageSetCategory_MotorPlanning_Description", resourceCulture);
            }
        }
        
        public static string PageSetCategory_PODD {
            get {
                return ResourceManager.GetString("PageSetCategory_PODD", resourceCulture);
            }
        }
        
        public static string PageSetCategory_PODD_Description {
            get {
                return ResourceManager.GetString("PageSetCategory_PODD_Description", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Text {
            get {
                return ResourceManager.GetString("PageSetCategory_Text", resourceCulture);
            }
        }
        
        public static string PageSetCategory_Text_Description {
            get {
                return ResourceManager.GetString("PageSetCategory_Text_Description", resourceCulture);
            }
        }
        
        public static string PageSetChangeScanGroupColorOperationDescription {
            get {
                return ResourceManager.GetString("PageSetChangeScanGroupColorOperationDescription", resourceCulture);
            }
        }
        
        public static string PageSetClearScanGroupsOperationDescription {
            get {
                return ResourceManager.GetString("PageSetClearScanGroupsOperationDescription", resourceCulture);
            }
        }
        
        public static string PageSetCopyScanGroupsOperationDescription {
            get {
                return ResourceManager.GetString("PageSetCopyScanGroupsOperationDescription", resourceCulture);
            }
        }
        
        public static string PageSetDescriptionPlaceholder {
            get {
                return ResourceManager.GetString("PageSetDescriptionPlaceholder", resourceCulture);
            }
        }
        
        public static string PageSetFileTitle {
            get {
                return ResourceManager.GetString("PageSetFileTitle", resourceCulture);
            }
        }
        
        public static string PageSetGridSizeAddNewLabel {
            get {
                return ResourceManager.GetString("PageSetGridSizeAddNewLabel", resourceCulture);
            }
        }
        
        public static string PageSetGridSizeAddPreferred {
            get {
                return ResourceManager.GetString("PageSetGridSizeAddPreferred", resourceCulture);
            }
        }
        
        public static string PageSetGridSizeAddPreferredSizeOperationDescription {
            get {
                return ResourceManager.GetString("PageSetGridSizeAddPreferredSizeOperationDescription", resourceCulture);
            }
        }
        
        public static string PageSetGridSizesNoneChosen {
            get {
                return ResourceManager.GetString("PageSetGridSizesNoneChosen", resourceCulture);
            }
        }
        
        public static string PageSetManualsTitle {
            get {
                return ResourceManager.GetString("PageSetManualsTitle", resourceCulture);
            }
        }
        
        public static string PageSetProductActivationKeyInfoFormat {
            get {
                return ResourceManager.GetString("PageSetProductActivationKeyInfoFormat", resourceCulture);
            }
        }
        
        public static string PageSetProductPurchaseInfoFormat {
            get {
                return ResourceManager.GetString("PageSetProductPurchaseInfoFormat", resourceCulture);
            }
        }
        
        public static string PageSets {
            get {
                return ResourceManager.GetString("PageSets", resourceCulture);
            }
        }
        
        public static string PageSetScanGroupsTitle {
            get {
                return ResourceManager.GetString("PageSetScanGroupsTitle", resourceCulture);
            }
        }
        
        public static string PageSetScanGroupType_MessageBar {
            get {
                return ResourceManager.GetString("PageSetScanGroupType_MessageBar", resourceCulture);
            }
        }
        
        public static string PageSetScanGroupType_Page {
            get {
                return ResourceManager.GetString("PageSetScanGroupType_Page", resourceCulture);
            }
        }
        
        public static string PageSetScanGroupType_Toolbar {
            get {
                return ResourceManager.GetString("PageSetScanGroupType_Toolbar", resourceCulture);
            }
        }
        
        public static string PageSetSettingsCategory_About {
            get {
                return ResourceManager.GetString("PageSetSettingsCategory_About", resourceCulture);
            }
        }
        
        public static string PageSetSettingsCategory_AdaptiveButtons {
            get {
                return ResourceManager.GetString("PageSetSettingsCategory_AdaptiveButtons", resourceCulture);
            }
        }
        
        public static string PageSetSettingsCategory_GridSize {
            get {
                return ResourceManager.GetString("PageSetSettingsCategory_GridSize", resourceCulture);
            }
        }
        
        public static string PageSetSettingsCategory_PageSet {
            get {
                return ResourceManager.GetString("PageSetSettingsCategory_PageSet", resourceCulture);
            }
        }
        
        public static string PageSetSettingsCategory_Preferences {
            get {
                return ResourceManager.GetString("PageSetSettingsCategory_Preferences", resourceCulture);
            }
        }
        
        public static string PageSetSettingsCategory_Style {
            get {
                return ResourceManager.GetString("PageSetSettingsCategory_Style", resourceCulture);
            }
        }
        
        public static string PageSetShareToSelfError {
            get {
                return ResourceManager.GetString("PageSetShareToSelfError", resourceCulture);
            }
        }
        
        public static string PageSetSource_File {
            get {
                return ResourceManager.GetString("PageSetSource_File", resourceCulture);
            }
        }
        
        public static string PageSetSource_Preinstalled {
            get {
                return ResourceManager.GetString("PageSetSource_Preinstalled", resourceCulture);
            }
        }
        
        public static string PageSetSource_User {
            get {
                return ResourceManager.GetString("PageSetSource_User", resourceCulture);
            }
        }
        
        public static string PageSetStyleLink {
            get {
                return ResourceManager.GetString("PageSetStyleLink", resourceCulture);
            }
        }
        
        public static string PageSetSyncNonOwnerDownloadShareInfoFormat {
            get {
                return ResourceManager.GetString("PageSetSyncNonOwnerDownloadShareInfoFormat", resourceCulture);
            }
        }
        
        public static string PageSetSyncNonOwnerShareInfoFormat {
            get {
                return ResourceManager.GetString("PageSetSyncNonOwnerShareInfoFormat", resourceCulture);
            }
        }
        
        public static string PageSetSyncOwnerInfo {
            get {
                return ResourceManager.GetString("PageSetSyncOwnerInfo", resourceCulture);
            }
        }
    }
}
