/*
 * Declares a logging interface with five levels: Trace, Debug, Info, Warn and Error. Each level
 * has three overloads: a plain message, a message with format arguments, and an exception followed
 * by a message and arguments.
 */
using System;

namespace Snap.Windows.Adapter.Server.Utilities
{
    /// <summary>
    /// The helper process's own logger, handed out by NLogProvider so callers need no NLog types.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message);

        void Debug(string message, params object[] args);

        /// <summary>
        /// The exception comes before the message because a params array has to be the last
        /// parameter.
        /// </summary>
        void Debug(Exception exception, string message, params object[] args);

        void Error(string message);

        void Error(string message, params object[] args);

        void Error(Exception exception, string message, params object[] args);

        void Info(string message);

        void Info(string message, params object[] args);

        void Info(Exception exception, string message, params object[] args);

        void Trace(string message);

        void Trace(string message, params object[] args);

        void Trace(Exception exception, string message, params object[] args);

        void Warn(string message);

        void Warn(string message, params object[] args);

        void Warn(Exception exception, string message, params object[] args);
    }
}
