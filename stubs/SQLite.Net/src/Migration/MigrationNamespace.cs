// Replacement of SQLite.Net-PCL written for this build.
namespace SQLite.Net.Migration
{
    /// <summary>
    /// Callers import this namespace without using a type from it; this marker keeps the
    /// namespace present in the assembly.
    /// </summary>
    internal static class MigrationNamespace
    {
    }
}
