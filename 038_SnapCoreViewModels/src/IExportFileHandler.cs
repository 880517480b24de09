using System.IO;
using Snap.Core.Common;

namespace Snap.Core.ViewModels
{
    /// <summary>
    /// The platform's access to the file the user picked as an export target.
    /// </summary>
    public interface IExportFileHandler
    {
        /// <summary>
        /// Checks the name the export would be written under.
        /// </summary>
        NameValidationResult ValidateFilePath(string fullPath, string fileNameWithoutExtension);

        /// <summary>
        /// Opens the export file for writing, starting empty.
        /// </summary>
        Stream OpenWriteStream(string filePath);

        /// <summary>
        /// Removes the export file, e.g. after a failed or cancelled export.
        /// </summary>
        void TryDeleteFile(string filePath);
    }
}
