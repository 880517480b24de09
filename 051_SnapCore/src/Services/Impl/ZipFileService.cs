/*
 * Supplies the base zip service with a writer built on System.IO.Compression's ZipArchive in
 * Create mode, using 4096-byte copy blocks. The base class drives the folder walk and calls this
 * writer to add folder entries, then opens each file entry, writes its bytes and closes it, one
 * file at a time.
 */
using System.IO;
using System.IO.Compression;
using Snap.Core.IO;
using Snap.Core.Utilities;

namespace Snap.Core.Services.Impl
{
    /// <inheritdoc />
    public class ZipFileService : ZipFileServiceBase
    {
        private class ZipArchiveStream : IZipWriteStream
        {
            private Stream _currentEntryStream;
            private ZipArchive _zipArchive;

            public ZipArchiveStream(Stream underlyingStream)
            {
                _zipArchive = new ZipArchive(underlyingStream, ZipArchiveMode.Create);
            }

            public void AddDirectoryEntry(string rawDirectoryName, int prefixLength)
            {
                // Cuts off the source-folder prefix and switches to forward slashes as zip paths
                // use them; the trailing slash marks the entry as a folder.
                var directoryName = rawDirectoryName.Substring(prefixLength).Replace('\\', '/');
                _zipArchive.CreateEntry(directoryName + "/");
            }

            public void OpenFileEntry(string rawFileName, int prefixLength)
            {
                var fileName = rawFileName.Substring(prefixLength).Replace('\\', '/');

                var zipEntry = _zipArchive.CreateEntry(fileName, CompressionLevel.Optimal);
                // Only one entry stream is open at a time, and Write sends bytes to it until
                // CloseFileEntry.
                _currentEntryStream = zipEntry.Open();
            }

            public void CloseFileEntry()
            {
                _currentEntryStream.Dispose();
                _currentEntryStream = null;
            }

            public void Write(byte[] buffer, int count)
            {
                _currentEntryStream.Write(buffer, 0, count);
            }

            public void Dispose()
            {
                // The entry stream is closed before the archive, whose disposal writes the
                // finished zip to the underlying stream.
                _currentEntryStream?.Dispose();
                _currentEntryStream = null;

                _zipArchive?.Dispose();
                _zipArchive = null;
            }
        }

        public ZipFileService() : base(4096)
        {
        }

        protected override IZipWriteStream CreateZipWriteStream(Stream underlyingStream)
        {
            return new ZipArchiveStream(underlyingStream);
        }
    }
}
