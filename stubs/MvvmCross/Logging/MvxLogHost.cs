// Replacement of MvvmCross written for this build from the program's calls.
using System;
using Microsoft.Extensions.Logging;

namespace MvvmCross.Logging
{
    /// <summary>
    /// The logger factory that MvxSetup got from CreateLogFactory; the framework logs the errors it
    /// masks through it.
    /// </summary>
    internal static class MvxLogHost
    {
        internal static ILoggerFactory Factory { get; set; }

        internal static void LogError(Exception exception, string message)
        {
            Factory?.CreateLogger("MvvmCross").LogError(exception, message);
        }
    }
}
