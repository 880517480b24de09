// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
using System;

namespace Interop.SpeechLib
{
    public struct SPEVENT
    {
        public ushort eEventId;
        public ushort elParamType;
        public uint ulStreamNum;
        public ulong ullAudioStreamOffset;
        public IntPtr wParam;
        public IntPtr lParam;
    }
}
