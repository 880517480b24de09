/*
 * Metadata row type storing the file version and schema version as non-null strings.
 */
using SQLite.Net.Attributes;

namespace Briteza.SymbolColoring.Sqlite
{
    class Properties
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [NotNull]
        public string FileVersion { get; set; }
        [NotNull]
        public string SchemaVersion { get; set; }
    }
}
