/*
 * Routes TTS library log messages into the app's logger, writing each message at Information level
 * whatever its content.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Logging;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SnapTtsLogger : ITtsLogger
    {
        private readonly ILogger<SnapTtsLogger> _logger;

        public SnapTtsLogger(ILogger<SnapTtsLogger> logger)
        {
            _logger = logger;
        }

        public void Log(string message)
        {
            _logger.LogInformation(message);
        }
    }
}
