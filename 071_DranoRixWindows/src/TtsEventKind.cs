/*
 * Kinds reported on wrapped events; native kinds without a match become Other.
 */
namespace DranoRix.Windows
{
    public enum TtsEventKind
    {
        Viseme = 0,
        Word = 1,
        BookMark = 2,
        TextStart = 3,
        TextEnd = 4,
        Sentence = 5,
        Voice = 6,
        AudioBuffer = 7,
        Other = 8
    }
}
