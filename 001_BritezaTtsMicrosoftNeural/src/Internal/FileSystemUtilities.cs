/*
 * Copies a directory tree by recursion: each level first creates the target folder and copies its
 * files, then repeats for each subfolder. Existing target files are overwritten. An empty source
 * still yields an empty target folder.
 */
using System.IO;

namespace Briteza.Tts.MicrosoftNeural.Internal;

internal static class FileSystemUtilities
{
    public static void CopyAllFiles(string sourceDir, string targetDir)
    {
        Directory.CreateDirectory(targetDir);

        var filePaths = Directory.GetFiles(sourceDir);
        foreach (var filePath in filePaths)
        {
            var fileName = Path.GetFileName(filePath);
            var newFilePath = Path.Combine(targetDir, fileName);
            File.Copy(filePath, newFilePath, true);
        }

        var directories = Directory.GetDirectories(sourceDir);
        foreach (var directory in directories)
        {
            var directoryName = Path.GetFileName(directory);
            var newDirectoryPath = Path.Combine(targetDir, directoryName);

            // Recursion goes depth-first, so a subfolder is finished before its next sibling
            // starts.
            CopyAllFiles(directory, newDirectoryPath);
        }
    }
}
