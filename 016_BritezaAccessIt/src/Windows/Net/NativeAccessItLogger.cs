/*
 * Logger that forwards each message to an optional delegate; while no delegate is set, messages
 * are silently dropped.
 */
using Briteza.AccessIt.Windows.Common;

namespace Briteza.AccessIt.Windows.Net
{
    public class NativeAccessItLogger : IAccessItLogger
    {
        public delegate void LogDelegate(string msg);

        private LogDelegate _LoggingFunction = null;

        public void Log(string message)
        {
            if (_LoggingFunction != null)
            {
                _LoggingFunction(message);
            }
        }
    }
}
