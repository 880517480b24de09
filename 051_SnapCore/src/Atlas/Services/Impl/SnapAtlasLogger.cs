/*
 * Passes each log call from the player engine straight to the app's ILogger at the matching level
 * (information, warning, error or trace), without filtering or changing the text.
 */
using System;
using Microsoft.Extensions.Logging;
using Briteza.Atlas.Interfaces;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Writes the player engine's log lines to the app's log.
    /// </summary>
    public sealed class SnapAtlasLogger : IBritezaAtlasLogger
    {
        readonly ILogger _logger;

        public SnapAtlasLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void Info(string message) => _logger.LogInformation(message);

        public void Warning(string message) => _logger.LogWarning(message);

        /// <summary>
        /// With no message, the exception's own message is logged; if both are null, a null message
        /// is logged.
        /// </summary>
        public void Error(Exception e, string message = null) => _logger.LogError(e, message ?? e?.Message);

        public void Trace(string message) => _logger.LogTrace(message);
    }
}
