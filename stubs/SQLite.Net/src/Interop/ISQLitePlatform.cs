// Replacement of SQLite.Net-PCL written for this build.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// What a connection needs from the platform: the native SQLite calls and the services beside them.
    /// </summary>
    public interface ISQLitePlatform
    {
        ISQLiteApi SQLiteApi { get; }
        IStopwatchFactory StopwatchFactory { get; }
        IReflectionService ReflectionService { get; }
        IVolatileService VolatileService { get; }
    }
}
