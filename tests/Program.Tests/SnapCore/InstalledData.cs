using System;
using System.IO;
using Program.Tests.LanguageModel;
using SQLitePCL;

namespace Program.Tests.SnapCore
{
    /// <summary>
    /// What the installer lays in the app folder, as far as these tests need it: the English (US)
    /// model built from its shipped scripts, a sense model with no relations, a symbol database with
    /// no premium symbols, and an empty folder of bundled page sets.
    /// </summary>
    internal static class InstalledData
    {
        private static readonly Lazy<string> Root = new Lazy<string>(Build);

        public static string RootPath => Root.Value;

        private static string Build()
        {
            var root = EnglishModelData.RootPath;
            Directory.CreateDirectory(Path.Combine(root, "PageSets"));
            Check(raw.sqlite3_open(Path.Combine(root, "Data", "LanguageModels", "SenseModel.db3"), out var db));
            using (db)
            {
                Check(raw.sqlite3_exec(db, "CREATE TABLE IF NOT EXISTS TagRelation (Id INTEGER PRIMARY KEY, Name TEXT)"));
            }
            Directory.CreateDirectory(Path.Combine(root, "Symbols"));
            Check(raw.sqlite3_open(Path.Combine(root, "Symbols", "symbols.sse"), out var symbols));
            using (symbols)
            {
                Check(raw.sqlite3_exec(symbols, "CREATE TABLE IF NOT EXISTS PremiumLibrary (Id INTEGER PRIMARY KEY AUTOINCREMENT, LibraryGuid TEXT NOT NULL, " +
                    "LibraryVersion TEXT NOT NULL, PlaceholderImage BLOB NOT NULL, ProductAssociation TEXT)"));
                Check(raw.sqlite3_exec(symbols, "CREATE TABLE IF NOT EXISTS PremiumSymbol (SymbolId INTEGER PRIMARY KEY, PremiumLibrary INTEGER)"));
            }
            return root;
        }

        private static void Check(int result)
        {
            if (result != raw.SQLITE_OK)
                throw new InvalidOperationException("Laying out the installed data failed: " + result);
        }
    }
}
