/*
 * Validates export file names, and writes to or deletes the one storage file the handler was
 * created with. The caller supplies that file and a callback at construction. OpenWriteStream
 * accepts only that file's exact path, and the callback runs only after a successful delete.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels;
using Windows.Storage;
using Windows.System;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiExportFileHandler : IExportFileHandler
{
    private const int MaxFileNameLength = 255;

    private readonly StorageFile _exportFile;
    private readonly Action _onFileDeleted;

    public WinUiExportFileHandler(StorageFile exportFile, Action onFileDeleted)
    {
        _exportFile = exportFile;
        _onFileDeleted = onFileDeleted;
    }

    public NameValidationResult ValidateFilePath(
        string fullPath,
        string fileNameWithoutExtension)
    {
        // The name is trimmed before validation, so leading or trailing whitespace does not count
        // toward the length limit.
        if (fileNameWithoutExtension != null)
        {
            fileNameWithoutExtension = fileNameWithoutExtension.Trim();
        }

        // Path.GetExtension includes the dot, so for "report.png" the name may use 255 - 4 = 251
        // characters.
        string extension = Path.GetExtension(fullPath);

        //Desktop does not have a directory restriction.  So only the file name needs to be accounted for when determining path length.
        //Account for the file extension as part of path length.

        return NameValidator.ValidateNameCommon(
            fileNameWithoutExtension,
            WinUiExportFileHandler.MaxFileNameLength - extension.Length,
            true);
    }

    public Stream OpenWriteStream(string filePath)
    {
        if (_exportFile == null)
        {
            throw new InvalidOperationException("Don't have a valid storage file to open write stream");
        }
        
        // The comparison is ordinal, so a path that differs only in letter case is rejected.
        if (!String.Equals(_exportFile.Path, filePath, StringComparison.Ordinal))
        {
            throw new ArgumentException("Export file was not the same that was provided", filePath);
        }
            
        // This blocks the calling thread until the asynchronous open completes.
        Stream stream = _exportFile.OpenStreamForWriteAsync().Result;
        // Truncating makes the write replace the file; without it, a shorter export would leave
        // the old file's trailing bytes behind.
        stream.SetLength(0);
        return stream;
    }
        

    public async void TryDeleteFile(string filePath)
    {
        try {
            await _exportFile.DeleteAsync();
            // The callback runs only if the delete did not throw; any failure is written to the
            // console and the callback is skipped.
            _onFileDeleted();
        }
        catch
            (Exception e)
        {
            Console.WriteLine(e);
        }
    }
}
