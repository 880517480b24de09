using System;
using System.Runtime.CompilerServices;

namespace Briteza.Shared.Common.Logging
{
    /// <summary>
    ///     Logs with the caller's data: the class id is put in front of the message and the calling
    ///     member is passed on. The logger may be null (an optional logger): nothing is logged then.
    /// </summary>
    public static class LoggerCallerDataExtensions
    {
        /// <summary>
        ///     Logs a trace message for the given class.
        /// </summary>
        public static void TraceCallerData(this ILogger? logger, string classId, string message,
            [CallerMemberName] string callingMethod = "")
        {
            logger?.Trace(Format(classId, message), callingMethod);
        }

        /// <summary>
        ///     Logs an informational message for the given class.
        /// </summary>
        public static void InfoCallerData(this ILogger? logger, string classId, string message,
            [CallerMemberName] string callingMethod = "")
        {
            logger?.Info(Format(classId, message), callingMethod);
        }

        /// <summary>
        ///     Logs a warning for the given class, with an optional exception.
        /// </summary>
        public static void WarnCallerData(this ILogger? logger, string classId, string message,
            Exception? exception = null, [CallerMemberName] string callingMethod = "")
        {
            logger?.Warn(Format(classId, message), exception, callingMethod);
        }

        /// <summary>
        ///     Logs an error for the given class, with an optional exception.
        /// </summary>
        public static void ErrorCallerData(this ILogger? logger, string classId, string message,
            Exception? exception = null, [CallerMemberName] string callingMethod = "")
        {
            logger?.Error(Format(classId, message), exception, callingMethod);
        }

        private static string Format(string classId, string message) => $"[{classId}] {message}";
    }
}
