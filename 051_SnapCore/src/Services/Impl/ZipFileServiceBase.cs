/*
 * Zips a folder into a caller-supplied stream and extracts a zip archive into a folder, both with
 * cancellation and optional progress reporting. Zipping walks the folder through the file store,
 * and a private delegate turns each folder and file callback into entries on an IZipWriteStream
 * created by the subclass, optionally filtered by a caller's delegate. Extraction reads entries
 * with ZipArchive, checks that each path stays inside the target folder, and copies it out in
 * blocks. Both paths report completion to the callback from a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Utilities;

namespace Snap.Core.Services.Impl
{
    public abstract class ZipFileServiceBase : IZipFileService
    {
        /// <summary>
        /// Writer contract the delegate relies on: OpenFileEntry, then any number of Write calls,
        /// then CloseFileEntry, before the next file's entry is opened.
        /// </summary>
        protected interface IZipWriteStream : IDisposable
        {
            void AddDirectoryEntry(string rawDirectoryName, int prefixLength);
            void OpenFileEntry(string rawFileName, int prefixLength);
            void CloseFileEntry();
            void Write(byte[] buffer, int count);
        }

        /// <summary>
        /// Adapter between the file-store walk and the zip writer. The optional inner delegate can
        /// veto folders and files and can supply the stream a file is read from.
        /// </summary>
        private class ZipFileDelegate : FileProcessingDelegate
        {
            private readonly CancellationToken _cancellationToken;
            private readonly FileProcessingDelegate _innerDelegate;
            private readonly int _prefixLen;
            private readonly ProgressHelper _progressHelper;
            private readonly byte[] _readBuffer;
            private readonly IZipWriteStream _zipStream;

            public ZipFileDelegate(IFileStore fileStore, string folderPath, int copyBlockSize,
                CancellationToken cancellationToken, IOperationProgressCallback progressCallback,
                bool includeBaseDirectory, IZipWriteStream zipStream, FileProcessingDelegate innerDelegate)
            {
                _cancellationToken = cancellationToken;

                if (progressCallback != null)
                {
                    // The progress total is summed from a separate walk of the folder, also given
                    // the inner delegate, before any bytes are written.
                    var totalLength = fileStore.GetAllFilesAndSizes(folderPath, innerDelegate).Sum(kvp => kvp.Value);
                    _progressHelper = new ProgressHelper(totalLength, cancellationToken, progressCallback);
                }

                // Number of leading characters cut from each path. For /work/logs with the base
                // included, the parent /work plus its separator gives 6, so /work/logs/a.txt
                // becomes logs/a.txt; without the base it is 11, giving a.txt.
                _prefixLen = ((includeBaseDirectory ? Path.GetDirectoryName(folderPath) : folderPath).Length + 1);
                _readBuffer = new byte[copyBlockSize];
                _innerDelegate = innerDelegate;

                _zipStream = zipStream;
            }

            public override bool ProcessFolder(string folderName)
            {
                if ((_innerDelegate != null) && !_innerDelegate.ProcessFolder(folderName))
                    return false;

                // A folder shorter than the prefix, such as /work/logs itself when the base is
                // excluded, would get an empty name, so no entry is added for it.
                if (folderName.Length < _prefixLen)
                    return true;

                _zipStream.AddDirectoryEntry(folderName, _prefixLen);

                return true;
            }

            public override bool ProcessFile(string fileName)
            {
                // A false from the inner delegate skips this file and is passed back to the walk.
                if ((_innerDelegate != null) && !_innerDelegate.ProcessFile(fileName))
                    return false;

                _zipStream.OpenFileEntry(fileName, _prefixLen);

                using (var readStream = OpenReadStream(fileName))
                {
                    int readSize;
                    while ((readSize = readStream.Read(_readBuffer, 0, _readBuffer.Length)) > 0)
                    {
                        // Cancellation is checked after each block is read; the progress helper
                        // can also report a stop after a block is written.
                        if (_cancellationToken.IsCancellationRequested)
                            return false;

                        _zipStream.Write(_readBuffer, readSize);

                        if ((_progressHelper != null) && _progressHelper.AddProgressAndCheckForCancellation(readSize))
                            return false;
                    }
                }

                _zipStream.CloseFileEntry();

                return true;
            }

            public override Stream OpenReadStream(string filePath)
            {
                // Reading goes through the inner delegate when there is one, so it decides what
                // bytes each file contributes.
                return _innerDelegate != null ? _innerDelegate.OpenReadStream(filePath) : base.OpenReadStream(filePath);
            }
        }

        private readonly int _copyBlockSize;

        /// <summary>
        /// Resolved from the container each time a service instance is created.
        /// </summary>
        private readonly IFileStore _fileStore = CoreIoc.Provider.Resolve<IFileStore>();

        protected ZipFileServiceBase(int copyBlockSize = 4096)
        {
            _copyBlockSize = copyBlockSize;
        }

        #region IZipFileService Interface

        public bool CreateZipfileFromFolder(string folderPath, Func<Stream> writeStreamProvider,
            CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null,
            bool includeBaseDirectory = true, FileProcessingDelegate zipProcessingDelegate = null)
        {
            var success = false;
            var isCanceled = false;
            Exception exception = null;

            try
            {
                // Nested usings dispose the zip writer before the stream, so the archive is
                // finished before the stream it writes to is closed.
                using (var stream = writeStreamProvider())
                using (var zipStream = CreateZipWriteStream(stream))
                {
                    var impl = new ZipFileDelegate(_fileStore, folderPath, _copyBlockSize, cancellationToken,
                        progressCallback, includeBaseDirectory, zipStream, zipProcessingDelegate);
                    // The yielded paths are unused; iterating drives the walk that calls the
                    // delegate, and the loop checks for cancellation between items.
                    foreach (var unused in _fileStore.GetAllFiles(folderPath, impl))
                    {
                        isCanceled = cancellationToken.IsCancellationRequested;
                        if (isCanceled)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are not rethrown: they are passed to the callback and make the result
                // false.
                exception = ex;
            }
            finally
            {
                // Read again here because a cancel can arrive after the loop ends or while an
                // exception is unwinding.
                isCanceled = cancellationToken.IsCancellationRequested;
                progressCallback?.OnOperationCompleted(isCanceled, exception);
                success = !isCanceled && (exception == null);
            }

            return success;
        }

        public IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath,
            CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null)
        {
            // The stream closes when this returns; the results are already held in a list, so
            // nothing reads from it afterwards.
            using (var zipFileStream = _fileStore.OpenRead(zipFilePath))
                return ExtractZipFileStream(zipFileStream, extractPath, cancellationToken, progressCallback);
        }

        public IEnumerable<string> ExtractZipFileStream(Stream zipReadStream, string extractPath,
            CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null)
        {
            Exception exception = null;
            var canceled = false;
            var extractedFilePaths = new List<string>();

            try
            {
                using (var archive = new ZipArchive(zipReadStream, ZipArchiveMode.Read))
                {
                    ProgressHelper progressHelper = null;
                    if (progressCallback != null)
                    {
                        // Progress is measured against the uncompressed entry sizes, the same
                        // bytes that ExtractZipEntry counts as it copies.
                        var uncompressedSize = archive.Entries.Select(e => e.Length).Sum();
                        progressHelper = new ProgressHelper(uncompressedSize, cancellationToken, progressCallback);
                    }

                    _fileStore.EnsureFolderExists(extractPath);

                    foreach (var zipEntry in archive.Entries)
                    {
                        canceled = cancellationToken.IsCancellationRequested;
                        if (canceled)
                            break;

                        // An empty Name marks a folder entry; folders are created as needed when
                        // their files are extracted.
                        if (string.IsNullOrEmpty(zipEntry.Name)) continue;

                        extractedFilePaths.Add(ExtractZipEntry(zipEntry, extractPath, _fileStore, cancellationToken,
                            progressHelper));
                    }
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                // Without a callback the error has nowhere else to go, so it is rethrown to the
                // caller.
                if (progressCallback == null)
                    throw;
            }
            finally
            {
                if (progressCallback != null)
                    progressCallback.OnOperationCompleted(canceled, exception);
            }

            // Entries stopped by cancellation are null and are dropped here. After an error the
            // files done so far are still returned, and the error goes only to the callback. Without
            // a callback the error is thrown to the caller.
            return extractedFilePaths.Where(filePath => filePath != null);
        }

        private string ExtractZipEntry(System.IO.Compression.ZipArchiveEntry entry, string extractPath,
            IFileStore fileStore, CancellationToken cancellationToken, ProgressHelper progressHelper = null)
        {
            // Backslashes are treated as separators, so names using either separator are checked
            // and placed alike.
            var entryName = entry.FullName.Replace("\\", "/");
            // Rejects rooted names and names that climb above the target with .., before any
            // folder or file is created.
            if (!IsRelativePathWithinRoot(entryName))
                throw new InvalidDataException("Zip entry path points outside the extraction folder: " + entry.FullName);
            var entryDirectory = fileStore.PathCombine(extractPath, Path.GetDirectoryName(entryName));
            // A null folder path skips the entry; the null is later dropped from the returned
            // list.
            if (entryDirectory == null) return null;
            fileStore.EnsureFolderExists(entryDirectory);

            var outputFilePath = fileStore.PathCombine(extractPath, entryName);

            using (var zipEntryStream = entry.Open())
            {
                var buf = new byte[_copyBlockSize];

                using (var writeStream = fileStore.OpenWrite(outputFilePath))
                {
                    int bytesRead;
                    while ((bytesRead = zipEntryStream.Read(buf, 0, buf.Length)) > 0)
                    {
                        // Returning null on a cancel keeps this partly written file out of the
                        // returned list.
                        if (cancellationToken.IsCancellationRequested)
                            return null;

                        writeStream.Write(buf, 0, bytesRead);

                        if (progressHelper != null && progressHelper.AddProgressAndCheckForCancellation(bytesRead))
                            return null;
                    }
                }
            }

            return outputFilePath;
        }

        private static bool IsRelativePathWithinRoot(string relativePath)
        {
            if (Path.IsPathRooted(relativePath))
                return false;

            // Tracks depth while walking the segments; empty and . segments do not change it. For
            // example, a/../../b goes 1, 0, -1 and is rejected, while x/./y//../z ends at 2 and is
            // accepted.
            var depth = 0;
            foreach (var segment in relativePath.Split('/'))
            {
                if (segment == "..")
                {
                    if (--depth < 0)
                        return false;
                }
                else if (segment.Length > 0 && segment != ".")
                {
                    depth++;
                }
            }

            return true;
        }

        /// <summary>
        /// Subclasses choose the zip writer; CreateZipfileFromFolder owns and disposes it within a
        /// single call.
        /// </summary>
        protected abstract IZipWriteStream CreateZipWriteStream(Stream underlyingStream);

        #endregion
    }
}
