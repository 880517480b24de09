/*
 * Exposes part of the localized UI text as static string properties on the partial Strings class.
 * The keys run from search settings through special settings, plus three volume-alert entries.
 * Every getter does the same single step: it passes its own key literal and the shared
 * resourceCulture field to the shared ResourceManager, then returns whatever string that lookup
 * yields. Nothing is cached in these getters, so each read repeats the lookup and reflects the
 * culture in force at that moment. The properties share no state besides those two members, and
 * they need no call order.
 */
namespace Snap.Core.Locale {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Strings {

        /// <summary>
        /// Resource keys are matched by their exact text, so the literal inside the getter decides
        /// which entry is read, not the property name. Renaming this property alone leaves the
        /// lookup on "SearchSettingsHeader".
        /// </summary>
        public static string SearchSettingsHeader {
            get {
                // When resourceCulture is null, ResourceManager.GetString resolves against the
                // calling thread's CurrentUICulture. The same property can therefore return
                // different text on threads with different UI cultures.
                return ResourceManager.GetString("SearchSettingsHeader", resourceCulture);
            }
        }

        /// <summary>
        /// ResourceManager lookups are case-sensitive unless its IgnoreCase flag is set. A resource
        /// entry spelled with different letter case would not match this key, and the getter would
        /// fall back or return null.
        /// </summary>
        public static string SearchSymbolsPlaceholderText {
            get {
                return ResourceManager.GetString("SearchSymbolsPlaceholderText", resourceCulture);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when no culture in the fallback chain, including the
        /// neutral resources, holds an entry under this key. Callers that concatenate or measure
        /// the result must allow for that.
        /// </summary>
        public static string SearchVoices {
            get {
                return ResourceManager.GetString("SearchVoices", resourceCulture);
            }
        }

        /// <summary>
        /// The text comes back exactly as stored, with no formatting applied here. Supplying
        /// composite-format arguments is the caller's job. If this lookup yields null, passing the
        /// result to string.Format throws ArgumentNullException.
        /// </summary>
        public static string SearchVoicesPlaceholderFormat {
            get {
                return ResourceManager.GetString("SearchVoicesPlaceholderFormat", resourceCulture);
            }
        }

        /// <summary>
        /// Fallback walks from the requested culture to its parent cultures and then to the neutral
        /// resources. For example, a request under es-MX tries es-MX, then es, then the invariant
        /// entry for "Seconds", and returns the first one found.
        /// </summary>
        public static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }

        /// <summary>
        /// Each read repeats the ResourceManager call. Code that uses this text many times in a
        /// loop can keep the returned string, at the cost of missing a culture change made in
        /// between.
        /// </summary>
        public static string Sedona {
            get {
                return ResourceManager.GetString("Sedona", resourceCulture);
            }
        }

        /// <summary>
        /// If the entry stored under this key is not a string, such as an image or byte array,
        /// GetString throws InvalidOperationException instead of returning a value.
        /// </summary>
        public static string SelectActivity {
            get {
                return ResourceManager.GetString("SelectActivity", resourceCulture);
            }
        }

        /// <summary>
        /// If no resources can be located even for the neutral culture, GetString throws
        /// MissingManifestResourceException. So this getter can fail outright instead of returning
        /// null.
        /// </summary>
        public static string SelectAllButtonLabel {
            get {
                return ResourceManager.GetString("SelectAllButtonLabel", resourceCulture);
            }
        }

        /// <summary>
        /// SelectAPageSet and SelectPageSet further down are separate keys. Each resolves its own
        /// entry, so editing the text of one leaves the other unchanged.
        /// </summary>
        public static string SelectAPageSet {
            get {
                return ResourceManager.GetString("SelectAPageSet", resourceCulture);
            }
        }

        public static string SelectASoundFile {
            get {
                return ResourceManager.GetString("SelectASoundFile", resourceCulture);
            }
        }

        /// <summary>
        /// The getter only reads. It never assigns resourceCulture, so choosing the culture stays
        /// with whatever code sets that field before the property is read.
        /// </summary>
        public static string SelectBackupLocation {
            get {
                return ResourceManager.GetString("SelectBackupLocation", resourceCulture);
            }
        }

        public static string SelectBoardmakerActivityTile {
            get {
                return ResourceManager.GetString("SelectBoardmakerActivityTile", resourceCulture);
            }
        }

        public static string SelectBrand {
            get {
                return ResourceManager.GetString("SelectBrand", resourceCulture);
            }
        }

        public static string SelectDeviceType {
            get {
                return ResourceManager.GetString("SelectDeviceType", resourceCulture);
            }
        }

        public static string SelectExportLocation {
            get {
                return ResourceManager.GetString("SelectExportLocation", resourceCulture);
            }
        }

        public static string SelectFolder {
            get {
                return ResourceManager.GetString("SelectFolder", resourceCulture);
            }
        }

        /// <summary>
        /// This label and SelectFromLibraryLabel below are looked up independently. A culture can
        /// supply one while the other falls back to a parent or neutral entry.
        /// </summary>
        public static string SelectFromCameraLabel {
            get {
                return ResourceManager.GetString("SelectFromCameraLabel", resourceCulture);
            }
        }

        public static string SelectFromLibraryLabel {
            get {
                return ResourceManager.GetString("SelectFromLibraryLabel", resourceCulture);
            }
        }

        public static string SelectHere {
            get {
                return ResourceManager.GetString("SelectHere", resourceCulture);
            }
        }

        /// <summary>
        /// Keys that share a prefix are still looked up whole. "Selection" returns only its own
        /// entry and has no bearing on SelectionType, SelectionFeedbackSound or SelectionTypeTitle.
        /// </summary>
        public static string Selection {
            get {
                return ResourceManager.GetString("Selection", resourceCulture);
            }
        }

        public static string SelectionFeedbackSound {
            get {
                return ResourceManager.GetString("SelectionFeedbackSound", resourceCulture);
            }
        }

        public static string SelectionType {
            get {
                return ResourceManager.GetString("SelectionType", resourceCulture);
            }
        }

        public static string SelectionTypeTitle {
            get {
                return ResourceManager.GetString("SelectionTypeTitle", resourceCulture);
            }
        }

        /// <summary>
        /// The instructions and title for language selection are two entries. A change to the
        /// culture between reading them would let the pair come from different languages.
        /// </summary>
        public static string SelectLanguageInstructions {
            get {
                return ResourceManager.GetString("SelectLanguageInstructions", resourceCulture);
            }
        }

        public static string SelectLanguageTitle {
            get {
                return ResourceManager.GetString("SelectLanguageTitle", resourceCulture);
            }
        }

        public static string SelectMultipleButtonLabel {
            get {
                return ResourceManager.GetString("SelectMultipleButtonLabel", resourceCulture);
            }
        }

        /// <summary>
        /// The string is returned as stored. Whether it holds placeholders depends only on the
        /// resource entry, not on anything this getter does.
        /// </summary>
        public static string SelectPageBundleFileFormat {
            get {
                return ResourceManager.GetString("SelectPageBundleFileFormat", resourceCulture);
            }
        }

        public static string SelectPageBundleFromMyTobiiPeltemex {
            get {
                return ResourceManager.GetString("SelectPageBundleFromMyTobiiPeltemex", resourceCulture);
            }
        }

        public static string SelectPageSet {
            get {
                return ResourceManager.GetString("SelectPageSet", resourceCulture);
            }
        }

        public static string SelectPageSetFileFormat {
            get {
                return ResourceManager.GetString("SelectPageSetFileFormat", resourceCulture);
            }
        }

        /// <summary>
        /// No arguments are substituted here. The entry's placeholders, if any, must match the
        /// argument count the caller passes; otherwise string.Format throws FormatException at the
        /// call site.
        /// </summary>
        public static string SelectPageSetInstructionsFormat {
            get {
                return ResourceManager.GetString("SelectPageSetInstructionsFormat", resourceCulture);
            }
        }

        public static string SelectPageSetToDownload {
            get {
                return ResourceManager.GetString("SelectPageSetToDownload", resourceCulture);
            }
        }

        public static string SelectPagesToPrintTitle {
            get {
                return ResourceManager.GetString("SelectPagesToPrintTitle", resourceCulture);
            }
        }

        public static string SelectPageToLinkTo {
            get {
                return ResourceManager.GetString("SelectPageToLinkTo", resourceCulture);
            }
        }

        public static string SelectPrintOptionsTitle {
            get {
                return ResourceManager.GetString("SelectPrintOptionsTitle", resourceCulture);
            }
        }

        public static string SelectScanGroupInstruction {
            get {
                return ResourceManager.GetString("SelectScanGroupInstruction", resourceCulture);
            }
        }

        /// <summary>
        /// Despite the Key suffix in the property name, the getter returns the localized text
        /// stored under that key, not the key string itself.
        /// </summary>
        public static string SelectTextCmdDescKey {
            get {
                return ResourceManager.GetString("SelectTextCmdDescKey", resourceCulture);
            }
        }

        public static string SelectTextCmdNameKey {
            get {
                return ResourceManager.GetString("SelectTextCmdNameKey", resourceCulture);
            }
        }

        /// <summary>
        /// The underscore is part of the key literal, so the resource entry must carry it exactly.
        /// "SelectTextOptionCancel" would not match.
        /// </summary>
        public static string SelectTextOption_Cancel {
            get {
                return ResourceManager.GetString("SelectTextOption_Cancel", resourceCulture);
            }
        }

        /// <summary>
        /// Each SelectTextOption entry from here down to SelectAll is its own key, with no shared
        /// table or enumeration. Adding an option needs both a new resource entry and a matching
        /// getter.
        /// </summary>
        public static string SelectTextOption_ExtendBackward {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendBackward", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendBeginningOfLine {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendBeginningOfLine", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendBeginningOfMessageWindow {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendBeginningOfMessageWindow", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendDown {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendDown", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendEndOfLine {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendEndOfLine", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendEndOfMessageWindow {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendEndOfMessageWindow", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendForward {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendForward", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendNextSentence {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendNextSentence", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendNextWord {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendNextWord", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendPageDown {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendPageDown", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendPageUp {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendPageUp", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendPrevSentence {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendPrevSentence", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendPrevWord {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendPrevWord", resourceCulture);
            }
        }

        public static string SelectTextOption_ExtendUp {
            get {
                return ResourceManager.GetString("SelectTextOption_ExtendUp", resourceCulture);
            }
        }

        /// <summary>
        /// The Move entries that start here are separate keys from the Extend entries above, even
        /// where the rest of the name matches. For example, MoveForward and ExtendForward never
        /// share text through this code.
        /// </summary>
        public static string SelectTextOption_MoveBackward {
            get {
                return ResourceManager.GetString("SelectTextOption_MoveBackward", resourceCulture);
            }
        }

        public static string SelectTextOption_MoveDown {
            get {
                return ResourceManager.GetString("SelectTextOption_MoveDown", resourceCulture);
            }
        }

        public static string SelectTextOption_MoveForward {
            get {
                return ResourceManager.GetString("SelectTextOption_MoveForward", resourceCulture);
            }
        }

        public static string SelectTextOption_MoveNextSentence {
            get {
                return ResourceManager.GetString("SelectTextOption_MoveNextSentence", resourceCulture);
            }
        }

        public static string SelectTextOption_MoveNextWord {
            get {
                return ResourceManager.GetString("SelectTextOption_MoveNextWord", resourceCulture);
            }
        }

        public static string SelectTextOption_MovePrevSentence {
            get {
                return ResourceManager.GetString("SelectTextOption_MovePrevSentence", resourceCulture);
            }
        }

        public static string SelectTextOption_MovePrevWord {
            get {
                return ResourceManager.GetString("SelectTextOption_MovePrevWord", resourceCulture);
            }
        }

        public static string SelectTextOption_MoveUp {
            get {
                return ResourceManager.GetString("SelectTextOption_MoveUp", resourceCulture);
            }
        }

        public static string SelectTextOption_SelectAll {
            get {
                return ResourceManager.GetString("SelectTextOption_SelectAll", resourceCulture);
            }
        }

        /// <summary>
        /// "Send" and "SendFeedback" are unrelated lookups. The shorter key is not a fallback for
        /// the longer one when the longer entry is absent.
        /// </summary>
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }

        public static string SendACopyOfPageSet {
            get {
                return ResourceManager.GetString("SendACopyOfPageSet", resourceCulture);
            }
        }

        public static string SendFeedback {
            get {
                return ResourceManager.GetString("SendFeedback", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the message text only. This getter performs no connectivity check, and reading
        /// it has no effect on any network state.
        /// </summary>
        public static string SendFeedbackErrorNoConnection {
            get {
                return ResourceManager.GetString("SendFeedbackErrorNoConnection", resourceCulture);
            }
        }

        /// <summary>
        /// This description and the name key that follows form a pair. Each is fetched on its own,
        /// so one may come from the requested culture while the other comes from the neutral
        /// resources.
        /// </summary>
        public static string SendGoogleAssistantCmdDescKey {
            get {
                return ResourceManager.GetString("SendGoogleAssistantCmdDescKey", resourceCulture);
            }
        }

        public static string SendGoogleAssistantCmdNameKey {
            get {
                return ResourceManager.GetString("SendGoogleAssistantCmdNameKey", resourceCulture);
            }
        }

        public static string SendingFeedback {
            get {
                return ResourceManager.GetString("SendingFeedback", resourceCulture);
            }
        }

        public static string SendingTestSignals {
            get {
                return ResourceManager.GetString("SendingTestSignals", resourceCulture);
            }
        }

        public static string SendIrSignalCmdDescKey {
            get {
                return ResourceManager.GetString("SendIrSignalCmdDescKey", resourceCulture);
            }
        }

        public static string SendIrSignalCmdNameKey {
            get {
                return ResourceManager.GetString("SendIrSignalCmdNameKey", resourceCulture);
            }
        }

        public static string SendNewPasswordTitle {
            get {
                return ResourceManager.GetString("SendNewPasswordTitle", resourceCulture);
            }
        }

        public static string SendSymbolFeedback {
            get {
                return ResourceManager.GetString("SendSymbolFeedback", resourceCulture);
            }
        }

        /// <summary>
        /// The digit is part of the key text, so the resource entry must include it to be found.
        /// </summary>
        public static string SensoryEyeFx2NotAvailable {
            get {
                return ResourceManager.GetString("SensoryEyeFx2NotAvailable", resourceCulture);
            }
        }

        public static string Sepia {
            get {
                return ResourceManager.GetString("Sepia", resourceCulture);
            }
        }

        /// <summary>
        /// Both this label and SetAccessTimeDescriptionFormat below are returned unformatted. The
        /// caller supplies any value substituted into them.
        /// </summary>
        public static string SetAccessTimeButtonLabelFormat {
            get {
                return ResourceManager.GetString("SetAccessTimeButtonLabelFormat", resourceCulture);
            }
        }

        public static string SetAccessTimeCmdDescKey {
            get {
                return ResourceManager.GetString("SetAccessTimeCmdDescKey", resourceCulture);
            }
        }

        public static string SetAccessTimeCmdNameKey {
            get {
                return ResourceManager.GetString("SetAccessTimeCmdNameKey", resourceCulture);
            }
        }

        /// <summary>
        /// A null result from this lookup reaches the caller unchanged. Format calls built on it
        /// throw rather than printing an empty description.
        /// </summary>
        public static string SetAccessTimeDescriptionFormat {
            get {
                return ResourceManager.GetString("SetAccessTimeDescriptionFormat", resourceCulture);
            }
        }

        public static string SetOptimizedGridSizesLabel {
            get {
                return ResourceManager.GetString("SetOptimizedGridSizesLabel", resourceCulture);
            }
        }

        public static string SettingsCue {
            get {
                return ResourceManager.GetString("SettingsCue", resourceCulture);
            }
        }

        public static string SetTouchAccessibleActions {
            get {
                return ResourceManager.GetString("SetTouchAccessibleActions", resourceCulture);
            }
        }

        /// <summary>
        /// The name and description keys for the custom volume command are spelled differently: one
        /// ends in CmdNameKey and the other in DescNameKey. Each getter must keep its exact literal
        /// to stay on its own entry.
        /// </summary>
        public static string SetVolumeCustomCmdNameKey {
            get {
                return ResourceManager.GetString("SetVolumeCustomCmdNameKey", resourceCulture);
            }
        }

        public static string SetVolumeCustomDescNameKey {
            get {
                return ResourceManager.GetString("SetVolumeCustomDescNameKey", resourceCulture);
            }
        }

        public static string SetVolumeCustomDialogTitle {
            get {
                return ResourceManager.GetString("SetVolumeCustomDialogTitle", resourceCulture);
            }
        }

        /// <summary>
        /// The getter returns text only and derives no numeric value. Code that needs the
        /// percentage as a number should not parse this string, since its wording and symbol
        /// placement can differ by culture.
        /// </summary>
        public static string SeventyFive_Percent {
            get {
                return ResourceManager.GetString("SeventyFive_Percent", resourceCulture);
            }
        }

        public static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }

        /// <summary>
        /// The trailing digits are part of the key text. The description and name here end in
        /// different digits, so each must match its own resource entry exactly.
        /// </summary>
        public static string ShareCmdDescKey2 {
            get {
                return ResourceManager.GetString("ShareCmdDescKey2", resourceCulture);
            }
        }

        public static string ShareCmdNameKey3 {
            get {
                return ResourceManager.GetString("ShareCmdNameKey3", resourceCulture);
            }
        }

        /// <summary>
        /// Returned without substitution. Any name placed into it is supplied by the caller at
        /// display time.
        /// </summary>
        public static string SharedByFormat {
            get {
                return ResourceManager.GetString("SharedByFormat", resourceCulture);
            }
        }

        public static string SharedWithMe {
            get {
                return ResourceManager.GetString("SharedWithMe", resourceCulture);
            }
        }

        public static string ShareMessageBarButtonLabel {
            get {
                return ResourceManager.GetString("ShareMessageBarButtonLabel", resourceCulture);
            }
        }

        public static string ShareMessageWindowDescription2 {
            get {
                return ResourceManager.GetString("ShareMessageWindowDescription2", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the stored message for this key and does not inspect any message window's
        /// contents. Deciding when this text applies is left to the caller.
        /// </summary>
        public static string ShareMessageWindowEmptyMessage {
            get {
                return ResourceManager.GetString("ShareMessageWindowEmptyMessage", resourceCulture);
            }
        }

        public static string ShareMessageWindowTitle {
            get {
                return ResourceManager.GetString("ShareMessageWindowTitle", resourceCulture);
            }
        }

        public static string ShareOther {
            get {
                return ResourceManager.GetString("ShareOther", resourceCulture);
            }
        }

        public static string SharePageSetCopyTitle {
            get {
                return ResourceManager.GetString("SharePageSetCopyTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Several SharePageSet entries sit next to each other but are looked up one at a time.
        /// None of them is built from another.
        /// </summary>
        public static string SharePageSetForSyncingInfo {
            get {
                return ResourceManager.GetString("SharePageSetForSyncingInfo", resourceCulture);
            }
        }

        public static string SharePageSetPrompt {
            get {
                return ResourceManager.GetString("SharePageSetPrompt", resourceCulture);
            }
        }

        public static string SharePageSetSyncTitle {
            get {
                return ResourceManager.GetString("SharePageSetSyncTitle", resourceCulture);
            }
        }

        public static string SharePagesPrompt {
            get {
                return ResourceManager.GetString("SharePagesPrompt", resourceCulture);
            }
        }

        public static string SharePagesTitle {
            get {
                return ResourceManager.GetString("SharePagesTitle", resourceCulture);
            }
        }

        public static string ShareVocabListDescription {
            get {
                return ResourceManager.GetString("ShareVocabListDescription", resourceCulture);
            }
        }

        public static string ShareVocabListTitle {
            get {
                return ResourceManager.GetString("ShareVocabListTitle", resourceCulture);
            }
        }

        public static string ShareWhiteboardDescription {
            get {
                return ResourceManager.GetString("ShareWhiteboardDescription", resourceCulture);
            }
        }

        public static string ShareWhiteboardTitle {
            get {
                return ResourceManager.GetString("ShareWhiteboardTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Like SharedByFormat above, the text is returned raw. Both entries take whatever
        /// arguments the caller provides.
        /// </summary>
        public static string SharingFormat {
            get {
                return ResourceManager.GetString("SharingFormat", resourceCulture);
            }
        }

        public static string ShortcutsNotAvailable {
            get {
                return ResourceManager.GetString("ShortcutsNotAvailable", resourceCulture);
            }
        }

        /// <summary>
        /// The underscore and suffix belong to the key. A resource entry named "ShowAll" would not
        /// satisfy this lookup.
        /// </summary>
        public static string ShowAll_On {
            get {
                return ResourceManager.GetString("ShowAll_On", resourceCulture);
            }
        }

        public static string ShowButtonModelingUsageCounts {
            get {
                return ResourceManager.GetString("ShowButtonModelingUsageCounts", resourceCulture);
            }
        }

        public static string ShowButtonUsageCounts {
            get {
                return ResourceManager.GetString("ShowButtonUsageCounts", resourceCulture);
            }
        }

        public static string ShowCursorInMessageWindowTitle {
            get {
                return ResourceManager.GetString("ShowCursorInMessageWindowTitle", resourceCulture);
            }
        }

        public static string ShowInflectedWord {
            get {
                return ResourceManager.GetString("ShowInflectedWord", resourceCulture);
            }
        }

        /// <summary>
        /// ShowLess and ShowMore further down are independent keys. A caller toggling between them
        /// performs a separate lookup for each state.
        /// </summary>
        public static string ShowLess {
            get {
                return ResourceManager.GetString("ShowLess", resourceCulture);
            }
        }

        /// <summary>
        /// The trailing digit is part of the key, so the entry must be named with it.
        /// </summary>
        public static string ShowLightbulbInTopBar2 {
            get {
                return ResourceManager.GetString("ShowLightbulbInTopBar2", resourceCulture);
            }
        }

        public static string ShowMessageWindowText {
            get {
                return ResourceManager.GetString("ShowMessageWindowText", resourceCulture);
            }
        }

        public static string ShowMore {
            get {
                return ResourceManager.GetString("ShowMore", resourceCulture);
            }
        }

        public static string ShowOutlineFeedback {
            get {
                return ResourceManager.GetString("ShowOutlineFeedback", resourceCulture);
            }
        }

        public static string ShowSpokenText {
            get {
                return ResourceManager.GetString("ShowSpokenText", resourceCulture);
            }
        }

        public static string ShowTopBarDataTrackingButton {
            get {
                return ResourceManager.GetString("ShowTopBarDataTrackingButton", resourceCulture);
            }
        }

        public static string ShowTrackStatusTitle {
            get {
                return ResourceManager.GetString("ShowTrackStatusTitle", resourceCulture);
            }
        }

        /// <summary>
        /// The button label, description and name for this command are three separate keys. Each
        /// getter returns only its own entry and triggers no device action.
        /// </summary>
        public static string ShutdownDeviceBtnLabel {
            get {
                return ResourceManager.GetString("ShutdownDeviceBtnLabel", resourceCulture);
            }
        }

        public static string ShutdownDeviceCmdDescKey {
            get {
                return ResourceManager.GetString("ShutdownDeviceCmdDescKey", resourceCulture);
            }
        }

        public static string ShutdownDeviceCmdNameKey {
            get {
                return ResourceManager.GetString("ShutdownDeviceCmdNameKey", resourceCulture);
            }
        }

        public static string SignInTitle {
            get {
                return ResourceManager.GetString("SignInTitle", resourceCulture);
            }
        }

        public static string Silk {
            get {
                return ResourceManager.GetString("Silk", resourceCulture);
            }
        }

        public static string Silver {
            get {
                return ResourceManager.GetString("Silver", resourceCulture);
            }
        }

        public static string SilverGreen {
            get {
                return ResourceManager.GetString("SilverGreen", resourceCulture);
            }
        }

        public static string SizeTitle {
            get {
                return ResourceManager.GetString("SizeTitle", resourceCulture);
            }
        }

        /// <summary>
        /// SkinColor1 through SkinColor6 are six separate getters, not an indexed lookup. Code that
        /// selects one by number must map that number to the property itself, and a seventh entry
        /// would need its own getter.
        /// </summary>
        public static string SkinColor1 {
            get {
                return ResourceManager.GetString("SkinColor1", resourceCulture);
            }
        }

        public static string SkinColor2 {
            get {
                return ResourceManager.GetString("SkinColor2", resourceCulture);
            }
        }

        public static string SkinColor3 {
            get {
                return ResourceManager.GetString("SkinColor3", resourceCulture);
            }
        }

        public static string SkinColor4 {
            get {
                return ResourceManager.GetString("SkinColor4", resourceCulture);
            }
        }

        public static string SkinColor5 {
            get {
                return ResourceManager.GetString("SkinColor5", resourceCulture);
            }
        }

        public static string SkinColor6 {
            get {
                return ResourceManager.GetString("SkinColor6", resourceCulture);
            }
        }

        /// <summary>
        /// The title is looked up under its own key and is not derived from any of the numbered
        /// SkinColor entries.
        /// </summary>
        public static string SkinColorTitle {
            get {
                return ResourceManager.GetString("SkinColorTitle", resourceCulture);
            }
        }

        public static string SkipBackCue {
            get {
                return ResourceManager.GetString("SkipBackCue", resourceCulture);
            }
        }

        public static string SkipForwardCue {
            get {
                return ResourceManager.GetString("SkipForwardCue", resourceCulture);
            }
        }

        public static string SkipTitle {
            get {
                return ResourceManager.GetString("SkipTitle", resourceCulture);
            }
        }

        public static string SkyBlue {
            get {
                return ResourceManager.GetString("SkyBlue", resourceCulture);
            }
        }

        /// <summary>
        /// Only text is returned. This getter and its description and name neighbours do nothing to
        /// the device's power state.
        /// </summary>
        public static string SleepDeviceBtnLabel {
            get {
                return ResourceManager.GetString("SleepDeviceBtnLabel", resourceCulture);
            }
        }

        public static string SleepDeviceCmdDescKey {
            get {
                return ResourceManager.GetString("SleepDeviceCmdDescKey", resourceCulture);
            }
        }

        public static string SleepDeviceCmdNameKey {
            get {
                return ResourceManager.GetString("SleepDeviceCmdNameKey", resourceCulture);
            }
        }

        public static string SleepOnGazeUnavailable {
            get {
                return ResourceManager.GetString("SleepOnGazeUnavailable", resourceCulture);
            }
        }

        public static string Slow {
            get {
                return ResourceManager.GetString("Slow", resourceCulture);
            }
        }

        public static string SmallTitle {
            get {
                return ResourceManager.GetString("SmallTitle", resourceCulture);
            }
        }

        public static string SmartSymLayoutTitle {
            get {
                return ResourceManager.GetString("SmartSymLayoutTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Each layout name has a matching _Description key. The two are fetched independently, so
        /// a culture may provide one while the other falls back to a parent or neutral entry.
        /// </summary>
        public static string SmartSymLayout_ImageOnly {
            get {
                return ResourceManager.GetString("SmartSymLayout_ImageOnly", resourceCulture);
            }
        }

        public static string SmartSymLayout_ImageOnly_Description {
            get {
                return ResourceManager.GetString("SmartSymLayout_ImageOnly_Description", resourceCulture);
            }
        }

        /// <summary>
        /// The positional words are part of the key literal. "TextBottomImageTop" and
        /// "TextTopImageBottom" are different entries and cannot be swapped by reordering anything
        /// here.
        /// </summary>
        public static string SmartSymLayout_TextBottomImageTop {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextBottomImageTop", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextBottomImageTop_Description {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextBottomImageTop_Description", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextLeftImageRight {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextLeftImageRight", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextLeftImageRight_Description {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextLeftImageRight_Description", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextOnly {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextOnly", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextOnly_Description {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextOnly_Description", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextRightImageLeft {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextRightImageLeft", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextRightImageLeft_Description {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextRightImageLeft_Description", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextTopImageBottom {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextTopImageBottom", resourceCulture);
            }
        }

        public static string SmartSymLayout_TextTopImageBottom_Description {
            get {
                return ResourceManager.GetString("SmartSymLayout_TextTopImageBottom_Description", resourceCulture);
            }
        }

        public static string Smoke {
            get {
                return ResourceManager.GetString("Smoke", resourceCulture);
            }
        }

        /// <summary>
        /// The _DescKey and _NameKey suffixes are part of the resource keys. The getter returns the
        /// text those entries hold, not the suffixed names.
        /// </summary>
        public static string SnapAphasiaPhotos_DescKey {
            get {
                return ResourceManager.GetString("SnapAphasiaPhotos_DescKey", resourceCulture);
            }
        }

        public static string SnapAphasiaPhotos_NameKey {
            get {
                return ResourceManager.GetString("SnapAphasiaPhotos_NameKey", resourceCulture);
            }
        }

        public static string SnapCoreSymbolsDescription {
            get {
                return ResourceManager.GetString("SnapCoreSymbolsDescription", resourceCulture);
            }
        }

        public static string SnapCoreSymbolsName {
            get {
                return ResourceManager.GetString("SnapCoreSymbolsName", resourceCulture);
            }
        }

        public static string SnapExtendedSymbols_DescKey {
            get {
                return ResourceManager.GetString("SnapExtendedSymbols_DescKey", resourceCulture);
            }
        }

        public static string SnapExtendedSymbols_NameKey {
            get {
                return ResourceManager.GetString("SnapExtendedSymbols_NameKey", resourceCulture);
            }
        }

        public static string SnapPagePrintingTaskName {
            get {
                return ResourceManager.GetString("SnapPagePrintingTaskName", resourceCulture);
            }
        }

        /// <summary>
        /// SnapTour and the tour entries that follow are all separate lookups. Reading them in
        /// sequence does not guarantee one language if resourceCulture changes between reads.
        /// </summary>
        public static string SnapTour {
            get {
                return ResourceManager.GetString("SnapTour", resourceCulture);
            }
        }

        public static string SnapTourDesc {
            get {
                return ResourceManager.GetString("SnapTourDesc", resourceCulture);
            }
        }

        public static string SnapTourDragDrop {
            get {
                return ResourceManager.GetString("SnapTourDragDrop", resourceCulture);
            }
        }

        public static string SnapTourEditMode {
            get {
                return ResourceManager.GetString("SnapTourEditMode", resourceCulture);
            }
        }

        public static string SnapTourMessagebar {
            get {
                return ResourceManager.GetString("SnapTourMessagebar", resourceCulture);
            }
        }

        public static string SnapTourSearch {
            get {
                return ResourceManager.GetString("SnapTourSearch", resourceCulture);
            }
        }

        public static string SnapTourSecondaryDisplayIndicator {
            get {
                return ResourceManager.GetString("SnapTourSecondaryDisplayIndicator", resourceCulture);
            }
        }

        public static string SnapTourSecondaryDisplayMirror {
            get {
                return ResourceManager.GetString("SnapTourSecondaryDisplayMirror", resourceCulture);
            }
        }

        public static string SnapTourSettings {
            get {
                return ResourceManager.GetString("SnapTourSettings", resourceCulture);
            }
        }

        public static string SnapTourSpeechDisabled {
            get {
                return ResourceManager.GetString("SnapTourSpeechDisabled", resourceCulture);
            }
        }

        public static string SnapTourSwipe {
            get {
                return ResourceManager.GetString("SnapTourSwipe", resourceCulture);
            }
        }

        public static string SnapTourSwipeNoToolbar {
            get {
                return ResourceManager.GetString("SnapTourSwipeNoToolbar", resourceCulture);
            }
        }

        public static string SnapTourSync {
            get {
                return ResourceManager.GetString("SnapTourSync", resourceCulture);
            }
        }

        public static string SnapTourToolbar {
            get {
                return ResourceManager.GetString("SnapTourToolbar", resourceCulture);
            }
        }

        public static string SnapTourTopbar {
            get {
                return ResourceManager.GetString("SnapTourTopbar", resourceCulture);
            }
        }

        public static string SnapTourVocabPlanner {
            get {
                return ResourceManager.GetString("SnapTourVocabPlanner", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the display text for this entry. Nothing here builds, parses or opens a URI.
        /// </summary>
        public static string SnapUriType_AccessMethods {
            get {
                return ResourceManager.GetString("SnapUriType_AccessMethods", resourceCulture);
            }
        }

        public static string SnapUriType_Eula {
            get {
                return ResourceManager.GetString("SnapUriType_Eula", resourceCulture);
            }
        }

        public static string SnapUriType_GetPathways {
            get {
                return ResourceManager.GetString("SnapUriType_GetPathways", resourceCulture);
            }
        }

        public static string SnapUriType_Introduction {
            get {
                return ResourceManager.GetString("SnapUriType_Introduction", resourceCulture);
            }
        }

        public static string SnapUriType_Knowledge {
            get {
                return ResourceManager.GetString("SnapUriType_Knowledge", resourceCulture);
            }
        }

        public static string SnapUriType_PathwaysIntro {
            get {
                return ResourceManager.GetString("SnapUriType_PathwaysIntro", resourceCulture);
            }
        }

        public static string SnapUriType_Tour {
            get {
                return ResourceManager.GetString("SnapUriType_Tour", resourceCulture);
            }
        }

        public static string SnapUriType_UserManual {
            get {
                return ResourceManager.GetString("SnapUriType_UserManual", resourceCulture);
            }
        }

        public static string Snow {
            get {
                return ResourceManager.GetString("Snow", resourceCulture);
            }
        }

        public static string SoftwareReleaseNotes {
            get {
                return ResourceManager.GetString("SoftwareReleaseNotes", resourceCulture);
            }
        }

        /// <summary>
        /// Looked up like any other entry. The value is whatever the resource holds under this key,
        /// and the getter adds nothing to it.
        /// </summary>
        public static string SoundPickerDialogDummyItem {
            get {
                return ResourceManager.GetString("SoundPickerDialogDummyItem", resourceCulture);
            }
        }

        public static string SoundPickerDialogTitle {
            get {
                return ResourceManager.GetString("SoundPickerDialogTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the resource text stored under the key "Space", not a literal space character.
        /// </summary>
        public static string Space {
            get {
                return ResourceManager.GetString("Space", resourceCulture);
            }
        }

        /// <summary>
        /// The text follows resourceCulture, not the language it names. Under a German UI culture,
        /// for instance, it comes from the German resources when they contain this key.
        /// </summary>
        public static string SpanishLatinAmerica {
            get {
                return ResourceManager.GetString("SpanishLatinAmerica", resourceCulture);
            }
        }

        public static string SpeakCharacters {
            get {
                return ResourceManager.GetString("SpeakCharacters", resourceCulture);
            }
        }

        public static string SpeakFullCue {
            get {
                return ResourceManager.GetString("SpeakFullCue", resourceCulture);
            }
        }

        public static string SpeakHeaders {
            get {
                return ResourceManager.GetString("SpeakHeaders", resourceCulture);
            }
        }

        public static string Speaking {
            get {
                return ResourceManager.GetString("Speaking", resourceCulture);
            }
        }

        public static string SpeakingActivationKeyDescription {
            get {
                return ResourceManager.GetString("SpeakingActivationKeyDescription", resourceCulture);
            }
        }

        /// <summary>
        /// The property name ends in NameKey, but the getter returns the localized text for that
        /// key, not the key itself.
        /// </summary>
        public static string SpeakingCmdCategoryNameKey {
            get {
                return ResourceManager.GetString("SpeakingCmdCategoryNameKey", resourceCulture);
            }
        }

        public static string SpeakingPurchaseName {
            get {
                return ResourceManager.GetString("SpeakingPurchaseName", resourceCulture);
            }
        }

        public static string SpeakingVoice {
            get {
                return ResourceManager.GetString("SpeakingVoice", resourceCulture);
            }
        }

        public static string SpeakingVoiceTitle {
            get {
                return ResourceManager.GetString("SpeakingVoiceTitle", resourceCulture);
            }
        }

        public static string SpeakMessageBarButtonLabel {
            get {
                return ResourceManager.GetString("SpeakMessageBarButtonLabel", resourceCulture);
            }
        }

        public static string SpeakMessageWindowCmdDescKey {
            get {
                return ResourceManager.GetString("SpeakMessageWindowCmdDescKey", resourceCulture);
            }
        }

        public static string SpeakMessageWindowCmdNameKey {
            get {
                return ResourceManager.GetString("SpeakMessageWindowCmdNameKey", resourceCulture);
            }
        }

        public static string SpeakOnInsertToMessageWindow {
            get {
                return ResourceManager.GetString("SpeakOnInsertToMessageWindow", resourceCulture);
            }
        }

        /// <summary>
        /// The digit is part of both this key and SpeakSentenceCmdNameKey2 below. Each getter keeps
        /// its own literal, so the entries must be named to match.
        /// </summary>
        public static string SpeakSentenceCmdDescKey2 {
            get {
                return ResourceManager.GetString("SpeakSentenceCmdDescKey2", resourceCulture);
            }
        }

        public static string SpeakSentenceCmdNameKey2 {
            get {
                return ResourceManager.GetString("SpeakSentenceCmdNameKey2", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the title text only. The lookup runs again each time the property is read.
        /// </summary>
        public static string SpecialSettingsTitle {
            get {
                return ResourceManager.GetString("SpecialSettingsTitle", resourceCulture);
            }
        }

        /// <summary>
        /// The order in which properties are declared plays no part in lookup. These three alert
        /// entries resolve by key alone, wherever they sit in the class.
        /// </summary>
        public static string AlertMaxVolumeThresholdContinueButtonText {
            get {
                return ResourceManager.GetString("AlertMaxVolumeThresholdContinueButtonText", resourceCulture);
            }
        }

        /// <summary>
        /// Returned as stored. The message is not built from the continue-button or title entries
        /// around it.
        /// </summary>
        public static string AlertMaxVolumeThresholdMessageText {
            get {
                return ResourceManager.GetString("AlertMaxVolumeThresholdMessageText", resourceCulture);
            }
        }

        /// <summary>
        /// A missing entry here yields null like any other key in this class. A dialog built from
        /// it would receive a null title unless the caller checks.
        /// </summary>
        public static string AlertMaxVolumeThresholdTitle {
            get {
                return ResourceManager.GetString("AlertMaxVolumeThresholdTitle", resourceCulture);
            }
        }
    }
}
