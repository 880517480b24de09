/*
 * Names a directory under a given base path, borrowing the name of a fresh system temp file with
 * its extension dropped. Disposing it deletes that directory recursively if it exists. Any failure
 * is ignored.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Briteza.Tts.MicrosoftNeural.Internal;

[DebuggerDisplay("{FullPath}")]
internal sealed class TempPathToken : IDisposable
{
    public TempPathToken(string basePath)
    {
        // Only the generated name is used; the directory itself is not created here.
        var tempFile = Path.GetTempFileName();

        FullPath = Path.Combine(basePath, Path.GetFileNameWithoutExtension(tempFile));
    }

    public string FullPath { get; }

    public void Dispose()
    {
        try
        {
            if (Directory.Exists(FullPath))
            {
                Directory.Delete(FullPath, true);
            }
        }
        catch
        {
        }
    }
}
