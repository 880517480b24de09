// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
namespace Interop.SpeechLib
{
    public interface ISequentialStream
    {
        void RemoteRead(out byte pv, uint cb, out uint pcbRead);

        void RemoteWrite(ref byte pv, uint cb, out uint pcbWritten);
    }
}
