namespace PelteMex.LWData
{
  /// <summary>
  /// Parts of speech of the lexicon. The values are bits, so one word may carry several
  /// (CultureBoss.GetDVXPartOfSpeech joins them); Unknown is none.
  /// </summary>
  [System.Flags]
  public enum PartOfSpeech
  {
    Unknown      = 0,
    Noun         = 1 << 0,
    Verb         = 1 << 1,
    Adjective    = 1 << 2,
    Adverb       = 1 << 3,
    Article      = 1 << 4,
    Auxiliary    = 1 << 5,
    Conjunction  = 1 << 6,
    Contraction  = 1 << 7,
    Function     = 1 << 8,
    Interjection = 1 << 9,
    Letter       = 1 << 10,
    Number       = 1 << 11,
    Other        = 1 << 12,
    Phrase       = 1 << 13,
    PluralNoun   = 1 << 14,
    Prefix       = 1 << 15,
    Preposition  = 1 << 16,
    Pronoun      = 1 << 17,
    ProperNoun   = 1 << 18,
    Sentence     = 1 << 19,
    Song         = 1 << 20,
    Suffix       = 1 << 21,
    Abbreviation = 1 << 22,
    VerbTense    = 1 << 23
  }
}
