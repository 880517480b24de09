using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Snap.Core.IO;

namespace Snap.Core.Services
{
    /// <summary>
    /// Simple interface for creating and extracting Zip files.
    /// </summary>
    public interface IZipFileService
    {

        /// <summary>
        /// Create a zip file by streaming each of the files in the specified folder.
        /// You can perform conditional processing on each file by passing a File Delegate.
        /// For example, if you want to exclude certain of the files (e.g. backup files),
        /// you can specify the delegate that returns false for those files.
        /// </summary>
        /// <param name="folderPath">the folderpath to the folder containing the files you want to compress</param>
        /// <param name="writeStreamProvider">a provider for a write stream that is used to output the zip file</param>
        /// <param name="cancellationToken">a cancellation token</param>
        /// <param name="progressCallback">an optional iterator so you can keep the UI apprised of progress</param>
        /// <param name="includeBaseDirectory">whether to include the base directory as the directory in the zip or just the subsequent hierarchy of files</param>
        /// <param name="fileDelegate">optional delegate to perform operations on the files</param>
        /// <returns>true if the zip operation was successful.</returns>
        bool CreateZipfileFromFolder(string folderPath,
            Func<Stream> writeStreamProvider, CancellationToken cancellationToken,
            IOperationProgressCallback progressCallback = null,
            bool includeBaseDirectory = true,
            FileProcessingDelegate fileDelegate = null);


        /// <summary>
        /// Extracts the zip file. 
        /// </summary>
        /// <param name="zipFilePath">the absolute path to the zip file to unzip.</param>
        /// <param name="extractPath">the absolute path where the files in the zip are to be extracted.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="progressCallback">an optional iterator so you can keep the UI apprised of progress</param>
        /// <returns>the list of fully-qualified file names extracted from the zip file</returns>
        IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken = default, IOperationProgressCallback progressCallback = null);


        /// <summary>
        /// Extracts the zip file. 
        /// </summary>
        /// <param name="zipFileStream">the stream of the zip file to unzip.</param>
        /// <param name="extractPath">the absolute path where the files in the zip are to be extracted.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="progressCallback">an optional iterator so you can keep the UI apprised of progress</param>
        /// <returns>the list of fully-qualified file names extracted from the zip file</returns>
        IEnumerable<string> ExtractZipFileStream(Stream zipFileStream, string extractPath, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
    }


}
