// Replacement of SQLite.Net-PCL written for this build.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// SQLite fundamental column types.
    /// </summary>
    public enum ColType
    {
        Integer = 1,
        Float = 2,
        Text = 3,
        Blob = 4,
        Null = 5
    }
}
