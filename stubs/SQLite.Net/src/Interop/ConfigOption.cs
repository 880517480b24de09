// Replacement of SQLite.Net-PCL written for this build.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// Threading modes for sqlite3_config (SQLITE_CONFIG_SERIALIZED is the one used).
    /// </summary>
    public enum ConfigOption
    {
        Serialized = 3
    }
}
