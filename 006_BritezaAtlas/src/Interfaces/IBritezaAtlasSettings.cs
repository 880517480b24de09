/*
 * Contract for user preferences. It inherits INotifyPropertyChanged, so every implementation
 * exposes a PropertyChanged event for its setting changes. The properties cover label font size
 * and speech voice, word prediction, message window behavior and print margins, languages for
 * lines and search, symbol ordering, library and filtering options, text-to-speech highlighting,
 * access highlighting and switch keys, and the timing and pattern values for each input method.
 * Enum-typed properties use enums from this namespace, and color properties use BritezaAtlasColor
 * from Briteza.Atlas.Types.
 */
using System.ComponentModel;
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasSettings : INotifyPropertyChanged
	{
		int LabelFontSize { get; set; }

		string SpeechVoice { get; set; }

		bool PredictEnabled { get; set; }

		bool PredictSymbols { get; set; }

		bool PredictOnlyOnce { get; set; }

		bool MsgWndUseSymbols { get; set; }

		bool MsgWndAutoExpandAbbrs { get; set; }

		bool MsgWndCheckSpelling { get; set; }

		bool MsgWndSuggestSpelling { get; set; }

		bool MsgWndAutoCapitalize { get; set; }

		bool MsgWndAutoSpace { get; set; }

		bool MsgWndClearAfterSpeech { get; set; }

		bool MsgWndSpeakOnEntry { get; set; }

		int SystemKeyboardPageId { get; set; }

		string Line1Language { get; set; }

		string Line2Language { get; set; }

		string SearchLanguage { get; set; }

		string DefaultHeritageSource { get; set; }

		string SymbolOrderFamilies { get; set; }

		string SymbolOrderForm { get; set; }

		string SymbolOrderGender { get; set; }

		string SymbolOrderSkin { get; set; }

		string SymbolOrderAge { get; set; }

		string SymbolLibrarySettings { get; set; }

		bool SymbolUseMono { get; set; }

		/// <summary>
		/// Takes a BritezaAtlasSymbolMaturityFilter value: All (0), HideExplicit or HideWords.
		/// </summary>
		BritezaAtlasSymbolMaturityFilter SymbolMaturityFilter { get; set; }

		bool SymbolateSaveDefaultOnly { get; set; }

		bool SymbolateSupplementWithSearch { get; set; }

		bool MsgWndPrintLandscape { get; set; }

		int MsgWndPrintMarginTop { get; set; }

		int MsgWndPrintMarginLeft { get; set; }

		int MsgWndPrintMarginBottom { get; set; }

		int MsgWndPrintMarginRight { get; set; }

		BritezaAtlasTTSHighlightType TextHighlightType { get; set; }

		/// <summary>
		/// Both style slots use BritezaAtlasTTSRangeHighlightType. TextHighlightColor1 and
		/// TextHighlightColor2 below are typed separately as BritezaAtlasColor.
		/// </summary>
		BritezaAtlasTTSRangeHighlightType TextHighlightStyle1 { get; set; }

		BritezaAtlasTTSRangeHighlightType TextHighlightStyle2 { get; set; }

		BritezaAtlasColor TextHighlightColor1 { get; set; }

		BritezaAtlasColor TextHighlightColor2 { get; set; }

		/// <summary>
		/// Holds one of the BritezaAtlasInputMethodType values. The Null member is the enum's 0
		/// default.
		/// </summary>
		BritezaAtlasInputMethodType InputMethodType { get; set; }

		BritezaAtlasColor AccessHighlightColor { get; set; }

		/// <summary>
		/// Typed BritezaAtlasHighlightStyle, from the Interfaces enums, and not
		/// BritezaAtlasAccessHighlightType from Briteza.Atlas.Types, although both have similar
		/// members.
		/// </summary>
		BritezaAtlasHighlightStyle AccessHighlightStyle { get; set; }

		/// <summary>
		/// The two switch keys, taken from BritezaAtlasSwitchHotKey.
		/// </summary>
		BritezaAtlasSwitchHotKey AccessSwitch1Key { get; set; }

		BritezaAtlasSwitchHotKey AccessSwitch2Key { get; set; }

		bool SpeakAudioCue { get; set; }

		int TouchEnterHoldTime { get; set; }

		int TouchEnterReleaseTime { get; set; }

		int TouchExitHoldTime { get; set; }

		int TouchExitReleaseTime { get; set; }

		int MousePauseDwellTime { get; set; }

		/// <summary>
		/// Takes Pause (0) or ExternalSwitch from BritezaAtlasMousePauseSelectType.
		/// </summary>
		BritezaAtlasMousePauseSelectType MousePauseSelectionType { get; set; }

		int ScanningHoldTime { get; set; }

		int ScanningReleaseTime { get; set; }

		BritezaAtlasScanType ScanningScanType { get; set; }

		BritezaAtlasScanPattern ScanningScanPattern { get; set; }

		int ScanningAutoScanSpeed { get; set; }

		int ScanningNumPasses { get; set; }

		bool ScanningZoom { get; set; }

		BritezaAtlasScanMenuLayout ScanningMenuLayout { get; set; }

		/// <summary>
		/// Typed BritezaAtlasScanAction (Up, Reset, Cancel). This enum declares no explicit 0
		/// member, so Up is its default.
		/// </summary>
		BritezaAtlasScanAction ScanningPostPassAction { get; set; }
	}
}
