using System;
using System.IO;
using SQLitePCL;

namespace InstalledData
{
    /// <summary>
    /// Lays out the data the program opens from its install folder, from the parts that ship it:
    /// each part's data/ folder goes under Data/LanguageModels/ and its Assets/ folder under Assets/.
    /// A SQL script (name.sql) is built into the database it describes (name.db3, or name where that
    /// has an extension of its own: symbols.sse.sql gives symbols.sse); any other file is copied.
    /// Arguments: the repository root and the folder to lay the data out in (emptied first).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var (repository, layout) = (args[0], args[1]);
            if (Directory.Exists(layout))
                Directory.Delete(layout, recursive: true);

            Batteries_V2.Init();
            var failed = false;
            foreach (var part in Directory.GetDirectories(repository))
            {
                failed |= !LayOut(Path.Combine(part, "data"), Path.Combine(layout, "Data", "LanguageModels"));
                failed |= !LayOut(Path.Combine(part, "Assets"), Path.Combine(layout, "Assets"));
            }
            return failed ? 1 : 0;
        }

        private static bool LayOut(string source, string target)
        {
            if (!Directory.Exists(source))
                return true;

            var laidOut = true;
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var destination = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                if (Path.GetExtension(file) != ".sql")
                {
                    File.Copy(file, destination, overwrite: true);
                    continue;
                }

                destination = Path.ChangeExtension(destination, null);
                if (!Path.HasExtension(destination))
                    destination += ".db3";
                laidOut &= BuildDatabase(file, destination);
            }
            return laidOut;
        }

        private static bool BuildDatabase(string script, string database)
        {
            File.Delete(database);
            raw.sqlite3_open(database, out var db);
            using (db)
            {
                if (raw.sqlite3_exec(db, File.ReadAllText(script), null, null, out var error) == raw.SQLITE_OK)
                    return true;

                Console.Error.WriteLine($"{script}: error: {error}");
                return false;
            }
        }
    }
}
