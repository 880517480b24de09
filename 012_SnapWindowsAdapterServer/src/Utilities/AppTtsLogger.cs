/*
 * Forwards TTS engine log messages to the application's logging at Info level, through a logger
 * named after this class.
 */
using Briteza.Tts;

namespace Snap.Windows.Adapter.Server.Utilities
{
    public class AppTtsLogger : ITtsLogger
    {
        private static ILogger _logger;

        private static ILogger Logger => _logger ?? (_logger = NLogProvider.GetLogFor<AppTtsLogger>());

        public void Log(string message)
        {
            Logger.Info(message);
        }
    }
}
