using System.Runtime.InteropServices;

namespace Snap.Core.Utilities
{
    public static class RuntimeHelper
    {
        /// <summary>
        /// This works with the <see cref="RuntimeInformation"/> class to ascertain whether this operating system is Windows.
        /// </summary>
        /// <returns><c>True</c> if the operating system is Windows, <c>false</c> if it isn't.</returns>
        public static bool IsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        /// <summary>
        /// This works with the <see cref="RuntimeInformation"/> class to ascertain whether this operating system is Mac OS.
        /// </summary>
        /// <returns><c>True</c> if the operating system is Mac OS, <c>false</c> if it isn't.</returns>
        public static bool IsMacOS()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        }

        /// <summary>
        /// This works with the <see cref="RuntimeInformation"/> class to ascertain whether this operating system is iOS.
        /// </summary>
        /// <returns><c>True</c> if the operating system is iOS, <c>false</c> if it isn't.</returns>
        public static bool IsIOS()
        {
            // Lowercased so the substring checks ignore case. A Darwin description that is not
            // classified as OSX is treated as iOS.
            string description = RuntimeInformation.OSDescription.ToLowerInvariant();

            // Unfortunately, .NET disagrees that osDescription "Darwin ..." means OSPlatform.OSX (maybe because "this opens a can of worms")
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && description.Contains("darwin"))
                return true;  // The only OS with Darwin in it's description is iOS

            // We shouldn't need this even for OSPlatform.OSX, unless we get really unlucky
            return description.Contains("ios") || description.Contains("ipad") || description.Contains("iphone");
        }
    }
}
