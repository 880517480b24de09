using System;

namespace PelteMex.Core
{
	/// <summary>
	/// Values are implicit and counted from zero, so reordering these members changes the integer
	/// each one converts to.
	/// </summary>
	public enum SpeechEffect
	{
		Cough,
		Cry,
		Eh,
		Kiss,
		Laugh,
		Mmm,
		Oh,
		Sniff,
		Swallow,
		Throat,
		Whistle,
		Yawn
	}

	public enum TTSHighlightType
	{
		None,
		HighlightWord,
		HighlightWordAndSymbol,
		HighlightSentence,
		HighlightSentenceAndWord,
		/// <summary>
		/// The paragraph being spoken is shown in yellow; the settings' default.
		/// </summary>
		ParagraphYellow
	}

	public enum TTSRangeHighlightType
	{
		FillColor,
		OutlineColor,
		Invert,
		TextColor,
		/// <summary>
		/// The word being spoken is shown in yellow; the settings' default for style 1.
		/// </summary>
		YellowWord,
		/// <summary>
		/// No word is highlighted; the settings' default for style 2. Settings store the name as
		/// spelt here.
		/// </summary>
		NoWordHighilght
	}
	/// <summary>
	/// StartCallback, BookmarkCallback and EndCallback are the same values under the names the
	/// Atlas player uses.
	/// </summary>
	public enum TTSBookmarkCallbackType
	{
		Start,
		Mark,
		End,
		StartCallback = Start,
		BookmarkCallback = Mark,
		EndCallback = End
	}

	public delegate void SpeechCompletedHandler(object sender, EventArgs e);
	public delegate void TTSBookmarkCallback(TTSBookmarkCallbackType type, string bookmark, TTSBookmarkInfo info);
}
