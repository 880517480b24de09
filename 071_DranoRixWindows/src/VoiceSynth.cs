/*
 * Synthesizer kinds; ToSynth maps unrecognized native values to Unknown.
 */
namespace DranoRix.Windows
{
    public enum VoiceSynth
    {
        Babil = 0,
        Selector = 1,
        Colibri = 2,
        Anntts = 3,
        Unknown = 4
    }
}
