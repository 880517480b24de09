/*
 * Forwards AccessIt log messages to Microsoft.Extensions.Logging at Information level; when no
 * logger is supplied, Log does nothing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Briteza.AccessIt;

namespace Snap.Core
{
    public class SnapAccessItLogger : IAccessItLogger
    {
        private readonly ILogger<SnapAccessItLogger> _logger;
        
        public SnapAccessItLogger(ILogger<SnapAccessItLogger> logger)
        {
            _logger = logger;
        }

        void IAccessItLogger.Log(string message)
        {
            _logger?.LogInformation(message);
        }
    }
}
