/*
 * Builds a throwaway German lexicon in a new temp directory, opens GermanLanguageModel on it once,
 * and checks which word pairs TryGetContraction joins. BuildModelData creates the schema and
 * numbers the inflection classes by part of speech. It adds each test word as a lexeme of its own
 * with one lemma inflection and spelling, plus the plural Kinder, and returns the root the model
 * opens from. A pair with no joined word, such as Haus with räumen, must yield null.
 */
using System;
using System.IO;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.German;
using Briteza.LanguageModel.TFInflectionPredictor;
using SQLite.Net;
using SQLite.Net.Platform.Win32;
using Xunit;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// The German model joins two picked words into one: a compound noun, a verb with its prefix,
    /// or a hyphenated word that keeps its hyphen. The model opens on a small German lexicon that
    /// holds the inflection classes its special inflectors name and the few words used here.
    /// </summary>
    public class GermanContractionTests
    {
        /// <summary>
        /// Lazy builds the database on the first Value and shares the one model across every theory
        /// case.
        /// </summary>
        private static readonly Lazy<ILanguageModel> Model = new Lazy<ILanguageModel>(() => new GermanLanguageModel(BuildModelData(),
            new StubWordPredictor(), new SQLitePlatformWin32(), new StubSqliteUnicode(),
            DeepInflectionPredictorFactory.FactoryDeepInflectionPredictorModel, "de"));

        [Theory]
        [InlineData("Haus", "Tür", "Haustür")]
        [InlineData("Kinder", "Zimmer", "Kinderzimmer")]
        [InlineData("auf", "räumen", "aufräumen")]
        [InlineData("E-", "Mail", "E-Mail")]
        [InlineData("Haus", "räumen", null)]
        public void JoinsWordPairsIntoContractions(string first, string second, string? expected)
        {
            // "E-" and "Mail" have no lexicon rows here, and both out results are discarded.
            var contraction = Model.Value.TryGetContraction(Model.Value.FactoryWordToken(first), Model.Value.FactoryWordToken(second), out _, out _);

            Assert.Equal(expected, contraction?.Text);
        }

        private static string BuildModelData()
        {
            // A GUID-named root keeps repeated or parallel runs from sharing one database.
            var root = Path.Combine(Path.GetTempPath(), $"lm-de-{Guid.NewGuid():N}");
            var modelDirectory = Path.Combine(root, "Data", "LanguageModels", "lang_de");
            Directory.CreateDirectory(modelDirectory);
            // PosTagger.db3 exists only as an empty file beside the lexicon.
            File.Create(Path.Combine(modelDirectory, "PosTagger.db3")).Dispose();
            // The whole root is removed when the process exits, not when a test ends.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(root, recursive: true);

            // The using declaration closes the connection when this method returns, before the
            // model opens the file.
            using var db = new SQLiteConnection(new SQLitePlatformWin32(), Path.Combine(modelDirectory, "Lexicon.db3"));
            // The Contraction table is created but never given rows.
            foreach (var table in new[]
                     {
                         "Word (Id INTEGER PRIMARY KEY, Text TEXT NOT NULL)", "PosClass (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL)",
                         "PosSubclass (Id INTEGER PRIMARY KEY, PosClassId INTEGER NOT NULL, Name TEXT NOT NULL)",
                         "Lexeme (Id INTEGER PRIMARY KEY, PosClassId INTEGER NOT NULL, Frequency INTEGER NOT NULL DEFAULT 0)",
                         "Inflection (Id INTEGER PRIMARY KEY, LexemeId INTEGER NOT NULL, PosSubclassId INTEGER NOT NULL, Frequency INTEGER NOT NULL DEFAULT 0)",
                         "Spelling (Id INTEGER PRIMARY KEY, InflectionId INTEGER NOT NULL, WordId INTEGER NOT NULL, SpellingOrder INTEGER NOT NULL DEFAULT 0)",
                         "Contraction (ContractionWordId INTEGER NOT NULL, FirstWordId INTEGER NOT NULL, SecondWordId INTEGER NOT NULL, FirstMorphemeLen INTEGER NOT NULL, Usage INTEGER NOT NULL)",
                         "WordSet (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL)", "WordSetWord (WordSetId INTEGER NOT NULL, WordId INTEGER NOT NULL)",
                         "WordMap (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL)", "WordMapMap (WordMapId INTEGER NOT NULL, KeyWordId INTEGER NOT NULL, ValueWordId INTEGER NOT NULL)"
                     })
            {
                db.Execute("CREATE TABLE " + table);
            }

            // The inflection classes the special inflectors map between, by part of speech.
            string[] Cross(string[] a, string[] b) => a.SelectMany(x => b.Select(y => x + y)).ToArray();
            // Cross joins every prefix with every suffix in order, so Cross({NN, NA}, {S, P})
            // gives NNS, NNP, NAS, NAP. NOUN gets 8 subclasses, VERB 6 plus 24, DET 16 and ADJ 18.
            var subclasses = new[]
            {
                ("NOUN", Cross(new[] { "NN", "NA", "ND", "NG" }, new[] { "S", "P" })),
                ("VERB", new[] { "VV", "VT", "VG", "VM2S", "VM2P", "VM1P" }.Concat(Cross(new[] { "VP", "VS", "VK", "VC" }, Cross(new[] { "1", "2", "3" }, new[] { "S", "P" }))).ToArray()),
                ("DET", Cross(new[] { "DN", "DA", "DD", "DG" }, new[] { "MS", "FS", "NS", "0P" })),
                ("ADJ", Cross(new[] { "ADJP", "ADJC", "ADJS" }, new[] { "", "+E", "+EM", "+EN", "+ER", "+ES" }))
            };
            // Subclass ids run on across classes from 1, so NOUN holds ids 1 to 8 and id 2 is NNP.
            // Class ids follow array order: NOUN 1, VERB 2, DET 3, ADJ 4.
            var subclassId = 0;
            for (var classId = 1; classId <= subclasses.Length; classId++)
            {
                db.Execute("INSERT INTO PosClass VALUES (?, ?)", classId, subclasses[classId - 1].Item1);
                foreach (var name in subclasses[classId - 1].Item2)
                {
                    db.Execute("INSERT INTO PosSubclass VALUES (?, ?, ?)", ++subclassId, classId, name);
                }
            }

            // Each word is the lemma (subclass 0) of a lexeme of its own.
            var words = new[] { ("Haus", 1), ("Tür", 1), ("Haustür", 1), ("Kind", 1), ("Kinderzimmer", 1), ("Zimmer", 1), ("räumen", 2), ("aufräumen", 2) };
            // Each word's word, lexeme, inflection and spelling rows share its id 1 to 8. The
            // tuple's number is the lexeme's class, 1 for NOUN and 2 for VERB.
            for (var id = 1; id <= words.Length; id++)
            {
                db.Execute("INSERT INTO Word VALUES (?, ?)", id, words[id - 1].Item1);
                db.Execute("INSERT INTO Lexeme VALUES (?, ?, 1)", id, words[id - 1].Item2);
                // Inflection columns are id, lexeme, subclass 0 and frequency 1.
                db.Execute("INSERT INTO Inflection VALUES (?, ?, 0, 1)", id, id);
                db.Execute("INSERT INTO Spelling VALUES (?, ?, ?, 0)", id, id, id);
            }

            // "Kinder" is the plural of "Kind".
            db.Execute("INSERT INTO Word VALUES (?, ?)", 100, "Kinder");
            // Inflection 100 joins lexeme 4 (Kind) with subclass 2, NNP, and spelling 100 ties it
            // to word 100; no new lexeme is added.
            db.Execute("INSERT INTO Inflection VALUES (?, ?, ?, 1)", 100, 4, 2);
            db.Execute("INSERT INTO Spelling VALUES (?, ?, ?, 0)", 100, 100, 100);
            return root;
        }
    }
}
