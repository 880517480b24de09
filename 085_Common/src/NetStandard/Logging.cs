using System.Diagnostics;

namespace Common.NetStandard
{
    /// <summary>
    /// The engine's log: messages go to the trace listeners.
    /// </summary>
    public static class Logging
    {
        public static void LogWarn(string format, params object[] args)
        {
            Trace.TraceWarning(format, args);
        }
    }
}
