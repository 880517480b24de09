// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
namespace Interop.SpeechLib
{
    public enum SPEVENTENUM
    {
        SPEI_START_INPUT_STREAM = 1,
        SPEI_END_INPUT_STREAM = 2,
        SPEI_WORD_BOUNDARY = 5
    }
}
