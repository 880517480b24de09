using System;

namespace Snap.Core.Common
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Indicates whether or not the exception was caused by being unable to save a file due to low disk space.
        /// </summary>
        /// <remarks>
        /// Checks the low word of the HResult for these Win32 error codes:
        ///
        ///     0x27: ERROR_HANDLE_DISK_FULL
        ///     0x70: ERROR_DISK_FULL
        ///     0x57: ERROR_INVALID_PARAMETER
        /// </remarks>
        public static bool IsOutOfDiskSpaceException(this Exception e)
        {
            if (e == null)
                return false;

            // Keeps only the low 16 bits, so an HResult of 0x80070070 yields 0x70. Only this
            // exception is checked, not its inner exceptions.
            int code = e.HResult & 0xFFFF;
            return code == 0x27 ||
                   code == 0x70 ||
                   code == 0x57;
        }

        /// <summary>
        /// Get the inner exception of an exception, iterating until innermost exception found
        /// </summary>
        public static Exception GetInnerMostException(this Exception e)
        {
            if (e == null)
                return null;

            // Follows the chain to its last link. An exception with no inner exception returns
            // itself.
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }

            return e;
        }
    }
}
