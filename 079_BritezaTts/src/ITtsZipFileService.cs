using System.Collections.Generic;
using System.Threading;

namespace Briteza.Tts
{
    public interface ITtsZipFileService
    {
        /// <summary>
        /// Extracts the archive into extractPath and returns the paths of the extracted files.
        /// </summary>
        IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken, ITtsOperationProgressCallback progressCallback = null);
    }
}
