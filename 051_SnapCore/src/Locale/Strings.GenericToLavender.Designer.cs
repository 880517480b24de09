namespace Snap.Core.Locale {
    public partial class Strings {
        
        public static string GenericWarning {
            get {
                return ResourceManager.GetString("GenericWarning", resourceCulture);
            }
        }
        
        public static string GenericYes {
            get {
                return ResourceManager.GetString("GenericYes", resourceCulture);
            }
        }
        
        public static string Generic_NameValidationResult_AlreadyExists {
            get {
                return ResourceManager.GetString("Generic_NameValidationResult_AlreadyExists", resourceCulture);
            }
        }
        
        public static string Generic_NameValidationResult_InvalidCharacters {
            get {
                return ResourceManager.GetString("Generic_NameValidationResult_InvalidCharacters", resourceCulture);
            }
        }
        
        public static string Generic_NameValidationResult_MaxLengthExceeded {
            get {
                return ResourceManager.GetString("Generic_NameValidationResult_MaxLengthExceeded", resourceCulture);
            }
        }
        
        public static string Generic_NameValidationResult_NullOrEmpty {
            get {
                return ResourceManager.GetString("Generic_NameValidationResult_NullOrEmpty", resourceCulture);
            }
        }
        
        public static string Generic_NameValidationResult_SystemReserved {
            get {
                return ResourceManager.GetString("Generic_NameValidationResult_SystemReserved", resourceCulture);
            }
        }
        
        public static string GhostButtonLabel {
            get {
                return ResourceManager.GetString("GhostButtonLabel", resourceCulture);
            }
        }
        
        public static string Ginger {
            get {
                return ResourceManager.GetString("Ginger", resourceCulture);
            }
        }
        
        public static string Glacier {
            get {
                return ResourceManager.GetString("Glacier", resourceCulture);
            }
        }
        
        public static string GlobalVisibility {
            get {
                return ResourceManager.GetString("GlobalVisibility", resourceCulture);
            }
        }
        
        public static string GoBackCmdDescKey {
            get {
                return ResourceManager.GetString("GoBackCmdDescKey", resourceCulture);
            }
        }
        
        public static string GoBackCmdNameKey {
            get {
                return ResourceManager.GetString("GoBackCmdNameKey", resourceCulture);
            }
        }
        
        public static string GoBackTitle {
            get {
                return ResourceManager.GetString("GoBackTitle", resourceCulture);
            }
        }

        public static string GoHomeCmdDescKey {
            get {
                return ResourceManager.GetString("GoHomeCmdDescKey", resourceCulture);
            }
        }
        
        public static string GoHomeCmdNameKey {
            get {
                return ResourceManager.GetString("GoHomeCmdNameKey", resourceCulture);
            }
        }
        
        public static string GoodTitle {
            get {
                return ResourceManager.GetString("GoodTitle", resourceCulture);
            }
        }
        
        public static string GoogleAccount {
            get {
                return ResourceManager.GetString("GoogleAccount", resourceCulture);
            }
        }
        
        public static string GoogleAccountConnectedAs {
            get {
                return ResourceManager.GetString("GoogleAccountConnectedAs", resourceCulture);
            }
        }
        
        public static string GoogleAccountLogoutConfirm {
            get {
                return ResourceManager.GetString("GoogleAccountLogoutConfirm", resourceCulture);
            }
        }
        
        public static string GoogleAssistant {
            get {
                return ResourceManager.GetString("GoogleAssistant", resourceCulture);
            }
        }
        
        public static string GoogleAssistantCommandErrorNoConnection {
            get {
                return ResourceManager.GetString("GoogleAssistantCommandErrorNoConnection", resourceCulture);
            }
        }
        
        public static string GoogleAssistantTextSource {
            get {
                return ResourceManager.GetString("GoogleAssistantTextSource", resourceCulture);
            }
        }
        
        public static string GoogleAssistantTextSource_Message {
            get {
                return ResourceManager.GetString("GoogleAssistantTextSource_Message", resourceCulture);
            }
        }
        
        public static string GoogleAssistantTextSource_MessageWindow_2 {
            get {
                return ResourceManager.GetString("GoogleAssistantTextSource_MessageWindow_2", resourceCulture);
            }
        }
        
        public static string GoogleAssistantWarningUnsupportedLanguage {
            get {
                return ResourceManager.GetString("GoogleAssistantWarningUnsupportedLanguage", resourceCulture);
            }
        }
        
        public static string GoogleConsentGuestsHeader {
            get {
                return ResourceManager.GetString("GoogleConsentGuestsHeader", resourceCulture);
            }
        }
        
        public static string GoogleConsentGuestsLinkText {
            get {
                return ResourceManager.GetString("GoogleConsentGuestsLinkText", resourceCulture);
            }
        }
        
        public static string GoogleConsentGuestsText {
            get {
                return ResourceManager.GetString("GoogleConsentGuestsText", resourceCulture);
            }
        }
        
        public static string GoogleConsentPartnersHeader {
            get {
                return ResourceManager.GetString("GoogleConsentPartnersHeader", resourceCulture);
            }
        }
        
        public static string GoogleConsentPartnersText {
            get {
                return ResourceManager.GetString("GoogleConsentPartnersText", resourceCulture);
            }
        }
        
        public static string GoogleConsentResultsHeader {
            get {
                return ResourceManager.GetString("GoogleConsentResultsHeader", resourceCulture);
            }
        }
        
        public static string GoogleConsentResultsText {
            get {
                return ResourceManager.GetString("GoogleConsentResultsText", resourceCulture);
            }
        }
        
        public static string GoogleConsentScreenTwoText_Part1 {
            get {
                return ResourceManager.GetString("GoogleConsentScreenTwoText_Part1", resourceCulture);
            }
        }
        
        public static string GoogleConsentScreenTwoText_Part2 {
            get {
                return ResourceManager.GetString("GoogleConsentScreenTwoText_Part2", resourceCulture);
            }
        }
        
        public static string GoogleConsentScreenTwoText_Part3 {
            get {
                return ResourceManager.GetString("GoogleConsentScreenTwoText_Part3", resourceCulture);
            }
        }
        
        public static string GoogleConsentScreenTwoText_Part4 {
            get {
                return ResourceManager.GetString("GoogleConsentScreenTwoText_Part4", resourceCulture);
            }
        }
        
        public static string GoogleConsentScreenTwoText_YourActivityHeader {
            get {
                return ResourceManager.GetString("GoogleConsentScreenTwoText_YourActivityHeader", resourceCulture);
            }
        }
        
        public static string GoogleConsentScreenTwoText_YourDeviceHeader {
            get {
                return ResourceManager.GetString("GoogleConsentScreenTwoText_YourDeviceHeader", resourceCulture);
            }
        }
        
        public static string GoogleConsentScreenTwo_PrivacyPolicyLinkText {
            get {
                return ResourceManager.GetString("GoogleConsentScreenTwo_PrivacyPolicyLinkText", resourceCulture);
            }
        }
        
        public static string GoogleConsentScreenTwo_TermsOfServicesLinkText {
            get {
                return ResourceManager.GetString("GoogleConsentScreenTwo_TermsOfServicesLinkText", resourceCulture);
            }
        }
        
        public static string GoogleConsentServicesHeader {
            get {
                return ResourceManager.GetString("GoogleConsentServicesHeader", resourceCulture);
            }
        }
        
        public static string GoogleConsentServicesText {
            get {
                return ResourceManager.GetString("GoogleConsentServicesText", resourceCulture);
            }
        }
        
        public static string GoogleConsentSetUpHeader {
            get {
                return ResourceManager.GetString("GoogleConsentSetUpHeader", resourceCulture);
            }
        }
        
        public static string GoogleConsentSetUpText {
            get {
                return ResourceManager.GetString("GoogleConsentSetUpText", resourceCulture);
            }
        }
        
        public static string GoToPageTitle {
            get {
                return ResourceManager.GetString("GoToPageTitle", resourceCulture);
            }
        }
        
        public static string GrammarButtons {
            get {
                return ResourceManager.GetString("GrammarButtons", resourceCulture);
            }
        }
        
        public static string Graphite {
            get {
                return ResourceManager.GetString("Graphite", resourceCulture);
            }
        }
        
        public static string Grass {
            get {
                return ResourceManager.GetString("Grass", resourceCulture);
            }
        }
        
        public static string Gray {
            get {
                return ResourceManager.GetString("Gray", resourceCulture);
            }
        }
        
        public static string GreatTitle {
            get {
                return ResourceManager.GetString("GreatTitle", resourceCulture);
            }
        }
        
        public static string Green {
            get {
                return ResourceManager.GetString("Green", resourceCulture);
            }
        }
        
        public static string GridDimensionTitle {
            get {
                return ResourceManager.GetString("GridDimensionTitle", resourceCulture);
            }
        }
        
        public static string GridMarginFactor {
            get {
                return ResourceManager.GetString("GridMarginFactor", resourceCulture);
            }
        }
        
        public static string GridNotAvailable {
            get {
                return ResourceManager.GetString("GridNotAvailable", resourceCulture);
            }
        }
        
        public static string GridSizesTitle {
            get {
                return ResourceManager.GetString("GridSizesTitle", resourceCulture);
            }
        }
        
        public static string GroupScan {
            get {
                return ResourceManager.GetString("GroupScan", resourceCulture);
            }
        }
        
        public static string GroupScanGroup {
            get {
                return ResourceManager.GetString("GroupScanGroup", resourceCulture);
            }
        }
        
        public static string HairColor1 {
            get {
                return ResourceManager.GetString("HairColor1", resourceCulture);
            }
        }
        
        public static string HairColor2 {
            get {
                return ResourceManager.GetString("HairColor2", resourceCulture);
            }
        }
        
        public static string HairColor3 {
            get {
                return ResourceManager.GetString("HairColor3", resourceCulture);
            }
        }
        
        public static string HairColor4 {
            get {
                return ResourceManager.GetString("HairColor4", resourceCulture);
            }
        }
        
        public static string HairColor5 {
            get {
                return ResourceManager.GetString("HairColor5", resourceCulture);
            }
        }
        
        public static string HairColor6 {
            get {
                return ResourceManager.GetString("HairColor6", resourceCulture);
            }
        }
        
        public static string HairColorTitle {
            get {
                return ResourceManager.GetString("HairColorTitle", resourceCulture);
            }
        }
        
        public static string HardwareSettingsApplicationName {
            get {
                return ResourceManager.GetString("HardwareSettingsApplicationName", resourceCulture);
            }
        }
        
        public static string HasLearnedData {
            get {
                return ResourceManager.GetString("HasLearnedData", resourceCulture);
            }
        }
        
        public static string HavePassword {
            get {
                return ResourceManager.GetString("HavePassword", resourceCulture);
            }
        }
        
        public static string Heather {
            get {
                return ResourceManager.GetString("Heather", resourceCulture);
            }
        }
        
        public static string HelpMeChooseTitle {
            get {
                return ResourceManager.GetString("HelpMeChooseTitle", resourceCulture);
            }
        }
        
        public static string HelpTitle {
            get {
                return ResourceManager.GetString("HelpTitle", resourceCulture);
            }
        }
        
        public static string Heron {
            get {
                return ResourceManager.GetString("Heron", resourceCulture);
            }
        }
        
        public static string HighlightColor {
            get {
                return ResourceManager.GetString("HighlightColor", resourceCulture);
            }
        }
        
        public static string Highlighting {
            get {
                return ResourceManager.GetString("Highlighting", resourceCulture);
            }
        }
        
        public static string HighlightMessageWindowTitle {
            get {
                return ResourceManager.GetString("HighlightMessageWindowTitle", resourceCulture);
            }
        }
        
        public static string HighlightThicknessTitle {
            get {
                return ResourceManager.GetString("HighlightThicknessTitle", resourceCulture);
            }
        }
        
        public static string HoldReleaseLimitedFormat {
            get {
                return ResourceManager.GetString("HoldReleaseLimitedFormat", resourceCulture);
            }
        }
        
        public static string HoldTime {
            get {
                return ResourceManager.GetString("HoldTime", resourceCulture);
            }
        }
        
        public static string HoldTimeTitle {
            get {
                return ResourceManager.GetString("HoldTimeTitle", resourceCulture);
            }
        }
        
        public static string HomeCue {
            get {
                return ResourceManager.GetString("HomeCue", resourceCulture);
            }
        }
        
        public static string HomePage {
            get {
                return ResourceManager.GetString("HomePage", resourceCulture);
            }
        }
        
        public static string HomePageTitle {
            get {
                return ResourceManager.GetString("HomePageTitle", resourceCulture);
            }
        }
        
        public static string Honey {
            get {
                return ResourceManager.GetString("Honey", resourceCulture);
            }
        }
        
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        public static string Hydrangea {
            get {
                return ResourceManager.GetString("Hydrangea", resourceCulture);
            }
        }
        
        public static string Ice {
            get {
                return ResourceManager.GetString("Ice", resourceCulture);
            }
        }
        
        public static string ImportAndLinkToPage {
            get {
                return ResourceManager.GetString("ImportAndLinkToPage", resourceCulture);
            }
        }
        
        public static string ImportFromAnotherVoiceTitle {
            get {
                return ResourceManager.GetString("ImportFromAnotherVoiceTitle", resourceCulture);
            }
        }
        
        public static string ImportingFormat {
            get {
                return ResourceManager.GetString("ImportingFormat", resourceCulture);
            }
        }
        
        public static string ImportPackageNewVersionRequiredFormat {
            get {
                return ResourceManager.GetString("ImportPackageNewVersionRequiredFormat", resourceCulture);
            }
        }
        
        public static string ImportPageBundleCorruptFileError {
            get {
                return ResourceManager.GetString("ImportPageBundleCorruptFileError", resourceCulture);
            }
        }
        
        public static string ImportPageBundleError {
            get {
                return ResourceManager.GetString("ImportPageBundleError", resourceCulture);
            }
        }
        
        public static string ImportPageConflictUseMineFormat {
            get {
                return ResourceManager.GetString("ImportPageConflictUseMineFormat", resourceCulture);
            }
        }
        
        public static string ImportPageConflictUseTheirsFormat {
            get {
                return ResourceManager.GetString("ImportPageConflictUseTheirsFormat", resourceCulture);
            }
        }
        
        public static string ImportPages {
            get {
                return ResourceManager.GetString("ImportPages", resourceCulture);
            }
        }
        
        public static string ImportPageSetCorruptFileError {
            get {
                return ResourceManager.GetString("ImportPageSetCorruptFileError", resourceCulture);
            }
        }
        
        public static string ImportPagesLocal {
            get {
                return ResourceManager.GetString("ImportPagesLocal", resourceCulture);
            }
        }
        
        public static string ImportPagesLocalTitle {
            get {
                return ResourceManager.GetString("ImportPagesLocalTitle", resourceCulture);
            }
        }
        
        public static string ImportPagesMyTobiiPeltemex {
            get {
                return ResourceManager.GetString("ImportPagesMyTobiiPeltemex", resourceCulture);
            }
        }
        
        public static string ImportPagesMyTobiiPeltemexTitle {
            get {
                return ResourceManager.GetString("ImportPagesMyTobiiPeltemexTitle", resourceCulture);
            }
        }
        
        public static string ImportPronunciationExceptionsTitle {
            get {
                return ResourceManager.GetString("ImportPronunciationExceptionsTitle", resourceCulture);
            }
        }
        
        public static string ImportScanGroups {
            get {
                return ResourceManager.GetString("ImportScanGroups", resourceCulture);
            }
        }
        
        public static string ImportSoundDialogAddingFormat {
            get {
                return ResourceManager.GetString("ImportSoundDialogAddingFormat", resourceCulture);
            }
        }
        
        public static string ImportSoundDialogCancelledAddingFile {
            get {
                return ResourceManager.GetString("ImportSoundDialogCancelledAddingFile", resourceCulture);
            }
        }
        
        public static string ImportSoundDialogDoneFormat {
            get {
                return ResourceManager.GetString("ImportSoundDialogDoneFormat", resourceCulture);
            }
        }
        
        public static string ImportSoundDialogFailedAddingFile {
            get {
                return ResourceManager.GetString("ImportSoundDialogFailedAddingFile", resourceCulture);
            }
        }
        
        public static string ImportSoundDialogGuide {
            get {
                return ResourceManager.GetString("ImportSoundDialogGuide", resourceCulture);
            }
        }
        
        public static string ImportSoundDialogTooBigFile {
            get {
                return ResourceManager.GetString("ImportSoundDialogTooBigFile", resourceCulture);
            }
        }
        
        public static string ImportSoundDialogWrongFileType {
            get {
                return ResourceManager.GetString("ImportSoundDialogWrongFileType", resourceCulture);
            }
        }
        
        public static string ImportSoundTranscodingFailed {
            get {
                return ResourceManager.GetString("ImportSoundTranscodingFailed", resourceCulture);
            }
        }
        
        public static string ImportTitle {
            get {
                return ResourceManager.GetString("ImportTitle", resourceCulture);
            }
        }
        
        public static string ImproveTitle {
            get {
                return ResourceManager.GetString("ImproveTitle", resourceCulture);
            }
        }
        
        public static string IncludeLogFile {
            get {
                return ResourceManager.GetString("IncludeLogFile", resourceCulture);
            }
        }
        
        public static string IncludeUsageData {
            get {
                return ResourceManager.GetString("IncludeUsageData", resourceCulture);
            }
        }
        
        public static string Inflect {
            get {
                return ResourceManager.GetString("Inflect", resourceCulture);
            }
        }
        
        public static string InflectionTarget {
            get {
                return ResourceManager.GetString("InflectionTarget", resourceCulture);
            }
        }
        
        public static string InflectionTargetTitle {
            get {
                return ResourceManager.GetString("InflectionTargetTitle", resourceCulture);
            }
        }

        public static string InflectionTarget_InflectGrammarButtons {
            get {
                return ResourceManager.GetString("InflectionTarget_InflectGrammarButtons", resourceCulture);
            }
        }
        
        public static string InflectionTarget_InflectMessageWindow {
            get {
                return ResourceManager.GetString("InflectionTarget_InflectMessageWindow", resourceCulture);
            }
        }
        
        public static string InflectionType {
            get {
                return ResourceManager.GetString("InflectionType", resourceCulture);
            }
        }
        
        public static string InflectorHandlerConflicted2 {
            get {
                return ResourceManager.GetString("InflectorHandlerConflicted2", resourceCulture);
            }
        }
        
        public static string InsertBackspaceCmdDescKey {
            get {
                return ResourceManager.GetString("InsertBackspaceCmdDescKey", resourceCulture);
            }
        }
        
        public static string InsertBackspaceCmdNameKey {
            get {
                return ResourceManager.GetString("InsertBackspaceCmdNameKey", resourceCulture);
            }
        }
        
        public static string InstallBoardmaker7Key {
            get {
                return ResourceManager.GetString("InstallBoardmaker7Key", resourceCulture);
            }
        }
        
        public static string InstallCommunicatorKey {
            get {
                return ResourceManager.GetString("InstallCommunicatorKey", resourceCulture);
            }
        }
        
        public static string InstallComputerControlKey {
            get {
                return ResourceManager.GetString("InstallComputerControlKey", resourceCulture);
            }
        }
        
        public static string InstalledHeader {
            get {
                return ResourceManager.GetString("InstalledHeader", resourceCulture);
            }
        }
        
        public static string InstalledSymbolSetNotification {
            get {
                return ResourceManager.GetString("InstalledSymbolSetNotification", resourceCulture);
            }
        }
        
        public static string InstallEyeFxKey {
            get {
                return ResourceManager.GetString("InstallEyeFxKey", resourceCulture);
            }
        }
        
        public static string InstallFailed {
            get {
                return ResourceManager.GetString("InstallFailed", resourceCulture);
            }
        }
        
        public static string InstallGridKey2 {
            get {
                return ResourceManager.GetString("InstallGridKey2", resourceCulture);
            }
        }
        
        public static string Installing {
            get {
                return ResourceManager.GetString("Installing", resourceCulture);
            }
        }
        
        public static string InstallSCMPKey {
            get {
                return ResourceManager.GetString("InstallSCMPKey", resourceCulture);
            }
        }
        
        public static string InstallScreenMirrorKey {
            get {
                return ResourceManager.GetString("InstallScreenMirrorKey", resourceCulture);
            }
        }
        
        public static string InstallSensoryEyeFx2Key {
            get {
                return ResourceManager.GetString("InstallSensoryEyeFx2Key", resourceCulture);
            }
        }
        
        public static string InstallShortcutsKey {
            get {
                return ResourceManager.GetString("InstallShortcutsKey", resourceCulture);
            }
        }
        
        public static string InstallTDBrowseKey {
            get {
                return ResourceManager.GetString("InstallTDBrowseKey", resourceCulture);
            }
        }
        
        public static string InstallTDPhoneKey {
            get {
                return ResourceManager.GetString("InstallTDPhoneKey", resourceCulture);
            }
        }
        
        public static string InstallTDSwitcherKey {
            get {
                return ResourceManager.GetString("InstallTDSwitcherKey", resourceCulture);
            }
        }
        
        public static string InstallTDTalkKey {
            get {
                return ResourceManager.GetString("InstallTDTalkKey", resourceCulture);
            }
        }
        
        public static string Interface {
            get {
                return ResourceManager.GetString("Interface", resourceCulture);
            }
        }
        
        public static string IntroductoryPriceFormat {
            get {
                return ResourceManager.GetString("IntroductoryPriceFormat", resourceCulture);
            }
        }
        
        public static string InvalidQuadaDorUser {
            get {
                return ResourceManager.GetString("InvalidQuadaDorUser", resourceCulture);
            }
        }
        
        public static string InvalidNameError {
            get {
                return ResourceManager.GetString("InvalidNameError", resourceCulture);
            }
        }
        
        public static string InvalidPasscode {
            get {
                return ResourceManager.GetString("InvalidPasscode", resourceCulture);
            }
        }
        
        public static string InverseOptions {
            get {
                return ResourceManager.GetString("InverseOptions", resourceCulture);
            }
        }
        
        public static string IrErrorCode_AlreadyContinuousSending {
            get {
                return ResourceManager.GetString("IrErrorCode_AlreadyContinuousSending", resourceCulture);
            }
        }
        
        public static string IrErrorCode_AlreadyLearning {
            get {
                return ResourceManager.GetString("IrErrorCode_AlreadyLearning", resourceCulture);
            }
        }
        
        public static string IrErrorCode_ChipNotFound {
            get {
                return ResourceManager.GetString("IrErrorCode_ChipNotFound", resourceCulture);
            }
        }
        
        public static string IrErrorCode_PortClosedOrUnavailable {
            get {
                return ResourceManager.GetString("IrErrorCode_PortClosedOrUnavailable", resourceCulture);
            }
        }
        
        public static string IrErrorCode_SignalFormat {
            get {
                return ResourceManager.GetString("IrErrorCode_SignalFormat", resourceCulture);
            }
        }
        
        public static string IrErrorCode_SignalSend {
            get {
                return ResourceManager.GetString("IrErrorCode_SignalSend", resourceCulture);
            }
        }
        
        public static string IrErrorCode_UnexpectedReadData {
            get {
                return ResourceManager.GetString("IrErrorCode_UnexpectedReadData", resourceCulture);
            }
        }
        
        public static string IrErrorCode_Unknown {
            get {
                return ResourceManager.GetString("IrErrorCode_Unknown", resourceCulture);
            }
        }
        
        public static string Iris {
            get {
                return ResourceManager.GetString("Iris", resourceCulture);
            }
        }
        
        public static string IrNotAvailable {
            get {
                return ResourceManager.GetString("IrNotAvailable", resourceCulture);
            }
        }
        
        public static string Iron {
            get {
                return ResourceManager.GetString("Iron", resourceCulture);
            }
        }
        
        public static string ItalicCmdDescKey {
            get {
                return ResourceManager.GetString("ItalicCmdDescKey", resourceCulture);
            }
        }
        
        public static string ItalicCmdNameKey {
            get {
                return ResourceManager.GetString("ItalicCmdNameKey", resourceCulture);
            }
        }
        
        public static string IUnderstand {
            get {
                return ResourceManager.GetString("IUnderstand", resourceCulture);
            }
        }
        
        public static string KeyboardCapsLockCmdDescKey {
            get {
                return ResourceManager.GetString("KeyboardCapsLockCmdDescKey", resourceCulture);
            }
        }
        
        public static string KeyboardCapsLockCmdNameKey {
            get {
                return ResourceManager.GetString("KeyboardCapsLockCmdNameKey", resourceCulture);
            }
        }
        
        public static string KeyboardHandlerConflicted2 {
            get {
                return ResourceManager.GetString("KeyboardHandlerConflicted2", resourceCulture);
            }
        }
        
        public static string KeyboardPage {
            get {
                return ResourceManager.GetString("KeyboardPage", resourceCulture);
            }
        }
        
        public static string KeyboardPageTitle {
            get {
                return ResourceManager.GetString("KeyboardPageTitle", resourceCulture);
            }
        }
        
        public static string KeyboardShiftCmdDescKey {
            get {
                return ResourceManager.GetString("KeyboardShiftCmdDescKey", resourceCulture);
            }
        }
        
        public static string KeyboardShiftCmdNameKey {
            get {
                return ResourceManager.GetString("KeyboardShiftCmdNameKey", resourceCulture);
            }
        }
        
        public static string KeyTitle {
            get {
                return ResourceManager.GetString("KeyTitle", resourceCulture);
            }
        }
        
        public static string KeyType {
            get {
                return ResourceManager.GetString("KeyType", resourceCulture);
            }
        }
        
        public static string KeyType_Backspace {
            get {
                return ResourceManager.GetString("KeyType_Backspace", resourceCulture);
            }
        }
        
        public static string KeyType_CapsLock {
            get {
                return ResourceManager.GetString("KeyType_CapsLock", resourceCulture);
            }
        }
        
        public static string KeyType_Enter {
            get {
                return ResourceManager.GetString("KeyType_Enter", resourceCulture);
            }
        }
        
        public static string KeyType_Modifier1 {
            get {
                return ResourceManager.GetString("KeyType_Modifier1", resourceCulture);
            }
        }
        
        public static string KeyType_Modifier2 {
            get {
                return ResourceManager.GetString("KeyType_Modifier2", resourceCulture);
            }
        }
        
        public static string KeyType_RegularKey {
            get {
                return ResourceManager.GetString("KeyType_RegularKey", resourceCulture);
            }
        }
        
        public static string KeyType_Shift {
            get {
                return ResourceManager.GetString("KeyType_Shift", resourceCulture);
            }
        }
        
        public static string KeyType_Space {
            get {
                return ResourceManager.GetString("KeyType_Space", resourceCulture);
            }
        }
        
        public static string Khaki {
            get {
                return ResourceManager.GetString("Khaki", resourceCulture);
            }
        }
        
        public static string LabelBoldFontTitle {
            get {
                return ResourceManager.GetString("LabelBoldFontTitle", resourceCulture);
            }
        }
        
        public static string LabelColorTitle {
            get {
                return ResourceManager.GetString("LabelColorTitle", resourceCulture);
            }
        }
        
        public static string LabelFontSizeTitle {
            get {
                return ResourceManager.GetString("LabelFontSizeTitle", resourceCulture);
            }
        }
        
        public static string LabelFontTitle {
            get {
                return ResourceManager.GetString("LabelFontTitle", resourceCulture);
            }
        }
        
        public static string LabelOption {
            get {
                return ResourceManager.GetString("LabelOption", resourceCulture);
            }
        }
        
        public static string LabelSettingsTitle {
            get {
                return ResourceManager.GetString("LabelSettingsTitle", resourceCulture);
            }
        }
        
        public static string LabelSizeTitle {
            get {
                return ResourceManager.GetString("LabelSizeTitle", resourceCulture);
            }
        }
        
        public static string LabelTitle {
            get {
                return ResourceManager.GetString("LabelTitle", resourceCulture);
            }
        }
        
        public static string LanguageSettingsTitle {
            get {
                return ResourceManager.GetString("LanguageSettingsTitle", resourceCulture);
            }
        }
        
        public static string LanguageSettingTitle {
            get {
                return ResourceManager.GetString("LanguageSettingTitle", resourceCulture);
            }
        }
        
        public static string LanguageVoiceEditorChooseLanguage {
            get {
                return ResourceManager.GetString("LanguageVoiceEditorChooseLanguage", resourceCulture);
            }
        }
        
        public static string LanguageVoiceEditorChooseVoice {
            get {
                return ResourceManager.GetString("LanguageVoiceEditorChooseVoice", resourceCulture);
            }
        }
        
        public static string LanguageVoiceEditorLanguageTitle {
            get {
                return ResourceManager.GetString("LanguageVoiceEditorLanguageTitle", resourceCulture);
            }
        }
        
        public static string LanguageVoiceEditorVoiceLanguageHeader {
            get {
                return ResourceManager.GetString("LanguageVoiceEditorVoiceLanguageHeader", resourceCulture);
            }
        }
        
        public static string LanguageVoiceEditorVoiceNameTitle {
            get {
                return ResourceManager.GetString("LanguageVoiceEditorVoiceNameTitle", resourceCulture);
            }
        }
        
        public static string LanguageVoicesFeedbackLabel {
            get {
                return ResourceManager.GetString("LanguageVoicesFeedbackLabel", resourceCulture);
            }
        }
        
        public static string LanguageVoicesLabel {
            get {
                return ResourceManager.GetString("LanguageVoicesLabel", resourceCulture);
            }
        }
        
        public static string LargeTitle {
            get {
                return ResourceManager.GetString("LargeTitle", resourceCulture);
            }
        }
        
        public static string Last {
            get {
                return ResourceManager.GetString("Last", resourceCulture);
            }
        }
        
        public static string LastModified {
            get {
                return ResourceManager.GetString("LastModified", resourceCulture);
            }
        }
        
        public static string LaunchAppletNotSupportedOnDevice {
            get {
                return ResourceManager.GetString("LaunchAppletNotSupportedOnDevice", resourceCulture);
            }
        }
        
        public static string LaunchApplicationClosedDeviceError {
            get {
                return ResourceManager.GetString("LaunchApplicationClosedDeviceError", resourceCulture);
            }
        }
        
        public static string LaunchApplicationClosedDeviceErrorFormat {
            get {
                return ResourceManager.GetString("LaunchApplicationClosedDeviceErrorFormat", resourceCulture);
            }
        }
        
        public static string LaunchApplicationCmdDescKey {
            get {
                return ResourceManager.GetString("LaunchApplicationCmdDescKey", resourceCulture);
            }
        }
        
        public static string LaunchApplicationCmdNameKey {
            get {
                return ResourceManager.GetString("LaunchApplicationCmdNameKey", resourceCulture);
            }
        }
        
        public static string LaunchApplicationCommandDescriptionFormat {
            get {
                return ResourceManager.GetString("LaunchApplicationCommandDescriptionFormat", resourceCulture);
            }
        }
        
        public static string LaunchApplicationErrorFormat {
            get {
                return ResourceManager.GetString("LaunchApplicationErrorFormat", resourceCulture);
            }
        }
        
        public static string LaunchApplicationNotSupportedOnIos {
            get {
                return ResourceManager.GetString("LaunchApplicationNotSupportedOnIos", resourceCulture);
            }
        }
        
        public static string LaunchApplicationPickerTitle {
            get {
                return ResourceManager.GetString("LaunchApplicationPickerTitle", resourceCulture);
            }
        }
        
        public static string LaunchApplication_FileTypeNotSupported {
            get {
                return ResourceManager.GetString("LaunchApplication_FileTypeNotSupported", resourceCulture);
            }
        }
        
        public static string LaunchAppsCmdCategoryNameKey {
            get {
                return ResourceManager.GetString("LaunchAppsCmdCategoryNameKey", resourceCulture);
            }
        }
        
        public static string LaunchCommunicatorCmdDescKey {
            get {
                return ResourceManager.GetString("LaunchCommunicatorCmdDescKey", resourceCulture);
            }
        }
        
        public static string LaunchCommunicatorCmdNameKey {
            get {
                return ResourceManager.GetString("LaunchCommunicatorCmdNameKey", resourceCulture);
            }
        }
        
        public static string LaunchGridCmdDescKey {
            get {
                return ResourceManager.GetString("LaunchGridCmdDescKey", resourceCulture);
            }
        }
        
        public static string LaunchGridCmdNameKey {
            get {
                return ResourceManager.GetString("LaunchGridCmdNameKey", resourceCulture);
            }
        }
        
        public static string LaunchSCActivity {
            get {
                return ResourceManager.GetString("LaunchSCActivity", resourceCulture);
            }
        }
        
        public static string LaunchSCCmdDescKey {
            get {
                return ResourceManager.GetString("LaunchSCCmdDescKey", resourceCulture);
            }
        }
        
        public static string LaunchSCCmdNameKey {
            get {
                return ResourceManager.GetString("LaunchSCCmdNameKey", resourceCulture);
            }
        }
        
        public static string Lavender {
            get {
                return ResourceManager.GetString("Lavender", resourceCulture);
            }
        }
    }
}
