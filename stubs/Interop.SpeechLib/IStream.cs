// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
namespace Interop.SpeechLib
{
    public interface IStream
    {
        void RemoteRead(out byte pv, uint cb, out uint pcbRead);

        void RemoteWrite(ref byte pv, uint cb, out uint pcbWritten);

        void RemoteSeek(_LARGE_INTEGER dlibMove, uint dwOrigin, out _ULARGE_INTEGER plibNewPosition);

        void SetSize(_ULARGE_INTEGER libNewSize);

        void RemoteCopyTo(IStream pstm, _ULARGE_INTEGER cb, out _ULARGE_INTEGER pcbRead, out _ULARGE_INTEGER pcbWritten);

        void Commit(uint grfCommitFlags);

        void Revert();

        void LockRegion(_ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType);

        void UnlockRegion(_ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType);

        void Stat(out tagSTATSTG pstatstg, uint grfStatFlag);

        void Clone(out IStream ppstm);
    }
}
