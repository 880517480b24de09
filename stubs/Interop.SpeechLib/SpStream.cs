// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
using System;

namespace Interop.SpeechLib
{
    public interface SpStream
    {
        void SetBaseStream(IStream pStream, ref Guid rguidFormat, ref WAVEFORMATEX pWaveFormatEx);
    }
}
