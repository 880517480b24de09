namespace PelteMex.Core
{
	/// <summary>
	/// What one item of a prompt is: text, a bookmark, an embedded sound file, a pause, a
	/// speech context or a speech style switch (which the text-to-speech side may honour or skip).
	/// </summary>
	public enum MyPromptItemType
	{
		PromptStart,
		PromptEnd,
		Text,
		Bookmark,
		SoundFile,
		Silence,
		SpeechEffect,
		SpeechContext,
		SpellingStart,
		SpellingEnd,
		SayAs,
		SpeechVolume,
		SpeechRate,
		SpeechPitch,
		SpeechPitchEffectOn,
		SpeechPitchEffectOff,
		SuppressDialog,
		EnableDialog,
		Paragraph,
		Sentence,
		MarkPoint,
		Emphasis,
		EmphasisReduced,
		StyleEmphasis,
		StylePitch,
		StyleRate,
		StyleVolume,
		StyleBoldMode,
		StyleBoldModeStop,
		StyleItalicMode,
		StyleItalicModeStop,
		StyleSpell,
		StyleUnderline,
		StyleStrikethrough,
		StyleSubscript,
		StyleSuperscript
	}
}
