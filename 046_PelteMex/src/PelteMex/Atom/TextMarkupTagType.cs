namespace PelteMex.Atom
{
    /// <summary>
    /// The kinds of markup tag in text to be spoken. A tag is written with the member's name in
    /// lower case (EmbedSlot as {embedslot}). Invalid and AutoDetect are no tags: they stand for
    /// an unknown tag and for "any tag".
    /// </summary>
    public enum TextMarkupTagType
    {
        Invalid,
        AutoDetect,
        EmbedSlot,
        SayAsValue,
        SlotValue,
        SlotEmbed,
        AudioText,
        CodeEmbed,
        Sound,
        Silence,
        Pause,
        SpeechSayAs,
        SpeechOutputVolume,
        SpeechVolume,
        SpeechRate,
        SpeechPitch,
        SpeechPitchEffect,
        SpeechSuppressDialogue,
        SpeechContext,
        SpeechLanguage,
        SpeechParagraph,
        SpeechSentence,
        SpeechPhoneme,
        SpeechEmphasis,
        SpeechEmphasisReduced,
        SpeechNormal,
        SpeechItalic,
        SpeechSpell,
        SpeechUnderline,
        SpeechStrikeOut,
        SpeechSubscript,
        SpeechSuperscript,
        SpeechEffect
    }
}
