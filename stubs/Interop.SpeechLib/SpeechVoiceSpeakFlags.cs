// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
using System;

namespace Interop.SpeechLib
{
    [Flags]
    public enum SpeechVoiceSpeakFlags
    {
        SVSFlagsAsync = 1,
        SVSFPurgeBeforeSpeak = 2
    }
}
