// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
namespace Interop.SpeechLib
{
    public struct _LARGE_INTEGER
    {
        public long QuadPart;
    }
}
