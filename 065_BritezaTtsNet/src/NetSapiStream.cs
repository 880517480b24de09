/*
 * A write-only COM stream that SAPI uses as its audio output. Each write goes to the native helper
 * sapi_WriteBytes together with _fnWriteBytes, the delegate for NativeWriteBytes. NativeWriteBytes
 * appends the bytes to an in-memory stream and passes them to the delegate. Seek works on that
 * memory stream, while reads and the remaining IStream members throw NotImplementedException.
 * Clear swaps in an empty memory stream for a new utterance.
 */
using System;
using System.IO;

namespace Briteza.Tts.Net
{
    internal class NetSapiStream : Interop.SpeechLib.IStream, Interop.SpeechLib.ISequentialStream, IDisposable
    {
        /// <summary>
        /// Held in a field so the delegate passed to native code stays reachable for as long as
        /// this stream is.
        /// </summary>
        private readonly NativeMethods.fnWriteBytes _fnWriteBytes;

        public NetSapiStream(IDelegate ddelegate)
        {
            _delegate = ddelegate;
            _fnWriteBytes = new NativeMethods.fnWriteBytes(this.NativeWriteBytes);
            Clear();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A new empty stream resets the position to 0, so seeks for the next utterance start over.
        /// </summary>
        public void Clear()
        {
            _stream = new MemoryStream();
        }

        void Interop.SpeechLib.IStream.RemoteWrite(ref byte pv, uint cb, out uint pcbWritten)
        {
            NativeMethods.sapi_WriteBytes(ref pv, cb, out pcbWritten, _fnWriteBytes);
        }

        /// <summary>
        /// Maps the COM origin to a SeekOrigin; any other origin throws. Moving 0 from the end
        /// after 100 written bytes reports 100. After Dispose, the reported position is 0.
        /// </summary>
        void Interop.SpeechLib.IStream.RemoteSeek(Interop.SpeechLib._LARGE_INTEGER dlibMove, uint dwOrigin, out Interop.SpeechLib._ULARGE_INTEGER plibNewPosition)
        {
            SeekOrigin ToSeekOrigin()
            {
                if (dwOrigin == NativeMethods.STREAM_SEEK.STREAM_SEEK_SET)
                {
                    return SeekOrigin.Begin;
                }
                if (dwOrigin == NativeMethods.STREAM_SEEK.STREAM_SEEK_CUR)
                {
                    return SeekOrigin.Current;
                }
                if (dwOrigin == NativeMethods.STREAM_SEEK.STREAM_SEEK_END)
                {
                    return SeekOrigin.End;
                }
                throw new NotImplementedException();
            }
            plibNewPosition = new Interop.SpeechLib._ULARGE_INTEGER();
            plibNewPosition.QuadPart = (ulong)(_stream?.Seek(dlibMove.QuadPart, ToSeekOrigin()) ?? 0);
        }

        /// <summary>
        /// Writes numDataBytes from the array, hands the whole array to the delegate, and reports
        /// numDataBytes as the count written.
        /// </summary>
        private uint NativeWriteBytes(byte[] dataBytes, int numDataBytes)
        {
            _stream?.Write(dataBytes, 0, numDataBytes);
            _delegate?.DidWriteData(dataBytes);
            return (uint)numDataBytes;
        }

        /// <summary>
        /// Once _stream is null, later writes still reach the delegate but are not stored, and
        /// seeks report 0.
        /// </summary>
        private void Dispose(bool disposing)
        {
            _stream?.Dispose();
            _stream = null;
        }

        #region NetSapiStream.IStream

        void Interop.SpeechLib.IStream.RemoteRead(out byte pv, uint cb, out uint pcbRead)
        {
            throw new NotImplementedException();
        }

        void Interop.SpeechLib.IStream.SetSize(Interop.SpeechLib._ULARGE_INTEGER libNewSize)
        {
            throw new NotImplementedException();
        }

        void Interop.SpeechLib.IStream.RemoteCopyTo(Interop.SpeechLib.IStream pstm, Interop.SpeechLib._ULARGE_INTEGER cb, out Interop.SpeechLib._ULARGE_INTEGER pcbRead, out Interop.SpeechLib._ULARGE_INTEGER pcbWritten)
        {
            throw new NotImplementedException();
        }

        void Interop.SpeechLib.IStream.Commit(uint grfCommitFlags)
        {
            throw new NotImplementedException();
        }

        void Interop.SpeechLib.IStream.Revert()
        {
            throw new NotImplementedException();
        }

        void Interop.SpeechLib.IStream.LockRegion(Interop.SpeechLib._ULARGE_INTEGER libOffset, Interop.SpeechLib._ULARGE_INTEGER cb, uint dwLockType)
        {
            throw new NotImplementedException();
        }

        void Interop.SpeechLib.IStream.UnlockRegion(Interop.SpeechLib._ULARGE_INTEGER libOffset, Interop.SpeechLib._ULARGE_INTEGER cb, uint dwLockType)
        {
            throw new NotImplementedException();
        }

        void Interop.SpeechLib.IStream.Stat(out Interop.SpeechLib.tagSTATSTG pstatstg, uint grfStatFlag)
        {
            throw new NotImplementedException();
        }

        void Interop.SpeechLib.IStream.Clone(out Interop.SpeechLib.IStream ppstm)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region NetSapiStream.ISequentialStream

        /// <summary>
        /// The sequential-stream methods forward to the IStream ones, so reads throw here as well.
        /// </summary>
        void Interop.SpeechLib.ISequentialStream.RemoteWrite(ref byte pv, uint cb, out uint pcbWritten)
        {
            ((Interop.SpeechLib.IStream)this).RemoteWrite(ref pv, cb, out pcbWritten);
        }

        void Interop.SpeechLib.ISequentialStream.RemoteRead(out byte pv, uint cb, out uint pcbRead)
        {
            ((Interop.SpeechLib.IStream)this).RemoteRead(out pv, cb, out pcbRead);
        }

        #endregion

        internal interface IDelegate
        {
            void DidWriteData(byte[] data);
        }

        private readonly IDelegate _delegate;
        private MemoryStream _stream;
    }
}
