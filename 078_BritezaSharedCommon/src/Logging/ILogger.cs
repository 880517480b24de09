using System;
using System.Runtime.CompilerServices;

namespace Briteza.Shared.Common.Logging
{
    /// <summary>
    ///     Logging interface of the shared libraries. The host application supplies the implementation.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        ///     Logs a trace message.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="callingMethod">Name of the calling member, filled in by the compiler.</param>
        void Trace(string message, [CallerMemberName] string callingMethod = "");

        /// <summary>
        ///     Logs a debug message.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="callingMethod">Name of the calling member, filled in by the compiler.</param>
        void Debug(string message, [CallerMemberName] string callingMethod = "");

        /// <summary>
        ///     Logs an informational message.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="callingMethod">Name of the calling member, filled in by the compiler.</param>
        void Info(string message, [CallerMemberName] string callingMethod = "");

        /// <summary>
        ///     Logs a warning, with an optional exception.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="exception">Exception, or null.</param>
        /// <param name="callingMethod">Name of the calling member, filled in by the compiler.</param>
        void Warn(string message, Exception? exception = null, [CallerMemberName] string callingMethod = "");

        /// <summary>
        ///     Logs an error, with an optional exception.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="exception">Exception, or null.</param>
        /// <param name="callingMethod">Name of the calling member, filled in by the compiler.</param>
        void Error(string message, Exception? exception = null, [CallerMemberName] string callingMethod = "");

        /// <summary>
        ///     Logs a fatal error, with an optional exception.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="exception">Exception, or null.</param>
        /// <param name="callingMethod">Name of the calling member, filled in by the compiler.</param>
        void Fatal(string message, Exception? exception = null, [CallerMemberName] string callingMethod = "");
    }
}
