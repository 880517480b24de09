// Replacement of SQLite.Net-PCL written for this build.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// Platform timing service; the callers only hand it on, so it carries no members.
    /// </summary>
    public interface IStopwatchFactory
    {
    }
}
