// Replacement of SQLite.Net-PCL written for this build.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// An open native database connection (sqlite3*).
    /// </summary>
    public interface IDbHandle
    {
    }
}
