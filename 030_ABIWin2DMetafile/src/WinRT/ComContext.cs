using System;
using System.Runtime.InteropServices;

namespace WinRT
{
    /// <summary>
    /// Identifies the current COM context.
    /// </summary>
    internal static class ComContext
    {
        /// <summary>
        /// The token of the current COM context, or zero when there is none.
        /// </summary>
        public static IntPtr GetToken()
        {
            return CoGetContextToken(out var token) >= 0 ? token : IntPtr.Zero;
        }

        [DllImport("api-ms-win-core-com-l1-1-0.dll")]
        private static extern int CoGetContextToken(out IntPtr token);
    }
}
