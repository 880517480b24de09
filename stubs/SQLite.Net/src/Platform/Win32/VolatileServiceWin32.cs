// Replacement of SQLite.Net-PCL written for this build.
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// The platform's memory-barrier service (no member of it is called).
    /// </summary>
    internal class VolatileServiceWin32 : IVolatileService
    {
    }
}
