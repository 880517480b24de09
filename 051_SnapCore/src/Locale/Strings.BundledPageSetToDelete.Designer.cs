namespace Snap.Core.Locale {
    public partial class Strings {
        
        public static string BundledPageSet_Turkish {
            get {
                return ResourceManager.GetString("BundledPageSet_Turkish", resourceCulture);
            }
        }
        
        public static string Button {
            get {
                return ResourceManager.GetString("Button", resourceCulture);
            }
        }
        
        public static string ButtonBackgroundColorTitle {
            get {
                return ResourceManager.GetString("ButtonBackgroundColorTitle", resourceCulture);
            }
        }
        
        public static string ButtonBackgroundTitle {
            get {
                return ResourceManager.GetString("ButtonBackgroundTitle", resourceCulture);
            }
        }
        
        public static string ButtonBorderColorAndThicknessChangeDescription {
            get {
                return ResourceManager.GetString("ButtonBorderColorAndThicknessChangeDescription", resourceCulture);
            }
        }
        
        public static string ButtonBorderColorChangeDescription {
            get {
                return ResourceManager.GetString("ButtonBorderColorChangeDescription", resourceCulture);
            }
        }
        
        public static string ButtonBorderTitle {
            get {
                return ResourceManager.GetString("ButtonBorderTitle", resourceCulture);
            }
        }
        
        public static string ButtonBoundaryFeedbackSound {
            get {
                return ResourceManager.GetString("ButtonBoundaryFeedbackSound", resourceCulture);
            }
        }
        
        public static string ButtonContentTagChangeDescription {
            get {
                return ResourceManager.GetString("ButtonContentTagChangeDescription", resourceCulture);
            }
        }
        
        public static string ButtonContentTitleLabel {
            get {
                return ResourceManager.GetString("ButtonContentTitleLabel", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Grammar {
            get {
                return ResourceManager.GetString("ButtonContentType_Grammar", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Grammar_Description {
            get {
                return ResourceManager.GetString("ButtonContentType_Grammar_Description", resourceCulture);
            }
        }
        
        public static string ButtonContentType_ImpliedSubject {
            get {
                return ResourceManager.GetString("ButtonContentType_ImpliedSubject", resourceCulture);
            }
        }
        
        public static string ButtonContentType_ImpliedSubject_Description {
            get {
                return ResourceManager.GetString("ButtonContentType_ImpliedSubject_Description", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Inflector {
            get {
                return ResourceManager.GetString("ButtonContentType_Inflector", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Inflector_Description {
            get {
                return ResourceManager.GetString("ButtonContentType_Inflector_Description", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Keyboard {
            get {
                return ResourceManager.GetString("ButtonContentType_Keyboard", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Keyboard_Description {
            get {
                return ResourceManager.GetString("ButtonContentType_Keyboard_Description", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Predictor {
            get {
                return ResourceManager.GetString("ButtonContentType_Predictor", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Predictor_Description {
            get {
                return ResourceManager.GetString("ButtonContentType_Predictor_Description", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Regular {
            get {
                return ResourceManager.GetString("ButtonContentType_Regular", resourceCulture);
            }
        }
        
        public static string ButtonContentType_Regular_Description {
            get {
                return ResourceManager.GetString("ButtonContentType_Regular_Description", resourceCulture);
            }
        }
        
        public static string ButtonDescription {
            get {
                return ResourceManager.GetString("ButtonDescription", resourceCulture);
            }
        }
        
        public static string ButtonEditorCategory_AccessMethod {
            get {
                return ResourceManager.GetString("ButtonEditorCategory_AccessMethod", resourceCulture);
            }
        }
        
        public static string ButtonEditorCategory_Action {
            get {
                return ResourceManager.GetString("ButtonEditorCategory_Action", resourceCulture);
            }
        }
        
        public static string ButtonEditorCategory_Content {
            get {
                return ResourceManager.GetString("ButtonEditorCategory_Content", resourceCulture);
            }
        }
        
        public static string ButtonEditorCategory_Link {
            get {
                return ResourceManager.GetString("ButtonEditorCategory_Link", resourceCulture);
            }
        }
        
        public static string ButtonEditorCategory_PowerUser {
            get {
                return ResourceManager.GetString("ButtonEditorCategory_PowerUser", resourceCulture);
            }
        }
        
        public static string ButtonEditorCategory_Preferences {
            get {
                return ResourceManager.GetString("ButtonEditorCategory_Preferences", resourceCulture);
            }
        }
        
        public static string ButtonEditorCategory_Style {
            get {
                return ResourceManager.GetString("ButtonEditorCategory_Style", resourceCulture);
            }
        }
        
        public static string ButtonFontChangedDescription {
            get {
                return ResourceManager.GetString("ButtonFontChangedDescription", resourceCulture);
            }
        }
        
        public static string ButtonFontSizeChangedDescription {
            get {
                return ResourceManager.GetString("ButtonFontSizeChangedDescription", resourceCulture);
            }
        }
        
        public static string ButtonLabelFontTitle {
            get {
                return ResourceManager.GetString("ButtonLabelFontTitle", resourceCulture);
            }
        }
        
        public static string ButtonLabelsTitle {
            get {
                return ResourceManager.GetString("ButtonLabelsTitle", resourceCulture);
            }
        }
        
        public static string ButtonLabelTitle {
            get {
                return ResourceManager.GetString("ButtonLabelTitle", resourceCulture);
            }
        }
        
        public static string ButtonLanguageSettingTitle {
            get {
                return ResourceManager.GetString("ButtonLanguageSettingTitle", resourceCulture);
            }
        }
        
        public static string ButtonLayoutsTitle {
            get {
                return ResourceManager.GetString("ButtonLayoutsTitle", resourceCulture);
            }
        }
        
        public static string ButtonLayoutTitle {
            get {
                return ResourceManager.GetString("ButtonLayoutTitle", resourceCulture);
            }
        }
        
        public static string ButtonLinkIndicatorStyle_CornerTab {
            get {
                return ResourceManager.GetString("ButtonLinkIndicatorStyle_CornerTab", resourceCulture);
            }
        }
        
        public static string ButtonLinkIndicatorStyle_Folder {
            get {
                return ResourceManager.GetString("ButtonLinkIndicatorStyle_Folder", resourceCulture);
            }
        }
        
        public static string ButtonLinkIndicatorStyle_Icon {
            get {
                return ResourceManager.GetString("ButtonLinkIndicatorStyle_Icon", resourceCulture);
            }
        }
        
        public static string ButtonLinkIndicatorStyle_None {
            get {
                return ResourceManager.GetString("ButtonLinkIndicatorStyle_None", resourceCulture);
            }
        }
        
        public static string ButtonLinkVisualization {
            get {
                return ResourceManager.GetString("ButtonLinkVisualization", resourceCulture);
            }
        }
        
        public static string ButtonMessageAction_Automatic {
            get {
                return ResourceManager.GetString("ButtonMessageAction_Automatic", resourceCulture);
            }
        }
        
        public static string ButtonMessageAction_Speak {
            get {
                return ResourceManager.GetString("ButtonMessageAction_Speak", resourceCulture);
            }
        }
        
        public static string Buttons {
            get {
                return ResourceManager.GetString("Buttons", resourceCulture);
            }
        }
        
        public static string ButtonSearchPlaceholderText {
            get {
                return ResourceManager.GetString("ButtonSearchPlaceholderText", resourceCulture);
            }
        }
        
        public static string ButtonSearchSettingsTitle {
            get {
                return ResourceManager.GetString("ButtonSearchSettingsTitle", resourceCulture);
            }
        }
        
        public static string ButtonSearchSettingsWarning {
            get {
                return ResourceManager.GetString("ButtonSearchSettingsWarning", resourceCulture);
            }
        }
        
        public static string ButtonsSectionTitle {
            get {
                return ResourceManager.GetString("ButtonsSectionTitle", resourceCulture);
            }
        }
        
        public static string ButtonType {
            get {
                return ResourceManager.GetString("ButtonType", resourceCulture);
            }
        }
        
        public static string ButtonTypeConflictedInfo {
            get {
                return ResourceManager.GetString("ButtonTypeConflictedInfo", resourceCulture);
            }
        }
        
        public static string ButtonUsageCounts {
            get {
                return ResourceManager.GetString("ButtonUsageCounts", resourceCulture);
            }
        }
        
        public static string ButtonVisibilityChangeDescription {
            get {
                return ResourceManager.GetString("ButtonVisibilityChangeDescription", resourceCulture);
            }
        }
        
        public static string ButtonVisibilityLabel {
            get {
                return ResourceManager.GetString("ButtonVisibilityLabel", resourceCulture);
            }
        }
        
        public static string Buy {
            get {
                return ResourceManager.GetString("Buy", resourceCulture);
            }
        }
        
        public static string CadetBlue {
            get {
                return ResourceManager.GetString("CadetBlue", resourceCulture);
            }
        }
        
        public static string CalibrateTitle {
            get {
                return ResourceManager.GetString("CalibrateTitle", resourceCulture);
            }
        }
        
        public static string CalibrationConfirmationPrompt {
            get {
                return ResourceManager.GetString("CalibrationConfirmationPrompt", resourceCulture);
            }
        }
        
        public static string CalibrationFailure {
            get {
                return ResourceManager.GetString("CalibrationFailure", resourceCulture);
            }
        }
        
        public static string CalibrationPopDot {
            get {
                return ResourceManager.GetString("CalibrationPopDot", resourceCulture);
            }
        }
        
        public static string CalibrationSuccess {
            get {
                return ResourceManager.GetString("CalibrationSuccess", resourceCulture);
            }
        }
        
        public static string CameraPermissionDialogDeniediOS {
            get {
                return ResourceManager.GetString("CameraPermissionDialogDeniediOS", resourceCulture);
            }
        }
        
        public static string CameraPermissionDialogDeniedWin {
            get {
                return ResourceManager.GetString("CameraPermissionDialogDeniedWin", resourceCulture);
            }
        }
        
        public static string CameraPermissionDialogTitle {
            get {
                return ResourceManager.GetString("CameraPermissionDialogTitle", resourceCulture);
            }
        }
        
        public static string CancelTimerCue {
            get {
                return ResourceManager.GetString("CancelTimerCue", resourceCulture);
            }
        }
        
        public static string CancelVisitCmdDescKey {
            get {
                return ResourceManager.GetString("CancelVisitCmdDescKey", resourceCulture);
            }
        }
        
        public static string CancelVisitCmdNameKey {
            get {
                return ResourceManager.GetString("CancelVisitCmdNameKey", resourceCulture);
            }
        }
        
        public static string Carrot {
            get {
                return ResourceManager.GetString("Carrot", resourceCulture);
            }
        }
        
        public static string ChangeAccessMethodCmdDescKey {
            get {
                return ResourceManager.GetString("ChangeAccessMethodCmdDescKey", resourceCulture);
            }
        }
        
        public static string ChangeAccessMethodCmdNameKey {
            get {
                return ResourceManager.GetString("ChangeAccessMethodCmdNameKey", resourceCulture);
            }
        }
        
        public static string ChangeAccessMethodCommandDescriptionFormat {
            get {
                return ResourceManager.GetString("ChangeAccessMethodCommandDescriptionFormat", resourceCulture);
            }
        }
        
        public static string ChangeAccessMethodToFormat {
            get {
                return ResourceManager.GetString("ChangeAccessMethodToFormat", resourceCulture);
            }
        }
        
        public static string ChangeActionsOperationDescription {
            get {
                return ResourceManager.GetString("ChangeActionsOperationDescription", resourceCulture);
            }
        }
        
        public static string ChangeButtonLanguageDescription {
            get {
                return ResourceManager.GetString("ChangeButtonLanguageDescription", resourceCulture);
            }
        }
        
        public static string ChangeLanguage {
            get {
                return ResourceManager.GetString("ChangeLanguage", resourceCulture);
            }
        }
        
        public static string ChangeTitle {
            get {
                return ResourceManager.GetString("ChangeTitle", resourceCulture);
            }
        }
        
        public static string Charcoal {
            get {
                return ResourceManager.GetString("Charcoal", resourceCulture);
            }
        }
        
        public static string ChatModeOff {
            get {
                return ResourceManager.GetString("ChatModeOff", resourceCulture);
            }
        }
        
        public static string ChatModeOn {
            get {
                return ResourceManager.GetString("ChatModeOn", resourceCulture);
            }
        }
        
        public static string ChatTurnOff {
            get {
                return ResourceManager.GetString("ChatTurnOff", resourceCulture);
            }
        }
        
        public static string ChatTurnOn {
            get {
                return ResourceManager.GetString("ChatTurnOn", resourceCulture);
            }
        }
        
        public static string CheckingName {
            get {
                return ResourceManager.GetString("CheckingName", resourceCulture);
            }
        }
        
        public static string CheckpointPrompt {
            get {
                return ResourceManager.GetString("CheckpointPrompt", resourceCulture);
            }
        }
        
        public static string ChooseBackupAccountTitle {
            get {
                return ResourceManager.GetString("ChooseBackupAccountTitle", resourceCulture);
            }
        }
        
        public static string ClaimOption {
            get {
                return ResourceManager.GetString("ClaimOption", resourceCulture);
            }
        }
        
        public static string ClaimOptionDescription {
            get {
                return ResourceManager.GetString("ClaimOptionDescription", resourceCulture);
            }
        }
        
        public static string ClaimOptionSubTitle {
            get {
                return ResourceManager.GetString("ClaimOptionSubTitle", resourceCulture);
            }
        }
        
        public static string ClaimVersionTitle {
            get {
                return ResourceManager.GetString("ClaimVersionTitle", resourceCulture);
            }
        }
        
        public static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        public static string ClearBuiltinCommandsText {
            get {
                return ResourceManager.GetString("ClearBuiltinCommandsText", resourceCulture);
            }
        }
        
        public static string ClearBuiltinCommandsTitle {
            get {
                return ResourceManager.GetString("ClearBuiltinCommandsTitle", resourceCulture);
            }
        }
        
        public static string ClearMessageBarButtonLabel {
            get {
                return ResourceManager.GetString("ClearMessageBarButtonLabel", resourceCulture);
            }
        }
        
        public static string ClearMessageWindowCmdDescKey {
            get {
                return ResourceManager.GetString("ClearMessageWindowCmdDescKey", resourceCulture);
            }
        }
        
        public static string ClearMessageWindowCmdNameKey {
            get {
                return ResourceManager.GetString("ClearMessageWindowCmdNameKey", resourceCulture);
            }
        }
        
        public static string ClearMessageWindowOnInsertAfterSpeakingTitle {
            get {
                return ResourceManager.GetString("ClearMessageWindowOnInsertAfterSpeakingTitle", resourceCulture);
            }
        }
        
        public static string ClearTitle {
            get {
                return ResourceManager.GetString("ClearTitle", resourceCulture);
            }
        }
        
        public static string ClickHereToFillOutFormat {
            get {
                return ResourceManager.GetString("ClickHereToFillOutFormat", resourceCulture);
            }
        }
        
        public static string ClipVideoTitle {
            get {
                return ResourceManager.GetString("ClipVideoTitle", resourceCulture);
            }
        }
        
        public static string CloseCue {
            get {
                return ResourceManager.GetString("CloseCue", resourceCulture);
            }
        }
        
        public static string CodecMessage {
            get {
                return ResourceManager.GetString("CodecMessage", resourceCulture);
            }
        }
        
        public static string ColorCurrentTitle {
            get {
                return ResourceManager.GetString("ColorCurrentTitle", resourceCulture);
            }
        }
        
        public static string ColorRecentTitle {
            get {
                return ResourceManager.GetString("ColorRecentTitle", resourceCulture);
            }
        }
        
        public static string ColorReplacementFeedbackDescription {
            get {
                return ResourceManager.GetString("ColorReplacementFeedbackDescription", resourceCulture);
            }
        }
        
        public static string ColorReplacementFeedbackDescriptionTrail {
            get {
                return ResourceManager.GetString("ColorReplacementFeedbackDescriptionTrail", resourceCulture);
            }
        }
        
        public static string ColorTitle {
            get {
                return ResourceManager.GetString("ColorTitle", resourceCulture);
            }
        }
        
        public static string Columns {
            get {
                return ResourceManager.GetString("Columns", resourceCulture);
            }
        }
        
        public static string ColumnsHeader {
            get {
                return ResourceManager.GetString("ColumnsHeader", resourceCulture);
            }
        }
        
        public static string CommandLineArgumentsTitle {
            get {
                return ResourceManager.GetString("CommandLineArgumentsTitle", resourceCulture);
            }
        }
        
        public static string CommunicatorNotAvailable {
            get {
                return ResourceManager.GetString("CommunicatorNotAvailable", resourceCulture);
            }
        }
        
        public static string CompactTitle {
            get {
                return ResourceManager.GetString("CompactTitle", resourceCulture);
            }
        }
        
        public static string ComputerControlNotAvailable {
            get {
                return ResourceManager.GetString("ComputerControlNotAvailable", resourceCulture);
            }
        }
        
        public static string ConditionalNavigationCmdDescKey {
            get {
                return ResourceManager.GetString("ConditionalNavigationCmdDescKey", resourceCulture);
            }
        }
        
        public static string ConditionalNavigationCmdNameKey {
            get {
                return ResourceManager.GetString("ConditionalNavigationCmdNameKey", resourceCulture);
            }
        }
        
        public static string ConfirmPassword {
            get {
                return ResourceManager.GetString("ConfirmPassword", resourceCulture);
            }
        }
        
        public static string ConflictedActionDesc {
            get {
                return ResourceManager.GetString("ConflictedActionDesc", resourceCulture);
            }
        }
        
        public static string ConflictedLanguageModel {
            get {
                return ResourceManager.GetString("ConflictedLanguageModel", resourceCulture);
            }
        }
        
        public static string ConflictedValue {
            get {
                return ResourceManager.GetString("ConflictedValue", resourceCulture);
            }
        }
        
        public static string ConflictingActions {
            get {
                return ResourceManager.GetString("ConflictingActions", resourceCulture);
            }
        }
        
        public static string ConflictingActionsCmdNameKey {
            get {
                return ResourceManager.GetString("ConflictingActionsCmdNameKey", resourceCulture);
            }
        }
        
        public static string Connecting {
            get {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }
        
        public static string ConnectMultipleTapsLong {
            get {
                return ResourceManager.GetString("ConnectMultipleTapsLong", resourceCulture);
            }
        }
        
        public static string ConnectMultipleTapsTitle {
            get {
                return ResourceManager.GetString("ConnectMultipleTapsTitle", resourceCulture);
            }
        }
        
        public static string ConnectToGoogleText {
            get {
                return ResourceManager.GetString("ConnectToGoogleText", resourceCulture);
            }
        }
        
        public static string ConnectToGoogleWarning {
            get {
                return ResourceManager.GetString("ConnectToGoogleWarning", resourceCulture);
            }
        }
        
        public static string ContentDeveloperSettings {
            get {
                return ResourceManager.GetString("ContentDeveloperSettings", resourceCulture);
            }
        }
        
        public static string ContentDeveloperSettingsTitle {
            get {
                return ResourceManager.GetString("ContentDeveloperSettingsTitle", resourceCulture);
            }
        }
        
        public static string ContentHeader_Image {
            get {
                return ResourceManager.GetString("ContentHeader_Image", resourceCulture);
            }
        }
        
        public static string ContentHeader_Text {
            get {
                return ResourceManager.GetString("ContentHeader_Text", resourceCulture);
            }
        }
        
        public static string ContentHeader_Type {
            get {
                return ResourceManager.GetString("ContentHeader_Type", resourceCulture);
            }
        }
        
        public static string ContentLabel_AudioCue {
            get {
                return ResourceManager.GetString("ContentLabel_AudioCue", resourceCulture);
            }
        }
        
        public static string ContentLabel_InflectGrammarButtonsLabel {
            get {
                return ResourceManager.GetString("ContentLabel_InflectGrammarButtonsLabel", resourceCulture);
            }
        }
        
        public static string ContentLabel_InflectorHeadingLabel {
            get {
                return ResourceManager.GetString("ContentLabel_InflectorHeadingLabel", resourceCulture);
            }
        }
        
        public static string ContentLabel_Label {
            get {
                return ResourceManager.GetString("ContentLabel_Label", resourceCulture);
            }
        }
        
        public static string ContentLabel_LabelAndImage {
            get {
                return ResourceManager.GetString("ContentLabel_LabelAndImage", resourceCulture);
            }
        }
        
        public static string ContentLabel_Message {
            get {
                return ResourceManager.GetString("ContentLabel_Message", resourceCulture);
            }
        }
        
        public static string ContentLabel_ShowInflectionLabel {
            get {
                return ResourceManager.GetString("ContentLabel_ShowInflectionLabel", resourceCulture);
            }
        }
        
        public static string ContentReleaseNotes {
            get {
                return ResourceManager.GetString("ContentReleaseNotes", resourceCulture);
            }
        }
        
        public static string ContentTypePickerTitle {
            get {
                return ResourceManager.GetString("ContentTypePickerTitle", resourceCulture);
            }
        }
        
        public static string CopyingFilesFromPreviousInstallation {
            get {
                return ResourceManager.GetString("CopyingFilesFromPreviousInstallation", resourceCulture);
            }
        }
        
        public static string CopyMessageWindowToButtonChangeDescription {
            get {
                return ResourceManager.GetString("CopyMessageWindowToButtonChangeDescription", resourceCulture);
            }
        }
        
        public static string CopyMessageWindowToButtonCmdDescKey2 {
            get {
                return ResourceManager.GetString("CopyMessageWindowToButtonCmdDescKey2", resourceCulture);
            }
        }
        
        public static string CopyMessageWindowToButtonCmdNameKey {
            get {
                return ResourceManager.GetString("CopyMessageWindowToButtonCmdNameKey", resourceCulture);
            }
        }
        
        public static string CopyMessageWindowToButtonParametersDescriptionFormat {
            get {
                return ResourceManager.GetString("CopyMessageWindowToButtonParametersDescriptionFormat", resourceCulture);
            }
        }
        
        public static string CopyMessageWindowToClipboardCmdDescKey2 {
            get {
                return ResourceManager.GetString("CopyMessageWindowToClipboardCmdDescKey2", resourceCulture);
            }
        }
        
        public static string CopyMessageWindowToClipboardCmdNameKey2 {
            get {
                return ResourceManager.GetString("CopyMessageWindowToClipboardCmdNameKey2", resourceCulture);
            }
        }
        
        public static string CopyPageTitle {
            get {
                return ResourceManager.GetString("CopyPageTitle", resourceCulture);
            }
        }
        
        public static string CopyTitle {
            get {
                return ResourceManager.GetString("CopyTitle", resourceCulture);
            }
        }
        
        public static string CopyToActionsOption {
            get {
                return ResourceManager.GetString("CopyToActionsOption", resourceCulture);
            }
        }
        
        public static string CopyToActionsOption_Add {
            get {
                return ResourceManager.GetString("CopyToActionsOption_Add", resourceCulture);
            }
        }
        
        public static string CopyToActionsOption_Replace {
            get {
                return ResourceManager.GetString("CopyToActionsOption_Replace", resourceCulture);
            }
        }
        
        public static string CopyToButton {
            get {
                return ResourceManager.GetString("CopyToButton", resourceCulture);
            }
        }
        
        public static string CopyToClipboard {
            get {
                return ResourceManager.GetString("CopyToClipboard", resourceCulture);
            }
        }
        
        public static string CopyToCopiedInstructions {
            get {
                return ResourceManager.GetString("CopyToCopiedInstructions", resourceCulture);
            }
        }
        
        public static string CopyToReadyInstructions {
            get {
                return ResourceManager.GetString("CopyToReadyInstructions", resourceCulture);
            }
        }
        
        public static string Coral {
            get {
                return ResourceManager.GetString("Coral", resourceCulture);
            }
        }
        
        public static string CornerTabColor {
            get {
                return ResourceManager.GetString("CornerTabColor", resourceCulture);
            }
        }
        
        public static string CottonCandy {
            get {
                return ResourceManager.GetString("CottonCandy", resourceCulture);
            }
        }
        
        public static string CounterfeitPurchaseReceipt {
            get {
                return ResourceManager.GetString("CounterfeitPurchaseReceipt", resourceCulture);
            }
        }
        
        public static string Cream {
            get {
                return ResourceManager.GetString("Cream", resourceCulture);
            }
        }
        
        public static string Create {
            get {
                return ResourceManager.GetString("Create", resourceCulture);
            }
        }
        
        public static string CreateAccountTitle {
            get {
                return ResourceManager.GetString("CreateAccountTitle", resourceCulture);
            }
        }
        
        public static string CreateACopy {
            get {
                return ResourceManager.GetString("CreateACopy", resourceCulture);
            }
        }
        
        public static string CreatePageSet {
            get {
                return ResourceManager.GetString("CreatePageSet", resourceCulture);
            }
        }
        
        public static string CreatePasscodeTitle {
            get {
                return ResourceManager.GetString("CreatePasscodeTitle", resourceCulture);
            }
        }
        
        public static string CreateScanGroupInstruction {
            get {
                return ResourceManager.GetString("CreateScanGroupInstruction", resourceCulture);
            }
        }
        
        public static string CreatingUser {
            get {
                return ResourceManager.GetString("CreatingUser", resourceCulture);
            }
        }
        
        public static string Crimson {
            get {
                return ResourceManager.GetString("Crimson", resourceCulture);
            }
        }
        
        public static string CurrentColorTitle {
            get {
                return ResourceManager.GetString("CurrentColorTitle", resourceCulture);
            }
        }
        
        public static string CurrentMyTobiiPeltemexAccountTag {
            get {
                return ResourceManager.GetString("CurrentMyTobiiPeltemexAccountTag", resourceCulture);
            }
        }
        
        public static string Custom {
            get {
                return ResourceManager.GetString("Custom", resourceCulture);
            }
        }
        
        public static string CustomColorDialogTitle {
            get {
                return ResourceManager.GetString("CustomColorDialogTitle", resourceCulture);
            }
        }
        
        public static string CustomColorsTitle {
            get {
                return ResourceManager.GetString("CustomColorsTitle", resourceCulture);
            }
        }
        
        public static string CustomDimension {
            get {
                return ResourceManager.GetString("CustomDimension", resourceCulture);
            }
        }
        
        public static string CustomThicknessLabel {
            get {
                return ResourceManager.GetString("CustomThicknessLabel", resourceCulture);
            }
        }
        
        public static string CustomTimeTitle {
            get {
                return ResourceManager.GetString("CustomTimeTitle", resourceCulture);
            }
        }
        
        public static string CutMessageWindowTextCmdDescKey {
            get {
                return ResourceManager.GetString("CutMessageWindowTextCmdDescKey", resourceCulture);
            }
        }
        
        public static string CutMessageWindowTextCmdNameKey {
            get {
                return ResourceManager.GetString("CutMessageWindowTextCmdNameKey", resourceCulture);
            }
        }
        
        public static string Cyan {
            get {
                return ResourceManager.GetString("Cyan", resourceCulture);
            }
        }
        
        public static string DanishAttribution {
            get {
                return ResourceManager.GetString("DanishAttribution", resourceCulture);
            }
        }
        
        public static string DarkBrown {
            get {
                return ResourceManager.GetString("DarkBrown", resourceCulture);
            }
        }
        
        public static string DarkCyan {
            get {
                return ResourceManager.GetString("DarkCyan", resourceCulture);
            }
        }
        
        public static string DarkGreen {
            get {
                return ResourceManager.GetString("DarkGreen", resourceCulture);
            }
        }
        
        public static string DarkKhaki {
            get {
                return ResourceManager.GetString("DarkKhaki", resourceCulture);
            }
        }
        
        public static string DarkOlive {
            get {
                return ResourceManager.GetString("DarkOlive", resourceCulture);
            }
        }
        
        public static string DarkOrange {
            get {
                return ResourceManager.GetString("DarkOrange", resourceCulture);
            }
        }
        
        public static string DarkPurple {
            get {
                return ResourceManager.GetString("DarkPurple", resourceCulture);
            }
        }
        
        public static string DarkTeal {
            get {
                return ResourceManager.GetString("DarkTeal", resourceCulture);
            }
        }
        
        public static string DashboardCue {
            get {
                return ResourceManager.GetString("DashboardCue", resourceCulture);
            }
        }
        
        public static string DataTrackingLoginDescription {
            get {
                return ResourceManager.GetString("DataTrackingLoginDescription", resourceCulture);
            }
        }
        
        public static string DataTrackingMoreVisualizationsDescription_Part1 {
            get {
                return ResourceManager.GetString("DataTrackingMoreVisualizationsDescription_Part1", resourceCulture);
            }
        }
        
        public static string DataTrackingMoreVisualizationsDescription_Part2 {
            get {
                return ResourceManager.GetString("DataTrackingMoreVisualizationsDescription_Part2", resourceCulture);
            }
        }
        
        public static string DataTrackingPrivacyPolicyUri {
            get {
                return ResourceManager.GetString("DataTrackingPrivacyPolicyUri", resourceCulture);
            }
        }
        
        public static string DataTrackingTitle {
            get {
                return ResourceManager.GetString("DataTrackingTitle", resourceCulture);
            }
        }
        
        public static string DaysTitle {
            get {
                return ResourceManager.GetString("DaysTitle", resourceCulture);
            }
        }
        
        public static string DayTitle {
            get {
                return ResourceManager.GetString("DayTitle", resourceCulture);
            }
        }
        
        public static string DeactivateKeyTitle {
            get {
                return ResourceManager.GetString("DeactivateKeyTitle", resourceCulture);
            }
        }
        
        public static string DeactivateKeyWarning {
            get {
                return ResourceManager.GetString("DeactivateKeyWarning", resourceCulture);
            }
        }
        
        public static string DebugCmdDescKey {
            get {
                return ResourceManager.GetString("DebugCmdDescKey", resourceCulture);
            }
        }
        
        public static string DebugCmdNameKey {
            get {
                return ResourceManager.GetString("DebugCmdNameKey", resourceCulture);
            }
        }
        
        public static string DebugCmdParamMessageDescKey {
            get {
                return ResourceManager.GetString("DebugCmdParamMessageDescKey", resourceCulture);
            }
        }
        
        public static string DebugCmdParamMessageNameKey {
            get {
                return ResourceManager.GetString("DebugCmdParamMessageNameKey", resourceCulture);
            }
        }
        
        public static string Decline {
            get {
                return ResourceManager.GetString("Decline", resourceCulture);
            }
        }
        
        public static string DefaultAudioDevice {
            get {
                return ResourceManager.GetString("DefaultAudioDevice", resourceCulture);
            }
        }
        
        public static string DefaultBackgrounds {
            get {
                return ResourceManager.GetString("DefaultBackgrounds", resourceCulture);
            }
        }
        
        public static string DefaultVoicePreviewTextFormat {
            get {
                return ResourceManager.GetString("DefaultVoicePreviewTextFormat", resourceCulture);
            }
        }
        
        public static string DefaultWithParens {
            get {
                return ResourceManager.GetString("DefaultWithParens", resourceCulture);
            }
        }
        
        public static string DelayTime {
            get {
                return ResourceManager.GetString("DelayTime", resourceCulture);
            }
        }
        
        public static string DeleteColorConfirmationTitle {
            get {
                return ResourceManager.GetString("DeleteColorConfirmationTitle", resourceCulture);
            }
        }
        
        public static string DeleteColorPrompt {
            get {
                return ResourceManager.GetString("DeleteColorPrompt", resourceCulture);
            }
        }
        
        public static string DeleteGridSizeConfirmationMessageFormat {
            get {
                return ResourceManager.GetString("DeleteGridSizeConfirmationMessageFormat", resourceCulture);
            }
        }
        
        public static string DeleteGridSizeTitle {
            get {
                return ResourceManager.GetString("DeleteGridSizeTitle", resourceCulture);
            }
        }
        
        public static string DeleteLinksTitle {
            get {
                return ResourceManager.GetString("DeleteLinksTitle", resourceCulture);
            }
        }
        
        public static string DeleteLinkTitle {
            get {
                return ResourceManager.GetString("DeleteLinkTitle", resourceCulture);
            }
        }
        
        public static string DeleteMessageBarButtonLabel {
            get {
                return ResourceManager.GetString("DeleteMessageBarButtonLabel", resourceCulture);
            }
        }
        
        public static string DeletePageConfirmationFormat {
            get {
                return ResourceManager.GetString("DeletePageConfirmationFormat", resourceCulture);
            }
        }
    }
}
