using System;
using System.IO;
using System.Runtime.CompilerServices;
using SQLitePCL;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// Builds the shipped English (US) model scripts (041_Briteza/data/lang_en_US/*.sql) into the
    /// .db3 files the English model opens, under a temporary root laid out as the program's own:
    /// root/Data/LanguageModels/lang_en_US/.
    /// </summary>
    internal static class EnglishModelData
    {
        private static readonly Lazy<string> Root = new Lazy<string>(Build);

        public static string RootPath => Root.Value;

        private static string Build()
        {
            var scripts = FindScriptsDirectory();
            var root = Path.Combine(Path.GetTempPath(), $"lm-en-{Guid.NewGuid():N}");
            var modelDirectory = Path.Combine(root, "Data", "LanguageModels", "lang_en_US");
            Directory.CreateDirectory(modelDirectory);

            Batteries_V2.Init();
            foreach (var name in new[] { "Lexicon", "PosTagger", "InflectionPrediction" })
            {
                var sql = File.ReadAllText(Path.Combine(scripts, name + ".sql"));
                Assert(raw.sqlite3_open(Path.Combine(modelDirectory, name + ".db3"), out var db));
                using (db)
                {
                    Assert(raw.sqlite3_exec(db, sql));
                }
            }

            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(root, recursive: true);
            return root;
        }

        private static void Assert(int result)
        {
            if (result != raw.SQLITE_OK)
                throw new InvalidOperationException("Building the English model data failed: " + result);
        }

        /// <summary>
        /// The scripts sit in the checkout this file was compiled from: tests/Program.Tests/LanguageModel/
        /// is three levels below the repository root.
        /// </summary>
        private static string FindScriptsDirectory([CallerFilePath] string sourceFile = "")
        {
            var repositoryRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", ".."));
            return Path.Combine(repositoryRoot, "041_Briteza", "data", "lang_en_US");
        }
    }
}
