// Replacement of SQLite.Net-PCL written for this build.
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// The platform's timing service (no member of it is called).
    /// </summary>
    internal class StopwatchFactoryWin32 : IStopwatchFactory
    {
    }
}
