// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
using System;

namespace Interop.SpeechLib
{
    [Flags]
    public enum SpeechVoiceEvents
    {
        SVEStartInputStream = 2,
        SVEEndInputStream = 4,
        SVEWordBoundary = 32,
        SVEBookmark = 64
    }
}
