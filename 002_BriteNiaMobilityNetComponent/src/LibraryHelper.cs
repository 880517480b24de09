using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// Finds and loads the architecture dependent engine library (BabilE*.dll, else
    /// BabuwneDll.dll) in the root folder or in its subfolder named after the process architecture
    /// (e.g. "x64", "arm64"). TTSEnumerator's import resolver hands hDll to every engine import.
    /// </summary>
    internal static class LibraryHelper
    {
        private static string _libraryFile;

        internal static IntPtr hDll { get; private set; } = IntPtr.Zero;

        /// <summary>
        /// False (or DllNotFoundException when throwIfNotFound is set) when no engine library is
        /// found.
        /// </summary>
        internal static bool RegisterPath(string rootFolder, bool throwIfNotFound)
        {
            var archFolder = Path.Combine(rootFolder ?? string.Empty, RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant());
            _libraryFile = new[] { rootFolder, archFolder }
                .Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "BabilE*.dll").Concat(Directory.GetFiles(folder, "BabuwneDll.dll")))
                .FirstOrDefault();
            if (_libraryFile == null)
            {
                if (throwIfNotFound)
                {
                    throw new DllNotFoundException($"Engine library not found in {rootFolder}");
                }
                return false;
            }
            return true;
        }

        internal static void Load()
        {
            hDll = NativeLibrary.Load(_libraryFile);
        }
    }
}
