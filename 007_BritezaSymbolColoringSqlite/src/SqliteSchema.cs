/*
 * Holds the schema version that Persist writes and the 1.0.3 cutoff for replacement support.
 */
using System;

namespace Briteza.SymbolColoring.Sqlite
{
    internal static class SqliteSchema
    {
        public static readonly Version V1_0_3 = new Version("1.0.3");
        public static readonly Version CurrentVersion = new Version("1.1");
    }
}
