/*
 * Entry point that runs the adapter application on an STA thread, then flushes buffered NLog
 * output for up to one second before returning the application's exit code.
 */
using System;

namespace Snap.Windows.Adapter.Server
{
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            var app = new AppInstance();
            var exitCode = app.Run();

            // flush the nlog buffer before exit
            NLog.LogManager.Flush(TimeSpan.FromSeconds(1));
            return exitCode;
        }
    }
}
