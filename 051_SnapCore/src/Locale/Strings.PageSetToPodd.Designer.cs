namespace Snap.Core.Locale {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Strings {
        
        public static string PageSetSyncOwnerShareInfoFormat {
            get {
                return ResourceManager.GetString("PageSetSyncOwnerShareInfoFormat", resourceCulture);
            }
        }
        
        public static string PageSetUpdatePageSetScanGroupAudioCueRecordingOperationDescription {
            get {
                return ResourceManager.GetString("PageSetUpdatePageSetScanGroupAudioCueRecordingOperationDescription", resourceCulture);
            }
        }
        
        public static string PageSetUpdatePageSetScanGroupAudioCueTextOperationDescription {
            get {
                return ResourceManager.GetString("PageSetUpdatePageSetScanGroupAudioCueTextOperationDescription", resourceCulture);
            }
        }
        
        public static string PageSetUpdatePageSetScanGroupOrderOperationDescription {
            get {
                return ResourceManager.GetString("PageSetUpdatePageSetScanGroupOrderOperationDescription", resourceCulture);
            }
        }
        
        public static string PageSetUpdatePageSetScanGroupStayInsideOperationDescription {
            get {
                return ResourceManager.GetString("PageSetUpdatePageSetScanGroupStayInsideOperationDescription", resourceCulture);
            }
        }
        
        public static string PageSetUpdatePageSetScanGroupUseAudioCueRecordingOperationDescription {
            get {
                return ResourceManager.GetString("PageSetUpdatePageSetScanGroupUseAudioCueRecordingOperationDescription", resourceCulture);
            }
        }
        
        public static string Pageset_NameValidationResult_AlreadyExists {
            get {
                return ResourceManager.GetString("Pageset_NameValidationResult_AlreadyExists", resourceCulture);
            }
        }
        
        public static string Pageset_NameValidationResult_InvalidCharacters {
            get {
                return ResourceManager.GetString("Pageset_NameValidationResult_InvalidCharacters", resourceCulture);
            }
        }
        
        public static string Pageset_NameValidationResult_MaxLengthExceeded {
            get {
                return ResourceManager.GetString("Pageset_NameValidationResult_MaxLengthExceeded", resourceCulture);
            }
        }
        
        public static string Pageset_NameValidationResult_NullOrEmpty {
            get {
                return ResourceManager.GetString("Pageset_NameValidationResult_NullOrEmpty", resourceCulture);
            }
        }
        
        public static string Pageset_NameValidationResult_SystemReserved {
            get {
                return ResourceManager.GetString("Pageset_NameValidationResult_SystemReserved", resourceCulture);
            }
        }
        
        public static string PagesNamePlaceholder {
            get {
                return ResourceManager.GetString("PagesNamePlaceholder", resourceCulture);
            }
        }
        
        public static string PageSort_All {
            get {
                return ResourceManager.GetString("PageSort_All", resourceCulture);
            }
        }
        
        public static string PageSort_RecentlyOpened {
            get {
                return ResourceManager.GetString("PageSort_RecentlyOpened", resourceCulture);
            }
        }
        
        public static string PagesSectionTitle {
            get {
                return ResourceManager.GetString("PagesSectionTitle", resourceCulture);
            }
        }
        
        public static string PageSymbolTitle {
            get {
                return ResourceManager.GetString("PageSymbolTitle", resourceCulture);
            }
        }
        
        public static string PageTamperedMessageWithPageName {
            get {
                return ResourceManager.GetString("PageTamperedMessageWithPageName", resourceCulture);
            }
        }
        
        public static string PageTamperedTitle {
            get {
                return ResourceManager.GetString("PageTamperedTitle", resourceCulture);
            }
        }
        
        public static string PageTitle {
            get {
                return ResourceManager.GetString("PageTitle", resourceCulture);
            }
        }
        
        public static string PageTitleChangeDescription {
            get {
                return ResourceManager.GetString("PageTitleChangeDescription", resourceCulture);
            }
        }
        
        public static string PageVocabPlannerForcedVisibleChangeDescription {
            get {
                return ResourceManager.GetString("PageVocabPlannerForcedVisibleChangeDescription", resourceCulture);
            }
        }
        
        public static string Page_NameValidationResult_AlreadyExists {
            get {
                return ResourceManager.GetString("Page_NameValidationResult_AlreadyExists", resourceCulture);
            }
        }
        
        public static string Page_NameValidationResult_InvalidCharacters {
            get {
                return ResourceManager.GetString("Page_NameValidationResult_InvalidCharacters", resourceCulture);
            }
        }
        
        public static string Page_NameValidationResult_MaxLengthExceeded {
            get {
                return ResourceManager.GetString("Page_NameValidationResult_MaxLengthExceeded", resourceCulture);
            }
        }
        
        public static string Page_NameValidationResult_NullOrEmpty {
            get {
                return ResourceManager.GetString("Page_NameValidationResult_NullOrEmpty", resourceCulture);
            }
        }
        
        public static string Page_NameValidationResult_SystemReserved {
            get {
                return ResourceManager.GetString("Page_NameValidationResult_SystemReserved", resourceCulture);
            }
        }
        
        public static string PaleBlue {
            get {
                return ResourceManager.GetString("PaleBlue", resourceCulture);
            }
        }
        
        public static string PaleCyan {
            get {
                return ResourceManager.GetString("PaleCyan", resourceCulture);
            }
        }
        
        public static string PaleGreen {
            get {
                return ResourceManager.GetString("PaleGreen", resourceCulture);
            }
        }
        
        public static string PalePink {
            get {
                return ResourceManager.GetString("PalePink", resourceCulture);
            }
        }
        
        public static string PartiallySupportedLanguageDescription {
            get {
                return ResourceManager.GetString("PartiallySupportedLanguageDescription", resourceCulture);
            }
        }
        
        public static string PartiallySupportedLanguagesTitle {
            get {
                return ResourceManager.GetString("PartiallySupportedLanguagesTitle", resourceCulture);
            }
        }
        
        public static string PartnerWindowBrightnessDownCmdDescKey {
            get {
                return ResourceManager.GetString("PartnerWindowBrightnessDownCmdDescKey", resourceCulture);
            }
        }
        
        public static string PartnerWindowBrightnessDownCmdNameKey {
            get {
                return ResourceManager.GetString("PartnerWindowBrightnessDownCmdNameKey", resourceCulture);
            }
        }
        
        public static string PartnerWindowBrightnessUpCmdDescKey {
            get {
                return ResourceManager.GetString("PartnerWindowBrightnessUpCmdDescKey", resourceCulture);
            }
        }
        
        public static string PartnerWindowBrightnessUpCmdNameKey {
            get {
                return ResourceManager.GetString("PartnerWindowBrightnessUpCmdNameKey", resourceCulture);
            }
        }
        
        public static string PartnerWindowCategoryCmdNameKey {
            get {
                return ResourceManager.GetString("PartnerWindowCategoryCmdNameKey", resourceCulture);
            }
        }
        
        public static string PartnerWindowIconIndicator {
            get {
                return ResourceManager.GetString("PartnerWindowIconIndicator", resourceCulture);
            }
        }
        
        public static string PartnerWindowIndicatorStyle {
            get {
                return ResourceManager.GetString("PartnerWindowIndicatorStyle", resourceCulture);
            }
        }
        
        public static string PartnerWindowLabel {
            get {
                return ResourceManager.GetString("PartnerWindowLabel", resourceCulture);
            }
        }
        
        public static string PartnerWindowMirrorIndicator {
            get {
                return ResourceManager.GetString("PartnerWindowMirrorIndicator", resourceCulture);
            }
        }
        
        public static string PartnerWindowOff {
            get {
                return ResourceManager.GetString("PartnerWindowOff", resourceCulture);
            }
        }
        
        public static string PartnerWindowOn {
            get {
                return ResourceManager.GetString("PartnerWindowOn", resourceCulture);
            }
        }
        
        public static string PartnerWindowOptions {
            get {
                return ResourceManager.GetString("PartnerWindowOptions", resourceCulture);
            }
        }
        
        public static string PartnerWindowOptionsWarning {
            get {
                return ResourceManager.GetString("PartnerWindowOptionsWarning", resourceCulture);
            }
        }
        
        public static string PartnerWindowPower {
            get {
                return ResourceManager.GetString("PartnerWindowPower", resourceCulture);
            }
        }
        
        public static string PartnerWindowTogglePower {
            get {
                return ResourceManager.GetString("PartnerWindowTogglePower", resourceCulture);
            }
        }
        
        public static string PartnerWindowTogglePowerCmdDescKey {
            get {
                return ResourceManager.GetString("PartnerWindowTogglePowerCmdDescKey", resourceCulture);
            }
        }
        
        public static string PartnerWindowTogglePowerCmdNameKey {
            get {
                return ResourceManager.GetString("PartnerWindowTogglePowerCmdNameKey", resourceCulture);
            }
        }
        
        public static string PartnerWindowUnavailable {
            get {
                return ResourceManager.GetString("PartnerWindowUnavailable", resourceCulture);
            }
        }
        
        public static string PasscodeClosingFormat {
            get {
                return ResourceManager.GetString("PasscodeClosingFormat", resourceCulture);
            }
        }
        
        public static string PasscodeContentHeader {
            get {
                return ResourceManager.GetString("PasscodeContentHeader", resourceCulture);
            }
        }
        
        public static string PasscodeForDataTracking {
            get {
                return ResourceManager.GetString("PasscodeForDataTracking", resourceCulture);
            }
        }
        
        public static string PasscodeForEditing {
            get {
                return ResourceManager.GetString("PasscodeForEditing", resourceCulture);
            }
        }
        
        public static string PasscodeForLighbulb {
            get {
                return ResourceManager.GetString("PasscodeForLighbulb", resourceCulture);
            }
        }
        
        public static string PasscodeForSearch {
            get {
                return ResourceManager.GetString("PasscodeForSearch", resourceCulture);
            }
        }
        
        public static string PasscodeForSync {
            get {
                return ResourceManager.GetString("PasscodeForSync", resourceCulture);
            }
        }
        
        public static string PasscodeForTopBarNavigation {
            get {
                return ResourceManager.GetString("PasscodeForTopBarNavigation", resourceCulture);
            }
        }
        
        public static string PasscodeNoMatch {
            get {
                return ResourceManager.GetString("PasscodeNoMatch", resourceCulture);
            }
        }
        
        public static string PasscodeOption {
            get {
                return ResourceManager.GetString("PasscodeOption", resourceCulture);
            }
        }
        
        public static string PasscodeTitle {
            get {
                return ResourceManager.GetString("PasscodeTitle", resourceCulture);
            }
        }
        
        public static string Passes {
            get {
                return ResourceManager.GetString("Passes", resourceCulture);
            }
        }
        
        public static string PasswordSent2 {
            get {
                return ResourceManager.GetString("PasswordSent2", resourceCulture);
            }
        }
        
        public static string PasswordTitle {
            get {
                return ResourceManager.GetString("PasswordTitle", resourceCulture);
            }
        }
        
        public static string PasteButtonLabel {
            get {
                return ResourceManager.GetString("PasteButtonLabel", resourceCulture);
            }
        }
        
        public static string PasteButtonsOperationDescription {
            get {
                return ResourceManager.GetString("PasteButtonsOperationDescription", resourceCulture);
            }
        }
        
        public static string PasteClipboardIntoMessageWindowCmdDescKey {
            get {
                return ResourceManager.GetString("PasteClipboardIntoMessageWindowCmdDescKey", resourceCulture);
            }
        }
        
        public static string PasteClipboardIntoMessageWindowCmdNameKey {
            get {
                return ResourceManager.GetString("PasteClipboardIntoMessageWindowCmdNameKey", resourceCulture);
            }
        }
        
        public static string PastelPink {
            get {
                return ResourceManager.GetString("PastelPink", resourceCulture);
            }
        }
        
        public static string Pathways {
            get {
                return ResourceManager.GetString("Pathways", resourceCulture);
            }
        }
        
        public static string PathwaysDescription2 {
            get {
                return ResourceManager.GetString("PathwaysDescription2", resourceCulture);
            }
        }
        
        public static string Pattern {
            get {
                return ResourceManager.GetString("Pattern", resourceCulture);
            }
        }
        
        public static string PauseAccess {
            get {
                return ResourceManager.GetString("PauseAccess", resourceCulture);
            }
        }
        
        public static string PauseAccessMethodButtonEnabledTitle2 {
            get {
                return ResourceManager.GetString("PauseAccessMethodButtonEnabledTitle2", resourceCulture);
            }
        }
        
        public static string PauseAccessMethodCmdDescKey {
            get {
                return ResourceManager.GetString("PauseAccessMethodCmdDescKey", resourceCulture);
            }
        }
        
        public static string PauseAccessMethodCmdNameKey {
            get {
                return ResourceManager.GetString("PauseAccessMethodCmdNameKey", resourceCulture);
            }
        }
        
        public static string PauseDisabled {
            get {
                return ResourceManager.GetString("PauseDisabled", resourceCulture);
            }
        }
        
        public static string PauseTitle {
            get {
                return ResourceManager.GetString("PauseTitle", resourceCulture);
            }
        }
        
        public static string PauseVideoCue {
            get {
                return ResourceManager.GetString("PauseVideoCue", resourceCulture);
            }
        }
        
        public static string PCSCountriesAll_DescKey2 {
            get {
                return ResourceManager.GetString("PCSCountriesAll_DescKey2", resourceCulture);
            }
        }
        
        public static string PCSCountriesAll_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesAll_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesArabic_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesArabic_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesArabic_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesArabic_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesArgentina_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesArgentina_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesArgentina_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesArgentina_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesAustralia_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesAustralia_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesAustralia_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesAustralia_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesAustria_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesAustria_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesAustria_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesAustria_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesBelgium_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesBelgium_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesBelgium_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesBelgium_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesBrazil_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesBrazil_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesBrazil_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesBrazil_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesBulgaria_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesBulgaria_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesBulgaria_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesBulgaria_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesCanada_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesCanada_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesCanada_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesCanada_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesChile_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesChile_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesChile_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesChile_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesChina_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesChina_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesChina_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesChina_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesCzechia_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesCzechia_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesCzechia_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesCzechia_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesDenmark_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesDenmark_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesDenmark_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesDenmark_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesEstonia_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesEstonia_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesEstonia_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesEstonia_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesFinland_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesFinland_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesFinland_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesFinland_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesFrance_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesFrance_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesFrance_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesFrance_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesGermany_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesGermany_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesGermany_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesGermany_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesHungary_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesHungary_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesHungary_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesHungary_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesIceland_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesIceland_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesIceland_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesIceland_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesIndia_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesIndia_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesIndia_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesIndia_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesIreland_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesIreland_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesIreland_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesIreland_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesIsrael_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesIsrael_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesIsrael_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesIsrael_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesItaly_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesItaly_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesItaly_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesItaly_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesJapan_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesJapan_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesJapan_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesJapan_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesLatvia_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesLatvia_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesLatvia_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesLatvia_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesLithuania_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesLithuania_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesLithuania_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesLithuania_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesMalaysia_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesMalaysia_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesMalaysia_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesMalaysia_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesMexico_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesMexico_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesMexico_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesMexico_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesNetherlands_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesNetherlands_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesNetherlands_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesNetherlands_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesNewZealand_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesNewZealand_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesNewZealand_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesNewZealand_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesNorway_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesNorway_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesNorway_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesNorway_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesPoland_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesPoland_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesPoland_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesPoland_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesPortugal_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesPortugal_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesPortugal_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesPortugal_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesRussia_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesRussia_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesRussia_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesRussia_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesScotland_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesScotland_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesScotland_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesScotland_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesSlovenia_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesSlovenia_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesSlovenia_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesSlovenia_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesSouthAfrica_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesSouthAfrica_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesSouthAfrica_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesSouthAfrica_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesSpain_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesSpain_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesSpain_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesSpain_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesSweden_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesSweden_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesSweden_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesSweden_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesTurkey_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesTurkey_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesTurkey_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesTurkey_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesUkraine_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesUkraine_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesUkraine_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesUkraine_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesUK_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesUK_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesUK_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesUK_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesUK_Newcastle_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesUK_Newcastle_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesUK_Newcastle_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesUK_Newcastle_NameKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesWales_DescKey {
            get {
                return ResourceManager.GetString("PCSCountriesWales_DescKey", resourceCulture);
            }
        }
        
        public static string PCSCountriesWales_NameKey {
            get {
                return ResourceManager.GetString("PCSCountriesWales_NameKey", resourceCulture);
            }
        }
        
        public static string PCSHighContrastSymbols_DescKey {
            get {
                return ResourceManager.GetString("PCSHighContrastSymbols_DescKey", resourceCulture);
            }
        }
        
        public static string PCSHighContrastSymbols_NameKey {
            get {
                return ResourceManager.GetString("PCSHighContrastSymbols_NameKey", resourceCulture);
            }
        }
        
        public static string PCSSafeguardSymbols_DescKey {
            get {
                return ResourceManager.GetString("PCSSafeguardSymbols_DescKey", resourceCulture);
            }
        }
        
        public static string PCSSafeguardSymbols_NameKey {
            get {
                return ResourceManager.GetString("PCSSafeguardSymbols_NameKey", resourceCulture);
            }
        }
        
        public static string PCSSignLanguageSymbols_DescKey {
            get {
                return ResourceManager.GetString("PCSSignLanguageSymbols_DescKey", resourceCulture);
            }
        }
        
        public static string PCSSignLanguageSymbols_NameKey {
            get {
                return ResourceManager.GetString("PCSSignLanguageSymbols_NameKey", resourceCulture);
            }
        }
        
        public static string Pebble {
            get {
                return ResourceManager.GetString("Pebble", resourceCulture);
            }
        }
        
        public static string PePronunciationEmptyErr {
            get {
                return ResourceManager.GetString("PePronunciationEmptyErr", resourceCulture);
            }
        }
        
        public static string PePronunciationLengthErr {
            get {
                return ResourceManager.GetString("PePronunciationLengthErr", resourceCulture);
            }
        }
        
        public static string PePronunciationSpacesErr {
            get {
                return ResourceManager.GetString("PePronunciationSpacesErr", resourceCulture);
            }
        }
        
        public static string PeriodDelimiter {
            get {
                return ResourceManager.GetString("PeriodDelimiter", resourceCulture);
            }
        }
        
        public static string Periwinkle {
            get {
                return ResourceManager.GetString("Periwinkle", resourceCulture);
            }
        }
        
        public static string PersonalVoices {
            get {
                return ResourceManager.GetString("PersonalVoices", resourceCulture);
            }
        }
        
        public static string PeWordDuplicateErr {
            get {
                return ResourceManager.GetString("PeWordDuplicateErr", resourceCulture);
            }
        }
        
        public static string PeWordEmptyErr {
            get {
                return ResourceManager.GetString("PeWordEmptyErr", resourceCulture);
            }
        }
        
        public static string PeWordLengthErr {
            get {
                return ResourceManager.GetString("PeWordLengthErr", resourceCulture);
            }
        }
        
        public static string PeWordSpacesErr {
            get {
                return ResourceManager.GetString("PeWordSpacesErr", resourceCulture);
            }
        }
        
        public static string PickANewName {
            get {
                return ResourceManager.GetString("PickANewName", resourceCulture);
            }
        }
        
        public static string PickAPhotoTitle {
            get {
                return ResourceManager.GetString("PickAPhotoTitle", resourceCulture);
            }
        }
        
        public static string Pink {
            get {
                return ResourceManager.GetString("Pink", resourceCulture);
            }
        }
        
        public static string Pistachio {
            get {
                return ResourceManager.GetString("Pistachio", resourceCulture);
            }
        }
        
        public static string PlatformDeprecatedMessage {
            get {
                return ResourceManager.GetString("PlatformDeprecatedMessage", resourceCulture);
            }
        }
        
        public static string PlatformDeprecatedTitle {
            get {
                return ResourceManager.GetString("PlatformDeprecatedTitle", resourceCulture);
            }
        }
        
        public static string PlatformVoicesHeader {
            get {
                return ResourceManager.GetString("PlatformVoicesHeader", resourceCulture);
            }
        }
        
        public static string PlayAlarmWhenFinished {
            get {
                return ResourceManager.GetString("PlayAlarmWhenFinished", resourceCulture);
            }
        }
        
        public static string PlayVideoCue {
            get {
                return ResourceManager.GetString("PlayVideoCue", resourceCulture);
            }
        }
        
        public static string PlayYouTubeVideoCmdDescKey {
            get {
                return ResourceManager.GetString("PlayYouTubeVideoCmdDescKey", resourceCulture);
            }
        }
        
        public static string PlayYouTubeVideoCmdNameKey {
            get {
                return ResourceManager.GetString("PlayYouTubeVideoCmdNameKey", resourceCulture);
            }
        }
        
        public static string PoddActivationKeyDescription {
            get {
                return ResourceManager.GetString("PoddActivationKeyDescription", resourceCulture);
            }
        }
        
        public static string PoddNoSpeechSubscriptionDescription {
            get {
                return ResourceManager.GetString("PoddNoSpeechSubscriptionDescription", resourceCulture);
            }
        }
    }
}
