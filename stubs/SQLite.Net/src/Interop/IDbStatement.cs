// Replacement of SQLite.Net-PCL written for this build.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// A prepared native statement (sqlite3_stmt*).
    /// </summary>
    public interface IDbStatement
    {
    }
}
