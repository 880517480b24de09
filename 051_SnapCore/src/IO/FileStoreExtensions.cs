/*
 * Folder-level operations built on any IFileStore from its primitive members only. They cover lazy
 * tree walks filtered by a FileProcessingDelegate, recursive move and copy, collision-free file
 * naming, stream copies that report completion to a progress callback, and delete attempts that
 * turn exceptions into false. The walk, move and copy helpers traverse through GetFilesIn and
 * GetFoldersIn, so they follow whatever the store's implementation of those two members returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Core.IO
{
    public static class FileStoreExtensions
    {
        /// <summary>
        /// Walks depth-first with an explicit stack rather than recursion. As an iterator, it does
        /// nothing until enumeration starts, and each folder is listed only when the walk reaches
        /// it. A folder rejected by ProcessFolder is skipped together with its whole subtree, and
        /// the files of an accepted folder are yielded before its subfolders are pushed.
        /// </summary>
        public static IEnumerable<string> GetAllFiles(this IFileStore fs, string baseFolderPath, FileProcessingDelegate fileDelegate = null)
        {
            if (fileDelegate == null)
            {
                fileDelegate = new FileProcessingDelegate();
            }

            var foldersToEnumerate = new Stack<string>();
            foldersToEnumerate.Push(baseFolderPath);

            while (foldersToEnumerate.Count > 0)
            {
                var currentFolder = foldersToEnumerate.Pop();
                if (fileDelegate.ProcessFolder(currentFolder))
                {
                    var filteredFiles = fs.GetFilesIn(currentFolder).Where(fileDelegate.ProcessFile);
                    foreach (var file in filteredFiles)
                    {
                        yield return file;
                    }

                    // Subfolders come off the stack in the reverse of listing order: with children
                    // A then B, B and its subtree are walked before A.
                    foreach (var folder in fs.GetFoldersIn(currentFolder))
                    {
                        foldersToEnumerate.Push(folder);
                    }
                }
            }
        }

        /// <summary>
        /// Each size comes from opening the file and reading the stream's Length, so a file that
        /// cannot be opened throws partway through enumeration.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, long>> GetAllFilesAndSizes(this IFileStore fs, string baseFolderPath, FileProcessingDelegate fileDelegate = null)
        {
            if (fileDelegate == null)
            {
                fileDelegate = new FileProcessingDelegate();
            }

            foreach (var file in fs.GetAllFiles(baseFolderPath, fileDelegate))
            {
                using (var stream = fs.OpenRead(file))
                {
                    yield return new KeyValuePair<string, long>(file, stream.Length);
                }
            }
        }

        /// <summary>
        /// Files are moved with overwrite, and a failed move is ignored because the TryMove result
        /// is discarded. The source folders themselves are left in place, emptied only of what
        /// moved.
        /// </summary>
        public static void MoveFolderContentsRecursively(this IFileStore fs, string sourceFolder, string destinationFolder)
        {
            fs.EnsureFolderExists(destinationFolder);

            foreach (var sourceChildFile in fs.GetFilesIn(sourceFolder))
            {
                var fileName = Path.GetFileName(sourceChildFile);
                var destinationChildFile = fs.PathCombine(destinationFolder, fileName);

                fs.TryMove(sourceChildFile, destinationChildFile, true);
            }

            foreach (var sourceChildFolder in fs.GetFoldersIn(sourceFolder))
            {
                var folderName = Path.GetFileName(sourceChildFolder);
                var destinationChildFolder = fs.PathCombine(destinationFolder, folderName);

                fs.EnsureFolderExists(destinationChildFolder);

                MoveFolderContentsRecursively(fs, sourceChildFolder, destinationChildFolder);
            }
        }

        /// <summary>
        /// Unlike the move, this does not create destinationFolder. Top-level files are copied
        /// before any folder is created, so if the destination is missing they fail, and the
        /// failure is ignored.
        /// </summary>
        public static void CopyFolderContentsRecursively(this IFileStore fileStore, string sourceFolder, string destinationFolder)
        {
            foreach (var sourceChildFile in fileStore.GetFilesIn(sourceFolder))
            {
                var fileName = Path.GetFileName(sourceChildFile);
                var destinationChildFile = fileStore.PathCombine(destinationFolder, fileName);

                fileStore.TryCopy(sourceChildFile, destinationChildFile, true);
            }

            foreach (var sourceChildFolder in fileStore.GetFoldersIn(sourceFolder))
            {
                var folderName = Path.GetFileName(sourceChildFolder);
                var destinationChildFolder = fileStore.PathCombine(destinationFolder, folderName);

                fileStore.EnsureFolderExists(destinationChildFolder);

                CopyFolderContentsRecursively(fileStore, sourceChildFolder, destinationChildFolder);
            }
        }

        /// <summary>
        /// Returns filePath unchanged when nothing exists there; otherwise it bumps a trailing
        /// number in the file name until a free path is found. Example: with report.txt taken it
        /// tries report1.txt and then report2.txt, and file9.txt moves on to file10.txt.
        /// </summary>
        public static string GetUniqueFilePath(this IFileStore fileStore, string filePath)
        {
            var dir = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var ext = Path.GetExtension(filePath);

            int attempts = 0;

            while (fileStore.Exists(filePath) && attempts < 100)
            {
                string newFileName = string.Empty;
                // The number is the run of digits at the end of the name without extension.
                // Replace substitutes every occurrence of that run, so a1b1 becomes a2b2. A run
                // too long for int fails TryParse and gets 1 appended instead.
                var matches = Regex.Match(fileName, @"(\d+)$");

                int number;
                if (matches.Success && int.TryParse(matches.Value, out number))
                {
                    number++;

                    newFileName = fileName.Replace(matches.Value, number.ToString());
                }
                else
                {
                    newFileName = (fileName + "1");
                }

                filePath = Path.Combine(dir, newFileName + ext);

                fileName = newFileName;
                attempts++;
            }

            // attempts equals 100 whenever the loop used up its tries, even if the hundredth
            // candidate happened to be free. The random name used then is not checked for
            // existence.
            if (attempts == 100)
            {
                filePath = Path.Combine(dir, Path.GetRandomFileName() + ext);
            }

            return filePath;
        }

        /// <summary>
        /// Exceptions from opening either stream or from copying are not rethrown but handed to the
        /// callback. An OperationCanceledException counts as a plain cancellation, not an error,
        /// only when this token was cancelled. Both streams, including the one returned by
        /// writeStreamProvider, are disposed before the callback runs.
        /// </summary>
        public static void CopyFileToStream(this IFileStore fileStore, string readFile, 
            Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback)
        {
            Exception exception = null;

            try
            {
                using (var readStream = fileStore.OpenRead(readFile))
                {
                    using (var writeStream = writeStreamProvider())
                    {
                        Utils.CopyStreamToStream(readStream, writeStream, cancellationToken, progressCallback);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    exception = ex;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                // The callback is optional. When present, it is called once with the cancellation
                // state and the captured exception, which is null on success or on cancellation
                // through this token.
                progressCallback?.OnOperationCompleted(cancellationToken.IsCancellationRequested, exception);
            }
        }

        /// <summary>
        /// Follows the same reporting rules as CopyFileToStream. OpenWrite does not truncate, so a
        /// seekable destination is cut to the copied length afterwards.
        /// </summary>
        public static void CopyStreamToFile(this IFileStore fileStore, Func<Stream> readStreamProvider,
            string writeFile, CancellationToken cancellationToken, IOperationProgressCallback progressCallback)
        {
            Exception exception = null;

            try
            {
                using (var readStream = readStreamProvider())
                {
                    using (var writeStream = fileStore.OpenWrite(writeFile))
                    {
                        Utils.CopyStreamToStream(readStream, writeStream, cancellationToken, progressCallback);
                        // Example: writing 4 bytes over a 10-byte file leaves Position at 4, and
                        // SetLength(4) drops the 6 stale bytes that OpenWrite left in place.
                        if (writeStream.CanSeek)
                        {
                            writeStream.SetLength(writeStream.Position);
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    exception = ex;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                progressCallback?.OnOperationCompleted(cancellationToken.IsCancellationRequested, exception);
            }
        }

        /// <summary>
        /// Any exception from DeleteFile becomes false. With FileStore, a missing file in an
        /// existing folder returns true, because File.Delete does not throw for it.
        /// </summary>
        public static bool TryDeleteFile(this IFileStore fileStore, string filePath)
        {
            try
            {
                fileStore.DeleteFile(filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryDeleteFolder(this IFileStore fileStore, string folderPath, bool recursive)
        {
            try
            {
                fileStore.DeleteFolder(folderPath, recursive);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
