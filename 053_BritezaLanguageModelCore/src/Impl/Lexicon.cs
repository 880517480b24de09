/*
 * Reads, and for indexing writes, an SQLite lexicon in which Word rows are linked through Spelling
 * rows to inflections, inflections to lexemes that carry a part-of-speech class and subclass, and
 * inflections to numbered senses with an order and flags. Lexicon opens one
 * CachedStatementConnection and, at construction, loads POS classes, subclasses, word sets and
 * word maps into memory. It then answers lookups, lemmatization, inflection, contraction and sense
 * searches through SQL. Most queries go through PrepareStatement, are stepped row by row inside
 * lazy iterators, and are handed back with FinalizeStatement in a finally block, so a compiled
 * statement is reused for the same SQL text. An inflection with PosSubclassId 0 is treated as its
 * lexeme's lemma, and the indexing methods that rebuild Phrase, SenseLabel and InflectionSense
 * need a writable connection.
 */
using SQLite.Net;
using SQLite.Net.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Briteza.LanguageModel.Core.Impl
{
    /// <summary>
    /// Holds the single connection and the in-memory POS maps. Every nested type reaches the
    /// database through its owning Lexicon, so Lexeme, LexiconWordSet and LexiconWordMap objects
    /// work only while that Lexicon's connection is open.
    /// </summary>
    public class Lexicon : ILexicon, IContractionModel
    {
        /// <summary>
        /// Input item for PopulateInflectionSense and GetUnsupportedSenseWords. PosTag is looked up
        /// in the caller's posMap to pick POS categories, and Word is matched against Word.Text.
        /// The position of each id in SenseIds becomes its SenseOrder, starting at 0.
        /// </summary>
        public interface ISenseWord
        {
            string Word { get; }
            string PosTag { get; }
            IReadOnlyList<int> SenseIds { get; }
        }

        /// <summary>
        /// Adds a pool of prepared statements, keyed by exact SQL text, to the SQLite.Net
        /// connection. A statement is either busy (handed out and tracked with its SQL) or free
        /// (reset and waiting on the stack for that SQL). FinalizeStatement moves a statement from
        /// busy to free instead of destroying it; only ClearCachedStatements destroys statements.
        /// </summary>
        private class CachedStatementConnection : SQLiteConnection
        {
            /// <summary>
            /// Maps each handed-out statement to the SQL it was prepared from, so FinalizeStatement
            /// knows which free stack to push it onto.
            /// </summary>
            private readonly Dictionary<IDbStatement, string> _busyStatements = new Dictionary<IDbStatement, string>();
            /// <summary>
            /// One stack per distinct SQL string, so two queries that differ only in spacing get
            /// separate stacks.
            /// </summary>
            private readonly Dictionary<string, Stack<IDbStatement>> _freeStatements = new Dictionary<string, Stack<IDbStatement>>();

            /// <summary>
            /// Both constructors only forward to SQLiteConnection; the pools start empty and fill
            /// as queries run.
            /// </summary>
            public CachedStatementConnection(
                ISQLitePlatform sqlitePlatform,
                string databasePath,
                bool storeDateTimeAsTicks = true,
                IBlobSerializer serializer = null,
                IDictionary<string, TableMapping> tableMappings = null,
                IDictionary<Type, string> extraTypeMappings = null,
                IContractResolver resolver = null)
                : base(sqlitePlatform, databasePath, storeDateTimeAsTicks, serializer,
                    tableMappings, extraTypeMappings, resolver)
            {
            }

            public CachedStatementConnection(
                ISQLitePlatform sqlitePlatform,
                string databasePath,
                SQLiteOpenFlags openFlags,
                bool storeDateTimeAsTicks = true,
                IBlobSerializer serializer = null,
                IDictionary<string, TableMapping> tableMappings = null,
                IDictionary<Type, string> extraTypeMappings = null,
                IContractResolver resolver = null)
                : base(sqlitePlatform, databasePath, openFlags, storeDateTimeAsTicks, serializer,
                    tableMappings, extraTypeMappings, resolver)
            {
            }

            /// <summary>
            /// Pops a free statement for this SQL if there is one, otherwise compiles a new one. A
            /// query that is already busy, such as a nested or overlapping enumeration of the same
            /// SQL, gets its own second statement instead of sharing the first. Example: two live
            /// enumerators over the same query leave two statements busy, and once both finish the
            /// stack for that SQL holds two.
            /// </summary>
            public IDbStatement PrepareStatement(string query)
            {
                // The free stack for a query is created on first use and kept even when it is
                // empty.
                if (!_freeStatements.TryGetValue(query, out Stack<IDbStatement> free))
                {
                    // Capacity 4 is only an initial size; the stack grows as more statements for
                    // this SQL come back.
                    free = new Stack<IDbStatement>(4);
                    _freeStatements[query] = free;
                }

                IDbStatement statement;
                if (free.Count > 0)
                {
                    // Pooled statements were reset in FinalizeStatement, so stepping starts again
                    // from the first row. In SQLite a reset does not clear bindings, so callers
                    // rebind every parameter before stepping.
                    statement = free.Pop();
                }
                else
                {
                    statement = Platform.SQLiteApi.Prepare2(Handle, query);
                }

                // A null from a failed prepare is handed back untracked; callers that check for
                // null skip the query and produce no results.
                if (statement != null)
                {
                    _busyStatements[statement] = query;
                }

                return statement;
            }

            /// <summary>
            /// Despite the name, the statement is not destroyed: it is reset and, if this cache
            /// handed it out, pushed back onto the free stack for its SQL. A statement the cache
            /// does not know is only reset. Calling this twice for the same statement only resets
            /// it again the second time, because it is no longer busy.
            /// </summary>
            public void FinalizeStatement(IDbStatement statement)
            {
                if (statement == null) return;

                // The reset comes before the busy check, so even untracked statements are rewound.
                Platform.SQLiteApi.Reset(statement);

                if (!_busyStatements.TryGetValue(statement, out string query)) return;

                _busyStatements.Remove(statement);
                // The stack exists because PrepareStatement created it before the statement became
                // busy.
                _freeStatements[query].Push(statement);
            }

            /// <summary>
            /// Destroys every pooled statement, free and busy alike, and empties both maps. A lazy
            /// iterator still holding a busy statement would then hold a finalized handle, so this
            /// must not run while an enumeration from this Lexicon is in progress.
            /// </summary>
            public void ClearCachedStatements()
            {
                foreach (IDbStatement statement in _freeStatements.Values.SelectMany(x => x))
                {
                    Platform.SQLiteApi.Finalize(statement);
                }

                _freeStatements.Clear();

                foreach (IDbStatement statement in _busyStatements.Keys)
                {
                    Platform.SQLiteApi.Finalize(statement);
                }

                _busyStatements.Clear();
            }

            /// <summary>
            /// Statements are finalized first because they belong to the connection handle that the
            /// base Close releases.
            /// </summary>
            public void Close()
            {
                ClearCachedStatements();
                base.Close();
            }

            /// <summary>
            /// Dispose follows the same order as Close: statements first, then the connection.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                ClearCachedStatements();
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Immutable subclass record with a back-reference to its class; ClassName reads through
        /// that reference.
        /// </summary>
        private class PosSubclassImpl : IPosSubclass
        {
            public PosSubclassImpl(int id, string name, PosClassImpl posClass)
            {
                Id = id;
                Name = name;
                PosClass = posClass;
            }

            public int Id { get; }
            public PosClassImpl PosClass { get; }
            public string Name { get; }
            public string ClassName => PosClass.Name;
        }

        /// <summary>
        /// Built once in LoadPosClasses. Enumerating the class yields its subclasses in the order
        /// the subclass query returned them.
        /// </summary>
        private class PosClassImpl : IPosClass
        {
            public PosClassImpl(int id, string name, IEnumerable<KeyValuePair<int, string>> posSubclasses)
            {
                Id = id;
                Name = name;
                // Passing this lets each subclass point back to the class being constructed.
                // ToList steps the GetPosSubclasses query to the end, so its statement is back in
                // the pool before the constructor finishes.
                Subclasses = posSubclasses.Select(kvp => new PosSubclassImpl(kvp.Key, kvp.Value, this)).ToList();
            }

            public int Id { get; }
            public IReadOnlyList<PosSubclassImpl> Subclasses { get; }
            public string Name { get; }

            public IEnumerator<IPosSubclass> GetEnumerator()
            {
                return Subclasses.GetEnumerator();
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Lazily loaded view of one lexeme row. Only the POS class is fetched in the constructor.
        /// The subclass-to-inflection map, lemma, wordforms and sense id lists are fetched on first
        /// use and cached for the life of the object, so an existing Lexeme does not see later
        /// changes to the database.
        /// </summary>
        private class Lexeme : ILexeme
        {
            private readonly int _lexemeId;
            private readonly Lexicon _ownerLexicon;
            private readonly PosClassImpl _posClass;

            /// <summary>
            /// Null until first needed; afterwards maps PosSubclassId to inflection id, with 0
            /// meaning the lemma inflection.
            /// </summary>
            private Dictionary<int, int> _inflectionIds;
            private string _lemma;
            /// <summary>
            /// Cache keyed by subclass name. A cached value can be null when the lexeme has no
            /// inflection for that subclass.
            /// </summary>
            private readonly Dictionary<string, IReadOnlyList<int>> _inflectionSenseIds = new Dictionary<string, IReadOnlyList<int>>();
            private IReadOnlyList<int> _senseIds;

            /// <summary>
            /// Cache of first spellings keyed by subclass name. Null results are cached too, so a
            /// missing form is not queried again.
            /// </summary>
            private readonly Dictionary<string, string> _wordforms = new Dictionary<string, string>();

            public Lexeme(Lexicon ownerLexicon, int lexemeId)
            {
                _ownerLexicon = ownerLexicon;
                _lexemeId = lexemeId;
                // Runs one query per Lexeme. The result is null when the lexeme row is missing or
                // its PosClassId was not among the classes loaded at construction.
                _posClass = _ownerLexicon.GetPosClassForLexemeId(lexemeId);
            }

            public IPosClass PosClass
            {
                get { return _posClass; }
            }

            public string Lemma
            {
                // The lemma is the first spelling (SpellingOrder 0) of the inflection with
                // subclass 0. When there is none it becomes an empty string, which is cached as
                // well, so the lookup is not repeated.
                get { return _lemma ?? (_lemma = this[0] ?? string.Empty); }
            }

            /// <summary>
            /// Resolves by subclass name, not by object identity: the name is looked up in the
            /// Lexicon's subclass map to get an id. A name the Lexicon does not know returns null
            /// and is not cached.
            /// </summary>
            public string this[IPosSubclass posSubclass]
            {
                get
                {
                    if (!_wordforms.TryGetValue(posSubclass.Name, out string wordform))
                    {
                        if (_ownerLexicon._posSubclassByName.TryGetValue(posSubclass.Name, out PosSubclassImpl psi))
                        {
                            wordform = this[psi.Id];
                            _wordforms[posSubclass.Name] = wordform;
                        }
                    }

                    return wordform;
                }
            }

            /// <summary>
            /// Returns the first spelling of this lexeme's inflection for a subclass id.
            /// </summary>
            private string this[int posSubclassId]
            {
                get
                {
                    // The first call loads every inflection id of the lexeme. A subclass id the
                    // lexeme lacks returns null.
                    if (!GetInflectionId(posSubclassId, out int id)) return null;

                    // FirstOrDefault stops after one row and disposes the iterator, which runs
                    // GetWordforms' finally block and returns its statement to the pool.
                    return _ownerLexicon.GetWordforms(id).FirstOrDefault();
                }
            }

            /// <summary>
            /// Collects sense ids from every inflection of this lexeme that the word spells, using
            /// plain = on Word.Text. Inflections are taken by descending frequency and repeated ids
            /// are removed. Nothing is cached, and nothing runs until the result is enumerated.
            /// </summary>
            public IEnumerable<int> GetSenseIds(string word)
            {
                return _ownerLexicon.GetInflectionIdsForLexeme(word, _lexemeId)
                    .SelectMany(inflectionId => _ownerLexicon.GetSenseIds(inflectionId)).Distinct();
            }

            /// <summary>
            /// Senses of the lemma inflection (subclass 0), cached on first call. A lexeme without
            /// a lemma inflection gets an empty list.
            /// </summary>
            public IReadOnlyList<int> GetSenseIds()
            {
                return _senseIds ??
                       (_senseIds = GetSenseIds(0)?.ToList() ?? new List<int>());
            }

            /// <summary>
            /// Per-subclass sense list cached by name. An unknown subclass name returns a new empty
            /// list each time. A known subclass with no inflection on this lexeme yields null, and
            /// that null is cached.
            /// </summary>
            public IReadOnlyList<int> GetInflectionSenseIds(IPosSubclass posSubclass)
            {
                if (!_inflectionSenseIds.TryGetValue(posSubclass.Name, out IReadOnlyList<int> senseIds))
                {
                    if (!_ownerLexicon._posSubclassByName.TryGetValue(posSubclass.Name, out PosSubclassImpl psi))
                        return new List<int>();

                    senseIds = GetSenseIds(psi.Id)?.ToList();
                    _inflectionSenseIds[posSubclass.Name] = senseIds;
                }

                return senseIds;
            }

            /// <summary>
            /// Loads the whole subclass map in a single query the first time any inflection is
            /// needed.
            /// </summary>
            private bool GetInflectionId(int posSubclassId, out int inflectionId)
            {
                if (_inflectionIds == null)
                {
                    _inflectionIds = _ownerLexicon.GetInflectionIdsForLexeme(_lexemeId);
                }

                return _inflectionIds.TryGetValue(posSubclassId, out inflectionId);
            }

            /// <summary>
            /// Returns null, not an empty sequence, when the lexeme has no inflection for the
            /// subclass; the callers use ?. to handle that.
            /// </summary>
            private IEnumerable<int> GetSenseIds(int posSubclassId)
            {
                if (!GetInflectionId(posSubclassId, out int inflectionId)) return null;
                return _ownerLexicon.GetSenseIds(inflectionId);
            }
        }

        /// <summary>
        /// Row shape that SQLite.Net's Query fills from column aliases. Only the columns named in a
        /// given SELECT are set; the rest keep their default values.
        /// </summary>
        private class ContractionData
        {
            public string ContractionWord { get; set; }
            public string FirstWord { get; set; }
            public string SecondWord { get; set; }
            public int FirstMorphemeLen { get; set; }
            public ContractionUsage Usage { get; set; }
        }

        /// <summary>
        /// A word set that stays in the database. Nothing is cached: each enumeration runs
        /// GetEnumeratorQuery again, and each Contains runs one scalar query.
        /// </summary>
        private sealed class LexiconWordSet : IWordSet
        {
            private const string GetEnumeratorQuery =
                "SELECT Word.Text FROM WordSetWord INNER JOIN Word ON Word.Id = WordSetWord.WordId WHERE WordSetWord.WordSetId = ?";

            /// <summary>
            /// The WordSetId filter sits in the join condition, and the word is matched with plain
            /// = on Word.Text.
            /// </summary>
            private const string ContainsQuery =
                "SELECT 1 FROM Word INNER JOIN WordSetWord ON WordSetWord.WordId = Word.Id AND WordSetWord.WordSetId = ? WHERE Word.Text = ?";

            private readonly Lexicon _ownerLexicon;
            private readonly int _wordSetId;

            public LexiconWordSet(Lexicon ownerLexicon, int wordSetId)
            {
                _ownerLexicon = ownerLexicon;
                _wordSetId = wordSetId;
            }

            /// <summary>
            /// Lazy: the statement is prepared at the first MoveNext. The finally block returns it
            /// to the pool when enumeration ends or the enumerator is disposed, which foreach and
            /// LINQ both do.
            /// </summary>
            public IEnumerator<string> GetEnumerator()
            {
                IDbStatement statement = _ownerLexicon.PrepareStatement(GetEnumeratorQuery);
                if (statement == null) yield break;

                _ownerLexicon._modelDb.Platform.SQLiteApi.BindInt(statement, 1, _wordSetId);
                try
                {
                    while (_ownerLexicon._modelDb.Platform.SQLiteApi.Step(statement) ==
                           Result.Row)
                    {
                        yield return _ownerLexicon._modelDb.Platform.SQLiteApi
                            .ColumnText16(statement, 0);
                    }
                }
                finally
                {
                    _ownerLexicon.FinalizeStatement(statement);
                }
            }

            public bool Contains(string word)
            {
                // True only when the scalar query returns 1, meaning at least one row joined the
                // word to this set.
                return 1 == _ownerLexicon._modelDb.ExecuteScalar<int>(ContainsQuery, _wordSetId,
                           word);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable
                .GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Read-only key-to-value lookup over WordMapMap. Each index access runs one query, with no
        /// caching.
        /// </summary>
        private sealed class LexiconWordMap : IWordMap
        {
            private const string Query =
                "SELECT ValueWord.Text FROM Word AS KeyWord INNER JOIN WordMapMap ON WordMapMap.KeyWordId = KeyWord.Id AND WordMapMap.WordMapId = ? INNER JOIN Word AS ValueWord ON ValueWord.Id = WordMapMap.ValueWordId WHERE KeyWord.Text = ?";

            private readonly Lexicon _ownerLexicon;
            private readonly int _wordMapId;

            public LexiconWordMap(Lexicon ownerLexicon, int wordMapId)
            {
                _ownerLexicon = ownerLexicon;
                _wordMapId = wordMapId;
            }

            public string this[string key]
            {
                get
                {
                    // The key is matched with plain = on Word.Text. When a key has several values,
                    // the query has no ORDER BY, so whichever row SQLite returns first is used.
                    return _ownerLexicon._modelDb.ExecuteScalar<string>(Query, _wordMapId, key);
                }
            }
        }

        /// <summary>
        /// Derived table named WordMatch, spliced into larger queries. Exact matches get MatchOrder
        /// 0 and matches that differ only in letter case get MatchOrder 1; the Text != :WORD term
        /// keeps an exact match from also appearing with order 1. All uses of :WORD are one SQLite
        /// named parameter, so binding index 1 fills them all, and the trailing space lets the next
        /// clause follow directly.
        /// </summary>
        private const string WordMatchQuery =
            "(SELECT Id AS WordId, 0 as MatchOrder FROM Word WHERE Text = :WORD " +
            "UNION ALL " +
            "SELECT Id AS WordId, 1 as MatchOrder FROM Word WHERE Text = :WORD COLLATE NOCASE AND Text != :WORD) WordMatch ";

        /// <summary>
        /// Passed as the destructor argument of every BindText16 call. In the SQLite C API, -1 is
        /// SQLITE_TRANSIENT, which makes SQLite keep its own copy of the bound text.
        /// </summary>
        private static readonly IntPtr NegativePointer = new IntPtr(-1);

        /// <summary>
        /// Opens read-only unless flags say otherwise, so the indexing methods that insert or
        /// rebuild tables need a writable open. Load order matters: the POS maps must exist before
        /// any Lexeme or category lookup, and the word-set and word-map dictionaries, created by
        /// their field initializers, are filled in place.
        /// </summary>
        public Lexicon(ISQLitePlatform platform, string path, Action<SQLiteConnection> enableUnicodeAction = null,
            SQLiteOpenFlags flags = SQLiteOpenFlags.ReadOnly)
        {
            _modelDb = new CachedStatementConnection(platform, path, flags);

            // Runs before the load queries, so anything it registers on the connection applies to
            // them as well.
            enableUnicodeAction?.Invoke(_modelDb);

            LoadPosClasses();
            LoadWordSets();
            LoadWordMaps();
        }

        /// <summary>
        /// Set once by LoadPosClasses and not refreshed when the indexing methods add classes.
        /// </summary>
        public IReadOnlyList<IPosClass> PosClasses { get; private set; }

        public ILexeme GetLexeme(string word, ITokenNormalizer normalizer, string posClassName)
        {
            // An unknown class name returns null without running a query.
            if (!_posClassByName.TryGetValue(posClassName, out PosClassImpl posClass)) return null;

            // GetLexemeIds puts exact-case matches before case-insensitive ones, and only the
            // first id is used. FirstOrDefault yields 0 when there are no rows, and 0 is treated
            // as no lexeme.
            int lexemeId = GetLexemeIds(word, posClass.Id).FirstOrDefault();
            return lexemeId == 0 ? null : new Lexeme(this, lexemeId);
        }

        /// <summary>
        /// Finds inflections for the word, optionally restricted to a POS class or subclass name,
        /// and flattens their sense ids through the optional flags filter, removing duplicates. The
        /// normalizer is only a fallback: it is used when the raw word finds nothing and
        /// normalizing actually changes the word.
        /// </summary>
        public IEnumerable<int> GetSenseIds(string word, ITokenNormalizer normalizer, string posCategoryName = null,
            Func<InflectionSenseFlags, bool> flagsPredicate = null)
        {
            List<Tuple<int, int>> inflectionIdLexemeIdSource = null;
            if (posCategoryName == null)
            {
                // ToList runs the lookup now so its count can decide whether to fall back. Lemma
                // inflections of lexemes reached through other forms are included.
                inflectionIdLexemeIdSource = GetInflectionIdsForWord(word).ToList();
                if (inflectionIdLexemeIdSource.Count == 0 && normalizer != null)
                {
                    string normalizedWord = normalizer.Normalize(word);
                    if (!normalizedWord.Equals(word))
                    {
                        inflectionIdLexemeIdSource.AddRange(GetInflectionIdsForWord(normalizedWord));
                    }
                }
            }
            else
            {
                // With a category name, an unknown name gives no rows. So when a normalizer is
                // given, the fallback to the normalized word runs in that case as well.
                inflectionIdLexemeIdSource = GetInflectionIdsForWord(word, posCategoryName).ToList();
                if (inflectionIdLexemeIdSource.Count == 0 && normalizer != null)
                {
                    string normalizedWord = normalizer.Normalize(word);
                    if (!normalizedWord.Equals(word))
                    {
                        inflectionIdLexemeIdSource.AddRange(GetInflectionIdsForWord(normalizedWord, posCategoryName));
                    }
                }
            }

            // Only the inflection id of each pair is used. GetSenseIds runs once per pair, so a
            // lemma inflection listed twice is queried twice, but Distinct removes the repeated
            // sense ids.
            return inflectionIdLexemeIdSource
                .Select(tuple => tuple.Item1)
                .SelectMany(inflectionId => GetSenseIds(inflectionId, flagsPredicate))
                .Distinct();
        }

        /// <summary>
        /// The name is tried first as a subclass and then as a class, so a name used for both is
        /// treated as a subclass. Word text is compared with COLLATE NOCASE, and an unknown
        /// category name returns false without a query.
        /// </summary>
        public bool IsMemberOf(string word, string posCategoryName)
        {
            if (GetClassOrSubclassForPosCategoryName(posCategoryName, out PosClassImpl posClass,
                out PosSubclassImpl posSubclass))
            {
                if (posSubclass != null)
                {
                    // LIMIT 1 stops at the first match. The Lexeme join keeps only inflections
                    // whose lexeme row exists.
                    return 1 == _modelDb.ExecuteScalar<int>(
                               "SELECT 1 FROM Word " +
                               "INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                               "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                               "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                               "WHERE Word.Text = ? COLLATE NOCASE " +
                               "AND Inflection.PosSubclassId = ? " +
                               $"LIMIT 1", word, posSubclass.Id);
                }
                return 1 == _modelDb.ExecuteScalar<int>(
                           "SELECT 1 FROM Word " +
                           "INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                           "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                           "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                           "WHERE Word.Text = ? COLLATE NOCASE " +
                           "AND Lexeme.PosClassId = ? " +
                           $"LIMIT 1", word, posClass.Id);
            }

            return false;
        }

        /// <summary>
        /// Matches subclass names with SQL LIKE on prefix || '%' || suffix. Example: prefix N and
        /// suffix S give the pattern N%S, which matches any name that starts with N and ends with
        /// S. A % or _ inside either argument also acts as a wildcard, and LIKE ignores ASCII
        /// letter case by default.
        /// </summary>
        public bool IsMemberOfPosSubclass(string word, string posSubclassNamePrefix, string posSubclassNameSuffix)
        {
            return 1 == _modelDb.ExecuteScalar<int>(
                       "SELECT 1 FROM Word " +
                       "INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                       "INNER JOIN Inflection On Inflection.Id = Spelling.InflectionId " +
                       "INNER JOIN PosSubclass ON PosSubClass.Id = Inflection.PosSubclassId " +
                       "WHERE Text = ? COLLATE NOCASE AND PosSubclass.Name LIKE ? || '%' || ?", word,
                       posSubclassNamePrefix, posSubclassNameSuffix);
        }

        /// <summary>
        /// Maps any case-insensitive spelling of a word to the SpellingOrder 0 spelling of the same
        /// inflection, within the named class. When several inflections match, there is no ORDER
        /// BY, so LIMIT 1 takes whichever row SQLite produces first.
        /// </summary>
        public string GetCanonicalSpelling(string word, string posClassName)
        {
            return _modelDb.ExecuteScalar<string>(
                "SELECT CanonicalWord.Text FROM Word AS QueryWord " +
                "INNER JOIN Spelling AS QuerySpelling ON QuerySpelling.WordId = QueryWord.Id " +
                "INNER JOIN Inflection ON Inflection.Id = QuerySpelling.InflectionId " +
                "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                "INNER JOIN PosClass ON PosClass.Id = Lexeme.PosClassId " +
                "INNER JOIN Spelling AS CanonicalSpelling ON CanonicalSpelling.InflectionId = Inflection.Id AND CanonicalSpelling.SpellingOrder = 0 " +
                "INNER JOIN Word AS CanonicalWord ON CanonicalWord.Id = CanonicalSpelling.WordId " +
                "WHERE PosClass.Name = ? AND QueryWord.Text = ? COLLATE NOCASE LIMIT 1", posClassName, word);
        }

        /// <summary>
        /// Adds up the Frequency of every inflection in the named class that a case-insensitively
        /// equal word spells, so spellings that differ only in case all count. Example: two
        /// matching inflections with frequencies 12 and 30 give 42.
        /// </summary>
        public int GetRawWordFrequency(string word, string posClassName)
        {
            return _modelDb.ExecuteScalar<int>(
                "SELECT SUM(Inflection.Frequency) FROM Word " +
                "INNER JOIN Spelling ON Spelling.WordId = Word.Id INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                "INNER JOIN PosClass ON PosClass.Id = Lexeme.PosClassId WHERE PosClass.Name = ? AND Word.Text = ? COLLATE NOCASE",
                posClassName, word);
        }

        /// <summary>
        /// Takes the largest Lexeme.Frequency among lexemes the word spells. LIKE with no wildcard
        /// characters behaves as case-insensitive equality for ASCII text, but a % or _ in the word
        /// widens the match.
        /// </summary>
        public int GetRawLexemeFrequency(string word)
        {
            return _modelDb.ExecuteScalar<int>(
                "SELECT MAX(Lexeme.Frequency) FROM Word INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId WHERE Text LIKE ?", word);
        }

        /// <summary>
        /// Yields (lemma, class name, subclass name) for every inflection the word spells. The
        /// lemma is the SpellingOrder 0 spelling of the lexeme's subclass-0 inflection, and the
        /// inner joins drop rows whose lexeme has no lemma inflection. The subclass join is outer,
        /// so an inflection whose PosSubclassId has no PosSubclass row still appears.
        /// </summary>
        public IEnumerable<Tuple<string, string, string>> Lemmatize(string word)
        {
            // ORDER BY OriginalWord.Text == :WORD DESC puts exact-case matches (value 1) ahead of
            // case-only matches (0), then sorts by the inflection's frequency and the lexeme's
            // frequency. :WORD is one named parameter, bound once at index 1.
            const string query = "SELECT LemmaWord.Text AS Item1, PosClass.Name AS Item2, PosSubclass.Name AS Item3 FROM " +
                    "Word AS OriginalWord " +
                    "INNER JOIN Spelling AS OriginalSpelling ON OriginalSpelling.WordId = OriginalWord.Id " +
                    "INNER JOIN Inflection AS OriginalInflection ON OriginalSpelling.InflectionId = OriginalInflection.Id " +
                    "INNER JOIN Inflection AS LemmaInflection ON LemmaInflection.LexemeId = OriginalInflection.LexemeId AND LemmaInflection.PosSubclassId = 0 " +
                    "INNER JOIN Spelling AS LemmaSpelling ON LemmaSpelling.InflectionId = LemmaInflection.Id AND LemmaSpelling.SpellingOrder = 0 " +
                    "INNER JOIN Word AS LemmaWord ON LemmaWord.Id = LemmaSpelling.WordId " +
                    "INNER JOIN Lexeme ON Lexeme.Id = LemmaInflection.LexemeId " +
                    "INNER JOIN PosClass ON PosClass.Id = Lexeme.PosClassId " +
                    "LEFT OUTER JOIN PosSubclass ON PosSubclass.Id = OriginalInflection.PosSubclassId " +
                    "WHERE OriginalWord.Text == :WORD COLLATE NOCASE ORDER BY OriginalWord.Text == :WORD DESC, OriginalInflection.Frequency DESC, Lexeme.Frequency DESC";

            IDbStatement statement = PrepareStatement(query);
            if (statement == null) yield break;

            _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);
            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    string lemma = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 0);
                    string posClassName = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);
                    // The subclass column is NULL when the outer join found no PosSubclass row; it
                    // becomes an empty string so the third item is never null.
                    string posSubclassName = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 2) ?? string.Empty;
                    yield return new Tuple<string, string, string>(lemma, posClassName, posSubclassName);
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }


        /// <summary>
        /// Same ranking as Lemmatize, plus the matched inflection's frequency and the lexeme's
        /// frequency as the fourth and fifth items. Here PosSubclass is an inner join, so
        /// inflections without a PosSubclass row are left out and the subclass name is not
        /// coalesced.
        /// </summary>
        public IEnumerable<Tuple<string, string, string, int, int>> ScoredLemmatize(string word)
        {
            const string query = "SELECT LemmaWord.Text AS Item1, PosClass.Name AS Item2, PosSubclass.Name AS Item3, OriginalInflection.Frequency AS Item4, Lexeme.Frequency AS Item5 FROM " +
                    "Word AS OriginalWord " +
                    "INNER JOIN Spelling AS OriginalSpelling ON OriginalSpelling.WordId = OriginalWord.Id " +
                    "INNER JOIN Inflection AS OriginalInflection ON OriginalSpelling.InflectionId = OriginalInflection.Id " +
                    "INNER JOIN Inflection AS LemmaInflection ON LemmaInflection.LexemeId = OriginalInflection.LexemeId AND LemmaInflection.PosSubclassId = 0 " +
                    "INNER JOIN Spelling AS LemmaSpelling ON LemmaSpelling.InflectionId = LemmaInflection.Id AND LemmaSpelling.SpellingOrder = 0 " +
                    "INNER JOIN Word AS LemmaWord ON LemmaWord.Id = LemmaSpelling.WordId " +
                    "INNER JOIN Lexeme ON Lexeme.Id = LemmaInflection.LexemeId " +
                    "INNER JOIN PosClass ON PosClass.Id = Lexeme.PosClassId " +
                    "INNER JOIN PosSubclass ON PosSubclass.Id = OriginalInflection.PosSubclassId " +
                    "WHERE OriginalWord.Text == :WORD COLLATE NOCASE ORDER BY OriginalWord.Text == :WORD DESC, OriginalInflection.Frequency DESC, Lexeme.Frequency DESC";

            IDbStatement statement = PrepareStatement(query);
            if (statement == null) yield break;

            _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);
            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    string lemma = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 0);
                    string posClassName = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);
                    string posSubclassName = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 2);

                    int originalFrequency = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 3);
                    int lemmaFrequency = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 4);
                    yield return new Tuple<string, string, string, int, int>(lemma, posClassName, posSubclassName, originalFrequency, lemmaFrequency);
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// Finds the best-ranked lexeme that the word spells, then returns a spelling of that
        /// lexeme's inflection for the named subclass, or null. Ranking is exact-case match first,
        /// then the query inflection's and the lexeme's frequency, and LIMIT 1 keeps only the top
        /// row.
        /// </summary>
        public string Inflect(string word, string posSubclassName)
        {
            IDbStatement statement = PrepareStatement(
                "SELECT Word.Text FROM Word As QueryWord " +
                "INNER JOIN Spelling AS QuerySpelling ON QuerySpelling.WordId = QueryWord.Id " +
                "INNER JOIN Inflection AS QueryInflection ON QueryInflection.Id = QuerySpelling.InflectionId " +
                "INNER JOIN Lexeme AS QueryLexeme ON QueryLexeme.Id = QueryInflection.LexemeId " +
                "INNER JOIN Inflection ON Inflection.LexemeId = QueryLexeme.Id " +
                "INNER JOIN PosSubclass ON PosSubclass.Id = Inflection.PosSubclassId AND PosSubclass.Name = :POSSUBCLASS " +
                "INNER JOIN Spelling ON Spelling.InflectionId = Inflection.Id INNER JOIN Word ON Word.Id = Spelling.WordId WHERE QueryWord.Text == :WORD COLLATE NOCASE " +
                "ORDER BY QueryWord.Text == :WORD DESC, QueryInflection.Frequency DESC, QueryLexeme.Frequency DESC LIMIT 1");

            if (statement != null)
            {
                // Named parameters are numbered by first appearance in the SQL. :POSSUBCLASS
                // occurs before :WORD, so it is index 1 and the word is index 2.
                _modelDb.Platform.SQLiteApi.BindText16(statement, 1, posSubclassName, -1, NegativePointer);
                _modelDb.Platform.SQLiteApi.BindText16(statement, 2, word, -1, NegativePointer);
                try
                {
                    // Only one row is read. Returning from inside try still runs the finally, so
                    // the statement goes back to the pool.
                    if (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        return _modelDb.Platform.SQLiteApi.ColumnText16(statement, 0);
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }

            return null;
        }

        /// <summary>
        /// The lemma word must equal Word.Text (plain =) and spell a subclass-0 inflection of a
        /// lexeme in the named class. Every spelling of every inflection of that lexeme is then
        /// returned, lemma included, by descending inflection frequency. Several matching lexemes,
        /// or several spellings of one inflection, produce several entries, and repeats are not
        /// removed.
        /// </summary>
        public IEnumerable<string> GetAllWordForms(string lemmaWord, string posClassName)
        {
            const string getPronunciationsQuery = "SELECT WordFormWord.Text FROM Word AS LemmaWord " +
                    "INNER JOIN Spelling AS LemmaSpelling ON LemmaSpelling.WordId = LemmaWord.Id " +
                    "INNER JOIN Inflection AS LemmaInflection ON LemmaSpelling.InflectionId = LemmaInflection.Id AND LemmaInflection.PosSubclassId = 0 " +
                    "INNER JOIN Lexeme AS LemmaLexeme ON LemmaLexeme.Id = LemmaInflection.LexemeId " +
                    "INNER JOIN PosClass AS LemmaPosClass ON LemmaPosClass.Id = LemmaLexeme.PosClassId " +
                    "INNER JOIN Inflection As WordFormInflection ON WordFormInflection.LexemeId = LemmaLexeme.Id " +
                    "INNER JOIN Spelling AS WordFormSpelling ON WordFormSpelling.InflectionId = WordFormInflection.Id " +
                    "INNER JOIN Word AS WordFormWord ON WordFormWord.Id = WordFormSpelling.WordId " +
                    "WHERE LemmaWord.Text = ? AND LemmaPosClass.Name = ? " +
                    "ORDER BY WordFormInflection.Frequency DESC";

            IDbStatement statement = PrepareStatement(getPronunciationsQuery);
            if (statement == null) yield break;

            _modelDb.Platform.SQLiteApi.BindText16(statement, 1, lemmaWord, -1, NegativePointer);
            _modelDb.Platform.SQLiteApi.BindText16(statement, 2, posClassName, -1, NegativePointer);
            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    string spelling = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 0);
                    yield return spelling;
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// Returns sense ids from all inflections of each lexeme that a matching word spells, not
        /// only from the matched inflection. Rows come exact-case first, then by the matched
        /// inflection's frequency, then inflections of the matched subclass (CASE gives them -1),
        /// then other subclasses by id, then SenseOrder. Example: a match on subclass 5 orders
        /// inflections with subclasses 0, 5 and 7 as 5, 0, 7. Repeated ids are not removed.
        /// </summary>
        public IEnumerable<int> GetAllSenseIds(string word,
            Func<InflectionSenseFlags, bool> flagsPredicate = null)
        {
            IDbStatement statement = PrepareStatement(
                $"SELECT SenseId, Flags, SearchInflection.Frequency, Inflection.Frequency FROM {WordMatchQuery}INNER JOIN Inflection AS SearchInflection ON Spelling.InflectionId = SearchInflection.Id INNER JOIN Lexeme ON SearchInflection.LexemeId = Lexeme.Id INNER JOIN Inflection ON Inflection.LexemeId = Lexeme.Id INNER JOIN InflectionSense ON InflectionSense.InflectionId = Inflection.Id INNER JOIN Spelling ON Spelling.WordId = WordMatch.WordId ORDER BY WordMatch.MatchOrder ASC, SearchInflection.Frequency DESC, CASE Inflection.PosSubclassId WHEN SearchInflection.PosSubclassId THEN -1 ELSE Inflection.PosSubclassId END ASC, SenseOrder ASC");
            if (statement == null) yield break;

            _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);
            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    int senseId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    int flags = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                    // Flags are read from every row but only consulted when a predicate is given.
                    if (flagsPredicate == null || flagsPredicate((InflectionSenseFlags) flags))
                    {
                        yield return senseId;
                    }
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// Labels are the Word texts linked to the sense, in WordOrder; a sense with no labels
        /// yields nothing.
        /// </summary>
        public IEnumerable<string> GetLabelsForSenseId(int senseId)
        {
            IDbStatement statement = PrepareStatement(
                "SELECT Word.Text FROM SenseLabel INNER JOIN Word ON Word.Id = SenseLabel.WordId WHERE SenseLabel.SenseId = ? ORDER BY SenseLabel.WordOrder ASC");
            if (statement == null) yield break;

            _modelDb.Platform.SQLiteApi.BindInt(statement, 1, senseId);
            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    string word = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 0);
                    yield return word;
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// Sorts candidate words into buckets: 0 exact match, 1 case-insensitive match, 2 LIKE on
        /// the space-delimited pattern, 3 LIKE on the plain wildcard pattern. GROUP BY WordId with
        /// MIN keeps each word's best bucket. The senses of those words are joined to their labels,
        /// and only labels that themselves match the wildcard pattern are kept (with no match
        /// option, only labels equal to the term).
        /// </summary>
        public IEnumerable<Tuple<int, string>> SenseSearch(string searchTerm, MatchOptions matchOptions)
        {
            IDbStatement statement;
            switch (matchOptions)
            {
                case MatchOptions.MatchBeginsWith:
                    // Parameters are numbered by first appearance: :SEARCHTERM is 1,
                    // :SPACE_WILDCARD 2 and :WILDCARD 3.
                    statement = PrepareStatement(
                        "SELECT InflectionSense.SenseId, SenseWord.Text FROM " +
                            "( " +
                                "SELECT WordId AS WordId, MIN(MatchOrder) AS MatchOrder FROM " +
                                "( " +
                                    "SELECT Id AS WordId, 0 AS MatchOrder FROM Word WHERE Text = :SEARCHTERM " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 1 AS MatchOrder FROM Word WHERE Text = :SEARCHTERM COLLATE NOCASE " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 2 AS MatchOrder FROM Word WHERE Text LIKE :SPACE_WILDCARD COLLATE NOCASE " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 3 AS MatchOrder FROM Word WHERE Text LIKE :WILDCARD COLLATE NOCASE " +
                                ")" +
                            "GROUP BY WordId " +
                            "ORDER BY MatchOrder ASC " +
                            ") WordMatch " +
                        "INNER JOIN Spelling ON Spelling.WordId = WordMatch.WordId " +
                        "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                        "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                        "INNER JOIN InflectionSense ON InflectionSense.InflectionId = Inflection.Id " +
                        "INNER JOIN SenseLabel ON SenseLabel.SenseId = InflectionSense.SenseId " +
                        "INNER JOIN Word AS SenseWord ON SenseWord.Id = SenseLabel.WordId AND SenseWord.Text LIKE :WILDCARD COLLATE NOCASE ORDER BY WordMatch.MatchOrder ASC, Lexeme.Frequency DESC, Inflection.Frequency DESC, InflectionSense.SenseOrder, SenseLabel.WordOrder ASC, LENGTH(SenseWord.Text) ASC");
                    if (statement == null) yield break;
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 1, searchTerm, -1, NegativePointer);
                    // Example for the term run: bucket 2 uses run % and catches multiword entries
                    // such as run away, while bucket 3 uses run% and also catches running.
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 2, searchTerm + " %", -1, NegativePointer);
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 3, searchTerm + "%", -1, NegativePointer);
                    break;
                case MatchOptions.MatchContains:
                    statement = PrepareStatement(
                        "SELECT InflectionSense.SenseId, SenseWord.Text FROM " +
                            "( SELECT WordId AS WordId, MIN(MatchOrder) AS MatchOrder FROM " +
                                    "( SELECT Id AS WordId, 0 AS MatchOrder FROM Word WHERE Text = :SEARCHTERM " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 1 AS MatchOrder FROM Word WHERE Text = :SEARCHTERM COLLATE NOCASE " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 2 AS MatchOrder FROM Word WHERE Text LIKE :SPACE_WILDCARD COLLATE NOCASE " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 3 AS MatchOrder FROM Word WHERE Text LIKE :WILDCARD COLLATE NOCASE ) GROUP BY WordId ORDER BY MatchOrder ASC ) WordMatch INNER JOIN Spelling ON Spelling.WordId = WordMatch.WordId INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId INNER JOIN InflectionSense ON InflectionSense.InflectionId = Inflection.Id INNER JOIN SenseLabel ON SenseLabel.SenseId = InflectionSense.SenseId INNER JOIN Word AS SenseWord ON SenseWord.Id = SenseLabel.WordId AND SenseWord.Text LIKE :WILDCARD COLLATE NOCASE ORDER BY WordMatch.MatchOrder ASC, Lexeme.Frequency DESC, Inflection.Frequency DESC, InflectionSense.SenseOrder, SenseLabel.WordOrder ASC, LENGTH(SenseWord.Text) ASC");
                    if (statement == null) yield break;
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 1, searchTerm, -1, NegativePointer);
                    // Contains mode: % run % needs the term as a whole space-separated word inside
                    // a longer entry, while %run% matches it anywhere. A % or _ inside the term
                    // also acts as a wildcard.
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 2, "% " + searchTerm + " %", -1, NegativePointer);
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 3, "%" + searchTerm + "%", -1, NegativePointer);
                    break;
                case MatchOptions.MatchEndsWith:
                    statement = PrepareStatement(
                        "SELECT InflectionSense.SenseId, SenseWord.Text FROM " +
                            "( SELECT WordId AS WordId, MIN(MatchOrder) AS MatchOrder FROM " +
                                    "( SELECT Id AS WordId, 0 AS MatchOrder FROM Word WHERE Text = :SEARCHTERM " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 1 AS MatchOrder FROM Word WHERE Text = :SEARCHTERM COLLATE NOCASE " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 2 AS MatchOrder FROM Word WHERE Text LIKE :SPACE_WILDCARD COLLATE NOCASE " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 3 AS MatchOrder FROM Word WHERE Text LIKE :WILDCARD COLLATE NOCASE ) GROUP BY WordId ORDER BY MatchOrder ASC ) WordMatch INNER JOIN Spelling ON Spelling.WordId = WordMatch.WordId INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId INNER JOIN InflectionSense ON InflectionSense.InflectionId = Inflection.Id INNER JOIN SenseLabel ON SenseLabel.SenseId = InflectionSense.SenseId INNER JOIN Word AS SenseWord ON SenseWord.Id = SenseLabel.WordId AND SenseWord.Text LIKE :WILDCARD COLLATE NOCASE ORDER BY WordMatch.MatchOrder ASC, Lexeme.Frequency DESC, Inflection.Frequency DESC, InflectionSense.SenseOrder, SenseLabel.WordOrder ASC, LENGTH(SenseWord.Text) ASC");
                    if (statement == null) yield break;
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 1, searchTerm, -1, NegativePointer);
                    // Ends-with mirrors begins-with: % run catches a final separate word, and %run
                    // catches any ending.
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 2, "% " + searchTerm, -1, NegativePointer);
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 3, "%" + searchTerm, -1, NegativePointer);
                    break;
                default:
                    // Exact mode keeps only buckets 0 and 1, and only labels equal to the term,
                    // ignoring case.
                    statement = PrepareStatement(
                        "SELECT InflectionSense.SenseId, SenseWord.Text FROM " +
                            "( " +
                                "SELECT WordId AS WordId, MIN(MatchOrder) AS MatchOrder FROM " +
                                "( " +
                                    "SELECT Id AS WordId, 0 AS MatchOrder FROM Word WHERE Text = :SEARCHTERM " +
                                    "UNION ALL " +
                                    "SELECT Id AS WordId, 1 AS MatchOrder FROM Word WHERE Text = :SEARCHTERM COLLATE NOCASE " +
                                ")" +
                            "GROUP BY WordId " +
                            "ORDER BY MatchOrder ASC " +
                            ") WordMatch " +
                        "INNER JOIN Spelling ON Spelling.WordId = WordMatch.WordId " +
                        "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                        "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                        "INNER JOIN InflectionSense ON InflectionSense.InflectionId = Inflection.Id " +
                        "INNER JOIN SenseLabel ON SenseLabel.SenseId = InflectionSense.SenseId " +
                        "INNER JOIN Word AS SenseWord ON SenseWord.Id = SenseLabel.WordId AND SenseWord.Text = :SEARCHTERM COLLATE NOCASE ORDER BY WordMatch.MatchOrder ASC, Lexeme.Frequency DESC, Inflection.Frequency DESC, InflectionSense.SenseOrder, SenseLabel.WordOrder ASC, LENGTH(SenseWord.Text) ASC");
                    if (statement == null) yield break;
                    // Only :SEARCHTERM occurs in this SQL, so a single bind is enough.
                    _modelDb.Platform.SQLiteApi.BindText16(statement, 1, searchTerm, -1, NegativePointer);
                    break;
            }

            try
            {
                // Rows arrive best first, so the first row for a sense decides which label is
                // returned for it; later rows for the same sense are skipped.
                HashSet<int> returnedSenseIds = new HashSet<int>();
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    int senseId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    if (returnedSenseIds.Add(senseId))
                    {
                        string word = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);
                        yield return new Tuple<int, string>(senseId, word);
                    }
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// Groups the flat (sense, word) stream from FindPatternSenses into one entry per word with
        /// its sense ids. This relies on rows for the same word being adjacent, which
        /// FindPatternSenses gets by ordering on Word.Text. Example: (11, cane), (12, cane), (30,
        /// cone) become (cane, [11, 12]) and (cone, [30]).
        /// </summary>
        public IEnumerable<Tuple<string, IReadOnlyList<int>>> PatternSenseSearch(int wordlength,
            string regexPattern)
        {
            using (IEnumerator<Tuple<int, string>> enumerator = FindPatternSenses(wordlength, regexPattern).GetEnumerator())
            {
                // An empty result yields nothing rather than an empty group.
                if (!enumerator.MoveNext()) yield break;

                string currentWord = enumerator.Current.Item2;
                List<int> senseIds = new List<int> { enumerator.Current.Item1 };

                while (enumerator.MoveNext())
                {
                    int senseId = enumerator.Current.Item1;
                    string word = enumerator.Current.Item2;
                    // Ordinal comparison, matching the SQL ordering that put identical texts next
                    // to each other.
                    if (word.Equals(currentWord))
                    {
                        senseIds.Add(senseId);
                    }
                    else
                    {
                        yield return new Tuple<string, IReadOnlyList<int>>(currentWord, senseIds);
                        senseIds = new List<int> { senseId };
                        currentWord = word;
                    }
                }

                // The last open group is emitted only after the loop, because no following word
                // closes it.
                yield return new Tuple<string, IReadOnlyList<int>>(currentWord, senseIds);
            }
        }

        /// <summary>
        /// Filters by character length in SQL and then by the regular expression in C#, over first
        /// spellings (SpellingOrder 0) only. Each sense is yielded at most once, with the first
        /// word that carries it in alphabetical order.
        /// </summary>
        private IEnumerable<Tuple<int, string>> FindPatternSenses(int wordlength, string regexPattern)
        {
            IDbStatement statement = PrepareStatement(
                "SELECT InflectionSense.SenseId, Word.Text FROM InflectionSense  " +
                "INNER JOIN Inflection ON Inflection.Id = InflectionSense.InflectionId " +
                "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                "INNER JOIN Spelling ON Spelling.InflectionId = Inflection.Id AND Spelling.SpellingOrder = 0 " +
                "INNER JOIN Word ON Word.Id = Spelling.WordId " +
                "WHERE LENGTH(Word.Text) == :WORDLENGTH " +
                "ORDER BY Word.Text ASC, Lexeme.Frequency DESC, InflectionSense.SenseOrder ASC");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindInt(statement, 1, wordlength);
            }

            try
            {
                // IsMatch is not anchored, so a pattern must use ^ and $ to describe the whole
                // word. The Regex is built on the first MoveNext, so an invalid pattern throws
                // there, and the finally block still returns the statement.
                Regex patternRegex = new Regex(regexPattern, RegexOptions.IgnoreCase);
                HashSet<int> returnedSenseIds = new HashSet<int>();

                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    int senseId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    string word = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);
                    
                    // The regex test runs first, so a sense id is recorded only for a word that
                    // matched.
                    if (patternRegex.IsMatch(word) && returnedSenseIds.Add(senseId))
                    {
                        yield return new Tuple<int, string>(senseId, word);
                    }
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// Prefers the label where the search term appears earliest, ignoring case, with the
        /// shorter label winning ties. It falls back to the first label, and to null when the sense
        /// has none. Example: labels big cat, cat, wildcat with term cat have indices 4, 0, 4, so
        /// cat is chosen. With an empty term every index is 0 and the shortest label wins; OrderBy
        /// is stable, so equal lengths keep label order.
        /// </summary>
        public string GetBestDisplayLabelForSenseId(int senseId, string searchTerm)
        {
            List<string> labels = GetLabelsForSenseId(senseId).ToList();
            var bestLabel = labels.Select(l => new { Label = l, Index = l.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) })
                .Where(l => l.Index >= 0)
                .OrderBy(l => l.Index)
                .ThenBy(l => l.Label.Length)
                .FirstOrDefault();

            return bestLabel?.Label ?? labels.FirstOrDefault();
        }

        /// <summary>
        /// All statement traffic goes through these two wrappers onto the connection's pool.
        /// </summary>
        private IDbStatement PrepareStatement(string query)
        {
            return _modelDb.PrepareStatement(query);
        }

        private void FinalizeStatement(IDbStatement statement)
        {
            _modelDb.FinalizeStatement(statement);
        }

        /// <summary>
        /// Builds the id and name maps for classes and a single name map for subclasses across all
        /// classes. The maps are filled in locals and assigned at the end. Duplicate names
        /// overwrite earlier entries, so when two classes share a subclass name, the subclass seen
        /// last wins. If the statement cannot be prepared, all maps end up empty.
        /// </summary>
        private void LoadPosClasses()
        {
            IDbStatement statement = PrepareStatement("SELECT Id, Name FROM PosClass");

            Dictionary<int, PosClassImpl> posClassById = new Dictionary<int, PosClassImpl>();
            Dictionary<string, PosClassImpl> posClassByName = new Dictionary<string, PosClassImpl>();
            Dictionary<string, PosSubclassImpl> posSubclassByName;

            if (statement != null)
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    int id = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    string name = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);

                    // GetPosSubclasses runs a second statement while this one is mid-step. That
                    // works because it is a different SQL string and the constructor materializes
                    // it at once.
                    PosClassImpl posClass = new PosClassImpl(id, name, GetPosSubclasses(id));

                    posClassById[posClass.Id] = posClass;
                    posClassByName[posClass.Name] = posClass;
                }

                FinalizeStatement(statement);
            }

            _posClassById = posClassById;
            _posClassByName = posClassByName;

            posSubclassByName = new Dictionary<string, PosSubclassImpl>();
            // Flattening each class's subclass list gives the cross-class lookup used by Lexeme
            // and GetClassOrSubclassForPosCategoryName.
            foreach (PosSubclassImpl posSubclass in _posClassById.Values.SelectMany(posClass => posClass.Subclasses))
            {
                posSubclassByName[posSubclass.Name] = posSubclass;
            }

            _posSubclassByName = posSubclassByName;

            PosClasses = _posClassById.Values.ToList();
        }

        /// <summary>
        /// Lazy: its statement is prepared only when PosClassImpl's ToList starts enumerating.
        /// </summary>
        private IEnumerable<KeyValuePair<int, string>> GetPosSubclasses(int posClassId)
        {
            IDbStatement statement = PrepareStatement("SELECT Id, Name FROM PosSubclass WHERE PosClassId = ?");
            if (statement == null) yield break;

            _modelDb.Platform.SQLiteApi.BindInt(statement, 1, posClassId);
            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    int posSubclassId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    string posSubclassName = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);
                    yield return new KeyValuePair<int, string>(posSubclassId, posSubclassName);
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// Returns null when the lexeme row is missing or its class id is not among the loaded
        /// classes.
        /// </summary>
        private PosClassImpl GetPosClassForLexemeId(int lexemeId)
        {
            IDbStatement statement = PrepareStatement("SELECT PosClassId FROM Lexeme WHERE Id = ?");
            PosClassImpl posClass = null;

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindInt(statement, 1, lexemeId);
                if (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    int posClassId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    _posClassById.TryGetValue(posClassId, out posClass);
                }

                FinalizeStatement(statement);
            }

            return posClass;
        }

        /// <summary>
        /// One query loads every inflection of the lexeme as a map from subclass id to inflection
        /// id. If a lexeme had two inflections with the same subclass, the later row would replace
        /// the earlier one. Returns null only when the statement could not be prepared.
        /// </summary>
        private Dictionary<int, int> GetInflectionIdsForLexeme(int lexemeId)
        {
            IDbStatement statement = PrepareStatement("SELECT Id, PosSubclassId FROM Inflection WHERE LexemeId = ?");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindInt(statement, 1, lexemeId);

                Dictionary<int, int> inflectionIdsByPosSubclass = new Dictionary<int, int>();

                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    int id = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    int posSubclassId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                    inflectionIdsByPosSubclass[posSubclassId] = id;
                }

                FinalizeStatement(statement);
                return inflectionIdsByPosSubclass;
            }

            return null;
        }

        /// <summary>
        /// Spellings of one inflection in SpellingOrder, so the first item is the SpellingOrder 0
        /// spelling.
        /// </summary>
        private IEnumerable<string> GetWordforms(int inflectionId)
        {
            IDbStatement statement =
                PrepareStatement(
                    "SELECT Word.Text FROM Spelling INNER JOIN Word ON Word.Id = Spelling.WordId WHERE Spelling.InflectionId = ? ORDER BY Spelling.SpellingOrder ASC");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindInt(statement, 1, inflectionId);

                try
                {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        yield return _modelDb.Platform.SQLiteApi.ColumnText16(statement, 0);
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// Two SQL strings are used so the Flags column is fetched only when a predicate needs it;
        /// each string gets its own pooled statement. Senses come in SenseOrder.
        /// </summary>
        private IEnumerable<int> GetSenseIds(int inflectionId, Func<InflectionSenseFlags, bool> flagsPredicate = null)
        {
            string sqlQuery = flagsPredicate == null
                ? "SELECT SenseId FROM InflectionSense WHERE InflectionId = ? ORDER BY SenseOrder ASC"
                : "SELECT SenseId, Flags FROM InflectionSense WHERE InflectionId = ? ORDER BY SenseOrder ASC";

            IDbStatement statement = PrepareStatement(sqlQuery);

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindInt(statement, 1, inflectionId);

                try
                {
                    if (flagsPredicate == null)
                    {
                        while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                        {
                            yield return _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        }
                    }
                    else
                    {
                        while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                        {
                            if (flagsPredicate((InflectionSenseFlags) _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1)))
                            {
                                yield return _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                            }
                        }
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// Inflections of one lexeme that the word spells (plain =), most frequent first, with ties
        /// broken by lower subclass id.
        /// </summary>
        private IEnumerable<int> GetInflectionIdsForLexeme(string word, int lexemeId)
        {
            IDbStatement statement =
                PrepareStatement(
                    "SELECT Inflection.Id FROM Inflection INNER JOIN Spelling ON Spelling.InflectionId = Inflection.Id INNER JOIN Word ON Spelling.WordId = Word.Id WHERE Inflection.LexemeId = ? AND Word.Text = ? ORDER BY Inflection.Frequency DESC, Inflection.PosSubclassId ASC");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindInt(statement, 1, lexemeId);
                _modelDb.Platform.SQLiteApi.BindText16(statement, 2, word, -1, NegativePointer);

                try
                {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        int id = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        yield return id;
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// Yields (inflection id, lexeme id) for every inflection the word spells, exact and
        /// case-only matches together, ordered by subclass id and then frequency across the whole
        /// union. With includeLemmas, a lexeme reached only through a non-lemma form gets its lemma
        /// inflection ids appended after the main rows. Example: ran spelling inflection 40 (lexeme
        /// 7, subclass 3) with lemma inflection 39 yields (40, 7) and then (39, 7).
        /// </summary>
        private IEnumerable<Tuple<int, int>> GetInflectionIdsForWord(string word, bool includeLemmas = true)
        {
            IDbStatement statement =
                PrepareStatement(
                    "SELECT Inflection.Id, Inflection.LexemeId, Inflection.PosSubclassId, Inflection.Frequency FROM Word " +
                    "INNER JOIN Spelling ON spelling.WordId = Word.Id " +
                    "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                    "WHERE Word.Text = :WORD " +
                    "UNION ALL " +
                    "SELECT Inflection.Id, Inflection.LexemeId, Inflection.PosSubclassId, Inflection.Frequency FROM Word " +
                    "INNER JOIN Spelling ON spelling.WordId = Word.Id " +
                    "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                    "WHERE Word.Text = :WORD COLLATE NOCASE AND Word.Text != :WORD " +   // Need spelling-differs-case-only clause to avoid duplicates from casing-insensitive SQLite comparisons.
                    "ORDER BY Inflection.PosSubclassId ASC, Inflection.Frequency DESC");

            if (statement != null)
            {
                // All three uses of :WORD share index 1.
                _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);

                try
                {
                    if (includeLemmas)
                    {
                        HashSet<int> seenLemmaLexemeIds = new HashSet<int>();
                        List<int> pendingLemmaLexemeIds = new List<int>();

                        while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                        {
                            int inflectionId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                            int lexemeId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                            int posSubclassId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 2);

                            // Ascending subclass order puts every subclass-0 row before the
                            // others. A lexeme whose lemma was matched directly is therefore
                            // already marked seen when its other forms arrive, and its lemma is
                            // not appended again.
                            if (posSubclassId == 0)
                            {
                                seenLemmaLexemeIds.Add(lexemeId);
                            }
                            else if (!seenLemmaLexemeIds.Contains(lexemeId))
                            {
                                seenLemmaLexemeIds.Add(lexemeId);  // To avoid re-adding it in a subsequent query.
                                pendingLemmaLexemeIds.Add(lexemeId);
                            }

                            yield return new Tuple<int, int>(inflectionId, lexemeId);
                        }

                        // The pending lemma queries run while this statement is still busy. They
                        // use a different SQL string, so the pool gives them their own statement.
                        foreach (int pendingLemmaLexemeId in pendingLemmaLexemeIds)
                        {
                            foreach (int lemmaInflectionId in GetLemmaInflectionIdsForLexeme(pendingLemmaLexemeId))
                            {
                                yield return new Tuple<int, int>(lemmaInflectionId, pendingLemmaLexemeId);
                            }
                        }
                    }
                    else
                    {
                        while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                        {
                            int inflectionId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                            int lexemeId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                            yield return new Tuple<int, int>(inflectionId, lexemeId);
                        }
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// Lemma inflections (subclass 0) that the word spells exactly within the given class, most
        /// frequent first. SetInflectionSenseFlags uses this when given a class name.
        /// </summary>
        private IEnumerable<Tuple<int, int>> GetLemmaInflectionIdsForLemmaWord(string word, int posClassId)
        {
            IDbStatement statement = PrepareStatement(
                "SELECT Inflection.Id, Inflection.LexemeId FROM Word " +
                "INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                "WHERE Word.Text = ? AND Lexeme.PosClassId = ? AND Inflection.PosSubclassId = 0 " +
                "ORDER BY Inflection.Frequency DESC");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);
                _modelDb.Platform.SQLiteApi.BindInt(statement, 2, posClassId);
                try
                {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        int inflectionId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        int lexemeId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                        yield return new Tuple<int, int>(inflectionId, lexemeId);
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// For each lexeme of the class that the word spells, one lemma inflection. GROUP BY
        /// Lexeme.Id collapses the rows to one per lexeme, and SQLite decides which lemma row
        /// represents each group.
        /// </summary>
        private IEnumerable<Tuple<int, int>> GetLemmaInflectionIdsForWord(string word, int posClassId)
        {
            IDbStatement statement =
                PrepareStatement("SELECT LemmaInflection.Id, LemmaInflection.LexemeId FROM Word AS QueryWord " +
                                 "INNER JOIN Spelling AS QuerySpelling ON QuerySpelling.WordId = QueryWord.Id " +
                                 "INNER JOIN Inflection AS QueryInflection ON QueryInflection.Id = QuerySpelling.InflectionId " +
                                 "INNER JOIN Lexeme ON Lexeme.Id = QueryInflection.LexemeId " +
                                 "INNER JOIN Inflection AS LemmaInflection ON LemmaInflection.LexemeId = Lexeme.Id AND LemmaInflection.PosSubclassId = 0 " +
                                 "WHERE QueryWord.Text = ? AND Lexeme.PosClassId = ? " +
                                 "GROUP BY Lexeme.Id " +
                                 "ORDER BY QueryInflection.PosSubclassId ASC");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);
                _modelDb.Platform.SQLiteApi.BindInt(statement, 2, posClassId);
                try
                {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        int inflectionId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        int lexemeId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                            yield return new Tuple<int, int>(inflectionId, lexemeId);
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// Inflections of exactly one subclass that the word spells (plain =), most frequent first.
        /// </summary>
        private IEnumerable<Tuple<int, int>> GetInflectionIdsForWordPosSubclassId(string word, int posSubclassId)
        {
            IDbStatement statement =
                PrepareStatement(
                    "SELECT Inflection.Id, Inflection.LexemeId FROM Word " +
                    "INNER JOIN Spelling ON spelling.WordId = Word.Id " +
                    "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                    "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                    "WHERE Word.Text = ? AND Inflection.PosSubclassId = ?" +
                    "ORDER BY Inflection.Frequency DESC");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);
                _modelDb.Platform.SQLiteApi.BindInt(statement, 2, posSubclassId);
                try
                {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        int inflectionId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        int lexemeId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                        yield return new Tuple<int, int>(inflectionId, lexemeId);
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// GROUP BY Lexeme.Id, Inflection.PosSubclassId returns one inflection for each lexeme and
        /// subclass pair, with subclass-0 rows sorted first.
        /// </summary>
        private IEnumerable<Tuple<int, int>> GetInflectionIdsForWordPosClassId(string word, int posClassId)
        {
            IDbStatement statement =
                PrepareStatement(
                    "SELECT Inflection.Id, Inflection.LexemeId FROM Word " +
                    "INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                    "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                    "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                    "WHERE Word.Text = ? AND Lexeme.PosClassId = ? " +
                    "GROUP BY Lexeme.Id, Inflection.PosSubclassId " +
                    "ORDER BY Inflection.PosSubclassId ASC, Inflection.Frequency DESC");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);
                _modelDb.Platform.SQLiteApi.BindInt(statement, 2, posClassId);
                try
                {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        int inflectionId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        int lexemeId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                        yield return new Tuple<int, int>(inflectionId, lexemeId);
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// An unknown category name yields nothing. Lemma inflections are appended for each
        /// distinct lexeme in first-seen order, even when a lemma inflection already appeared among
        /// the matches; the Distinct on sense ids in GetSenseIds absorbs that repeat.
        /// </summary>
        private IEnumerable<Tuple<int, int>> GetInflectionIdsForWord(string word, string posCategoryName, bool includeLemmas = true)
        {
            // Conceptually, return all of the inflections for word that match the specified POS category in latterly descending frequency order.  
            // Preserve leading lemmas (inflections with PosSubclassId of 0) so that lemmatizing for scoring still works properly, even if the fragment has a different POS.
            if (GetClassOrSubclassForPosCategoryName(posCategoryName, out PosClassImpl posClass, out PosSubclassImpl posSubclass))
            {
                List<int> orderedDistinctLexemeIds = new List<int>();
                IEnumerable<Tuple<int, int>> inflectionIdLexemeIdSource;
                if (posSubclass != null)
                {
                    inflectionIdLexemeIdSource = GetInflectionIdsForWordPosSubclassId(word, posSubclass.Id);
                }
                else if (posClass != null)
                {
                    inflectionIdLexemeIdSource = GetInflectionIdsForWordPosClassId(word, posClass.Id);
                }
                else
                {
                    inflectionIdLexemeIdSource = Enumerable.Empty<Tuple<int, int>>();    // Can't happen but keeps the compiler happy.
                }
                
                foreach (Tuple<int, int> ids in inflectionIdLexemeIdSource)
                {
                    int lexemeId = ids.Item2;
                    // List.Contains keeps first-seen order, which fixes the order of the appended
                    // lemma rows.
                    if (!orderedDistinctLexemeIds.Contains(lexemeId))
                    {
                        orderedDistinctLexemeIds.Add(lexemeId);
                    }
                    yield return ids;
                }
                // The lemma pass starts only after the match iterator is exhausted, so that
                // iterator's finally has already returned its statement.
                if (!includeLemmas) yield break;
                foreach (int lexemeId in orderedDistinctLexemeIds)
                {
                    foreach (int lemmaInflectionId in GetLemmaInflectionIdsForLexeme(lexemeId))
                    {
                        yield return new Tuple<int, int>(lemmaInflectionId, lexemeId);
                    }
                }
            }
        }

        /// <summary>
        /// Subclass names take priority over class names. On true exactly one out value is
        /// non-null; on false both are null.
        /// </summary>
        private bool GetClassOrSubclassForPosCategoryName(string posCategoryName, out PosClassImpl posClass,
            out PosSubclassImpl posSubclass)
        {
            if (_posSubclassByName.TryGetValue(posCategoryName, out posSubclass))
            {
                posClass = null;
                return true;
            }

            if (_posClassByName.TryGetValue(posCategoryName, out posClass))
            {
                posSubclass = null;
                return true;
            }

            posClass = null;
            posSubclass = null;
            return false;
        }

        /// <summary>
        /// Subclass id 0 marks the lemma inflection.
        /// </summary>
        private IEnumerable<int> GetLemmaInflectionIdsForLexeme(int lexemeId)
        {
            return GetInflectionIdsForLexeme(lexemeId, 0);
        }

        /// <summary>
        /// The SQL spells PosSubClassId with different capitalization. SQLite column names are
        /// case-insensitive, so it refers to the same column.
        /// </summary>
        private IEnumerable<int> GetInflectionIdsForLexeme(int lexemeId, int posSubclassId)
        {
            IDbStatement statement = PrepareStatement("SELECT Id FROM Inflection WHERE LexemeId = ? AND PosSubClassId = ?");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindInt(statement, 1, lexemeId);
                _modelDb.Platform.SQLiteApi.BindInt(statement, 2, posSubclassId);
                try
                {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        int inflectionId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        yield return inflectionId;
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// Returns distinct lexeme ids of the class that the word spells. ?1 and ?2 are numbered
        /// parameters, so the word and the class id are each bound once and reused in both halves
        /// of the union.
        /// </summary>
        private IEnumerable<int> GetLexemeIds(string word, int posClassId)
        {
            IDbStatement statement = PrepareStatement(
                "SELECT DISTINCT LexemeId FROM " +
                "( " +
                // First, get the exact lexeme id matches, ordered by PosSubclassId == 0 DESC so that lemmas come first (zero is least frequent so we need to override) and then by frequency
                "SELECT LexemeId FROM ( " +
                    "SELECT LexemeId FROM Word " +
                    "INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                    "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                    "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                    "WHERE Word.Text = ?1 AND Lexeme.PosClassId = ?2 ORDER BY PosSubclassId == 0 DESC, Inflection.Frequency DESC ) " +
                "UNION ALL " +
                // Second, the case-insensitive matches, and ignore lexemes already returned via exact case matches.  Again ordering by PosSubclassId == 0 DESC so that lemmas come first (zero is least frequent so we need to override) and then by frequency
                "SELECT LexemeId FROM ( " +
                    "SELECT LexemeId FROM Word " +
                    "INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                    "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                    "INNER JOIN Lexeme ON Lexeme.Id = Inflection.LexemeId " +
                    "WHERE Word.Text = ?1 COLLATE NOCASE AND Word.Text != ?1 AND Lexeme.PosClassId = ?2 ORDER BY PosSubclassId == 0 DESC, Inflection.Frequency DESC ) )");

            if (statement != null)
            {
                _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);
                _modelDb.Platform.SQLiteApi.BindInt(statement, 2, posClassId);
                try
                {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        int lexemeId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        yield return lexemeId;
                    }
                }
                finally
                {
                    FinalizeStatement(statement);
                }
            }
        }

        /// <summary>
        /// The only connection; owned by this Lexicon and shared by all nested types.
        /// </summary>
        private readonly CachedStatementConnection _modelDb;
        /// <summary>
        /// These three maps are replaced, never mutated, by LoadPosClasses, and are read by the
        /// category and lexeme lookups.
        /// </summary>
        private IReadOnlyDictionary<int, PosClassImpl> _posClassById;
        private IReadOnlyDictionary<string, PosClassImpl> _posClassByName;
        private IReadOnlyDictionary<string, PosSubclassImpl> _posSubclassByName;

        // Contractions.

        public string GetContraction(string firstWord, string secondWord, out ContractionUsage usage,
            out bool resymbolate)
        {
            // firstWord is compared by COLLATE NOCASE equality and secondWord by LIKE, which also
            // ignores ASCII case and treats % or _ as wildcards. When several contractions exist
            // for the pair, LIMIT 1 takes the first row SQLite returns.
            ContractionData data = _modelDb.Query<ContractionData>(
                    "SELECT CW.Text as ContractionWord, Contraction.Usage as Usage FROM Word CW INNER JOIN Word SW ON SW.Id == Contraction.SecondWordId INNER JOIN Word FW ON FW.Id == Contraction.FirstWordId INNER JOIN Contraction ON CW.Id == Contraction.ContractionWordId WHERE SW.Text LIKE ? AND FW.Text == ? COLLATE NOCASE LIMIT 1", 
                    secondWord, firstWord)
                .FirstOrDefault();
            // With no contraction, usage is set to Mandatory, resymbolate to false, and null is
            // returned. Callers should test the return value rather than usage.
            if (data == null)
            {
                usage = ContractionUsage.Mandatory;
                resymbolate = false;
                return null;
            }

            usage = data.Usage;
            // resymbolate is true whenever a contraction was found.
            resymbolate = true;
            return data.ContractionWord;
        }

        /// <summary>
        /// Splits a contraction back into pieces by peeling off its last morpheme. The first word
        /// of that contraction is then treated as a contraction in turn, until a first word is not
        /// one. Pieces are cut from the input string, so its letter case is kept. Returns null when
        /// the input is not a contraction.
        /// </summary>
        public IEnumerable<string> GetMorphemes(string contraction)
        {
            ContractionData data = _modelDb.Query<ContractionData>(
                "SELECT Contraction.FirstMorphemeLen, FirstWord.Text AS FirstWord FROM Word AS ContractionWord INNER JOIN Contraction ON Contraction.ContractionWordId = ContractionWord.Id INNER JOIN Word AS FirstWord ON Contraction.FirstWordId = FirstWord.Id WHERE ContractionWord.Text == ? COLLATE NOCASE",
                contraction).FirstOrDefault();

            if (data == null) return null;

            int currentPoint = contraction.Length;
            Stack<string> reversedTokens = new Stack<string>();

            do
            {
                // Example: for a 5-character input whose row gives FirstMorphemeLen 3, this takes
                // Substring(3, 2). If that first word is a contraction with FirstMorphemeLen 1,
                // the next pass takes Substring(1, 2), and the final push takes Substring(0, 1).
                string firstMorpheme = contraction.Substring(data.FirstMorphemeLen, currentPoint - data.FirstMorphemeLen);
                reversedTokens.Push(firstMorpheme);

                // Each pass narrows the span to the front part that the first word covers.
                currentPoint = data.FirstMorphemeLen;
                data = _modelDb.Query<ContractionData>(
                    "SELECT Contraction.FirstMorphemeLen, FirstWord.Text AS FirstWord FROM Word AS ContractionWord INNER JOIN Contraction ON Contraction.ContractionWordId = ContractionWord.Id INNER JOIN Word AS FirstWord ON Contraction.FirstWordId = FirstWord.Id WHERE ContractionWord.Text == ? COLLATE NOCASE",
                    data.FirstWord).FirstOrDefault();
            } while (data != null);

            reversedTokens.Push(contraction.Substring(0, currentPoint));

            // A Stack enumerates from the last pushed item, so the pieces come out front to back.
            return reversedTokens;
        }

        /// <summary>
        /// An unknown name returns a new WordSet instance rather than null.
        /// </summary>
        public IWordSet GetWordSet(string name)
        {
            if (!_wordSets.TryGetValue(name, out LexiconWordSet wordSet))
            {
                return new WordSet();
            }

            return wordSet;
        }

        /// <summary>
        /// Names as loaded from the WordSet table at construction.
        /// </summary>
        public IEnumerable<string> DefinedWordsSets => _wordSets.Keys;

        /// <summary>
        /// Exposed as read-only but created as a Dictionary, which LoadWordSets casts back to fill.
        /// Field initializers run before the constructor body, so the dictionary exists when
        /// LoadWordSets is called.
        /// </summary>
        private readonly IReadOnlyDictionary<string, LexiconWordSet> _wordSets = new Dictionary<string, LexiconWordSet>();

        /// <summary>
        /// Only ids and names are read; the members stay in the database and are queried by
        /// LexiconWordSet. A later row with the same name replaces the earlier one.
        /// </summary>
        private void LoadWordSets()
        {
            Dictionary<string, LexiconWordSet> wordSets = (Dictionary<string, LexiconWordSet>)_wordSets;

            IDbStatement statement = PrepareStatement("SELECT Id, Name FROM WordSet");
            if (statement == null) return;

            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) ==
                       Result.Row)
                {
                    int wordSetId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    string name = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);
                    wordSets[name] = new LexiconWordSet(this, wordSetId);
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        private readonly IReadOnlyDictionary<string, IWordMap> _wordMaps = new Dictionary<string, IWordMap>();

        /// <summary>
        /// As with GetWordSet, a missing name gives a new WordMap instance rather than null.
        /// </summary>
        public IWordMap GetWordMap(string name)
        {
            _wordMaps.TryGetValue(name, out IWordMap wordMap);
            return wordMap ?? new WordMap();
        }

        public IEnumerable<string> DefinedWordsMaps => _wordMaps.Keys;

        /// <summary>
        /// Same pattern as LoadWordSets: fills the dictionary behind _wordMaps with database-backed
        /// LexiconWordMap objects.
        /// </summary>
        private void LoadWordMaps()
        {
            Dictionary<string, IWordMap> wordMaps = (Dictionary<string, IWordMap>)_wordMaps;

            IDbStatement statement = PrepareStatement("SELECT Id, Name FROM WordMap");
            if (statement == null) return;

            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) ==
                       Result.Row)
                {
                    int wordMapId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    string name = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);
                    wordMaps[name] = new LexiconWordMap(this, wordMapId);
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        // Indexing.

        protected bool GetOrCreateWord(string word, out int wordId, bool create = true)
        {
            // Looks the word up by plain = on Word.Text and returns its id, or inserts it when
            // create is true. Returns false with wordId 0 when the word is absent and create is
            // false, or when a statement cannot be prepared, or when the insert step does not end
            // with Done, as happens on a read-only connection.
            wordId = 0;

            IDbStatement getStatement = PrepareStatement("SELECT Id FROM Word WHERE Text = ?");
            if (getStatement == null) return false;

            _modelDb.Platform.SQLiteApi.BindText16(getStatement, 1, word, -1, NegativePointer);

            if (_modelDb.Platform.SQLiteApi.Step(getStatement) == Result.Row)
            {
                wordId = _modelDb.Platform.SQLiteApi.ColumnInt(getStatement, 0);
                // The lookup statement goes back to the pool before any insert.
                FinalizeStatement(getStatement);
                return true;
            }

            FinalizeStatement(getStatement);
            if (!create) return false;

            IDbStatement insertStatement = PrepareStatement("INSERT INTO Word (Text) VALUES (?)");
            if (insertStatement == null) return false;

            _modelDb.Platform.SQLiteApi.BindText16(insertStatement, 1, word, -1, NegativePointer);
            Result stepResult = _modelDb.Platform.SQLiteApi.Step(insertStatement);
            FinalizeStatement(insertStatement);

            if (stepResult != Result.Done) return false;

            // LastInsertRowid gives the rowid of the row just inserted on this handle, narrowed to
            // int.
            wordId = (int)_modelDb.Platform.SQLiteApi.LastInsertRowid(_modelDb.Handle);
            return true;
        }

        /// <summary>
        /// Same get-or-insert pattern as GetOrCreateWord, for class names. A class created here is
        /// not added to the in-memory class maps loaded at construction.
        /// </summary>
        protected bool GetOrCreatePosClass(string posClassName, out int posClassId, bool create = true)
        {
            posClassId = 0;

            IDbStatement getStatement = PrepareStatement("SELECT Id FROM PosClass WHERE Name = ?");
            if (getStatement == null) return false;

            _modelDb.Platform.SQLiteApi.BindText16(getStatement, 1, posClassName, -1, NegativePointer);

            if (_modelDb.Platform.SQLiteApi.Step(getStatement) == Result.Row)
            {
                posClassId = _modelDb.Platform.SQLiteApi.ColumnInt(getStatement, 0);
                FinalizeStatement(getStatement);
                return true;
            }

            FinalizeStatement(getStatement);

            if (!create) return false;

            IDbStatement insertStatement = PrepareStatement("INSERT INTO PosClass (Name) VALUES (?)");
            if (insertStatement == null) return false;

            _modelDb.Platform.SQLiteApi.BindText16(insertStatement, 1, posClassName, -1, NegativePointer);
            Result stepResult = _modelDb.Platform.SQLiteApi.Step(insertStatement);
            FinalizeStatement(insertStatement);

            if (stepResult != Result.Done) return false;

            posClassId = (int)_modelDb.Platform.SQLiteApi.LastInsertRowid(_modelDb.Handle);
            return true;
        }

        /// <summary>
        /// Inserts a new lexeme for the class without looking for an existing one. Returns false
        /// when the prepare fails or the step does not reach Done.
        /// </summary>
        protected bool CreateLexeme(int posClassId, out int lexemeId)
        {
            lexemeId = 0;

            IDbStatement insertStatement = PrepareStatement("INSERT INTO Lexeme (PosClassId) VALUES (?)");
            if (insertStatement == null) return false;

            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 1, posClassId);
            Result stepResult = _modelDb.Platform.SQLiteApi.Step(insertStatement);
            FinalizeStatement(insertStatement);

            if (stepResult != Result.Done) return false;

            lexemeId = (int)_modelDb.Platform.SQLiteApi.LastInsertRowid(_modelDb.Handle);
            return true;
        }

        /// <summary>
        /// Inserts one inflection; passing subclass 0 makes it the lexeme's lemma inflection for
        /// the lookups in this class.
        /// </summary>
        protected bool CreateInflection(int lexemeId, int posSubclassId, out int inflectionId)
        {
            inflectionId = 0;

            IDbStatement insertStatement = PrepareStatement("INSERT INTO Inflection (LexemeId, PosSubclassId) VALUES (?, ?)");
            if (insertStatement == null) return false;

            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 1, lexemeId);
            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 2, posSubclassId);

            Result stepResult = _modelDb.Platform.SQLiteApi.Step(insertStatement);
            FinalizeStatement(insertStatement);

            if (stepResult != Result.Done) return false;

            inflectionId = (int)_modelDb.Platform.SQLiteApi.LastInsertRowid(_modelDb.Handle);
            return true;
        }

        /// <summary>
        /// spellingOrder 0 marks the spelling that the canonical-spelling, lemma and pattern
        /// queries read.
        /// </summary>
        protected bool CreateSpelling(int inflectionId, int wordId, int spellingOrder, out int spellingId)
        {
            spellingId = 0;

            IDbStatement insertStatement = PrepareStatement(
                "INSERT INTO Spelling (InflectionId, WordId, SpellingOrder) VALUES (?, ?, ?)");
            if (insertStatement == null) return false;

            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 1, inflectionId);
            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 2, wordId);
            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 3, spellingOrder);

            Result stepResult = _modelDb.Platform.SQLiteApi.Step(insertStatement);
            FinalizeStatement(insertStatement);

            if (stepResult != Result.Done) return false;

            spellingId = (int)_modelDb.Platform.SQLiteApi.LastInsertRowid(_modelDb.Handle);
            return true;
        }

        /// <summary>
        /// Adds each word as its own lexeme in the OTHER class: a word row (reused if present), a
        /// new lexeme, a lemma inflection and a spelling with order 0, all in one transaction. A
        /// word already present still gets a new lexeme, so adding the same word twice gives two
        /// lexemes.
        /// </summary>
        public bool AddOtherWords(IEnumerable<string> words)
        {
            _modelDb.Execute("BEGIN");

            if (GetOrCreatePosClass("OTHER", out int posClassId))
            {
                const int posSubclassId = 0;
                bool succeeded = true;
                foreach (string word in words)
                {
                    // The || chain stops at the first failing step, and later steps for that word
                    // are not attempted.
                    if (!GetOrCreateWord(word, out int wordId, true) ||
                        !CreateLexeme(posClassId, out int lexemeId) ||
                        !CreateInflection(lexemeId, posSubclassId, out int inflectionId) ||
                        !CreateSpelling(inflectionId, wordId, 0, out int spellingId))
                    {
                        succeeded = false;
                        break;
                    }
                }

                if (succeeded)
                {
                    // COMMIT only when every word succeeded, so one call adds all of its words or
                    // none.
                    _modelDb.Execute("COMMIT");
                    return true;
                }
            }

            // Reached when the class cannot be obtained or any word failed; everything added in
            // this call is undone.
            _modelDb.Execute("ROLLBACK");
            return false;
        }

        /// <summary>
        /// Rebuilds the index that serves COLLATE NOCASE comparisons on Word.Text, then runs
        /// VACUUM. SQLite does not allow VACUUM inside an open transaction, so this must be called
        /// outside one.
        /// </summary>
        public void BuildWordTextNoCaseIndex()
        {
            _modelDb.Execute("DROP INDEX IF EXISTS Word_Text_Index_NOCASE");
            _modelDb.Execute("CREATE INDEX Word_Text_Index_NOCASE ON Word ('Text' COLLATE NOCASE)");
            _modelDb.Execute("VACUUM");
        }

        /// <summary>
        /// Needs the Phrase table built by IndexPhrases. Matches the word (exact before case-only),
        /// finds phrases that list it as a component, and returns the senses attached to each
        /// phrase's own inflections. Results are ordered by match kind, the word's position in the
        /// phrase, then SenseOrder.
        /// </summary>
        public IEnumerable<int> GetSenseIdsForPhrasesContainingWord(string word)
        {
            IDbStatement statement = PrepareStatement($"SELECT SenseId FROM {WordMatchQuery}INNER JOIN Spelling ON Spelling.WordId = Phrase.PhraseWordId INNER JOIN InflectionSense ON InflectionSense.InflectionId = Spelling.InflectionId INNER JOIN Phrase ON Phrase.WordId = WordMatch.WordId ORDER BY MatchOrder, WordOrder ASC, SenseOrder ASC");
            if (statement == null) yield break;

            _modelDb.Platform.SQLiteApi.BindText16(statement, 1, word, -1, NegativePointer);

            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    int senseId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                    yield return senseId;
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// Yields each OTHER-class word whose text the tokenizer splits into at least two tokens,
        /// with one entry per token. A single-character interword punctuation token gets null; any
        /// other token gets its text and word id, or 0 when the token is not in Word. Null
        /// placeholders keep list positions equal to token positions. Yields nothing when the maps
        /// loaded at construction have no OTHER class.
        /// </summary>
        private IEnumerable<Tuple<int, IReadOnlyList<Tuple<string, int>>>> FindPhrases(ITokenizer tokenizer)
        {
            if (!_posClassByName.TryGetValue("OTHER", out PosClassImpl otherPosClass)) yield break;

            Func<string, Tuple<string, int>> createWordIdTuple = delegate (string word)
            {
                if (word.Length == 1 &&
                    tokenizer.IsInterwordPunctuation(word))
                {
                    return null;
                }
                // An exact-case match is preferred through ORDER BY MatchOrder. No row gives 0,
                // which later marks the token as unsupported.
                int wordId = _modelDb.ExecuteScalar<int>($"SELECT WordId from {WordMatchQuery} ORDER BY MatchOrder ASC LIMIT 1", word);
                return new Tuple<string, int>(word, wordId);
            };

            const string query =
                "SELECT Word.Id, Word.Text FROM Word " +
                "INNER JOIN Spelling ON Spelling.WordId = Word.Id " +
                "INNER JOIN Inflection ON Inflection.Id = Spelling.InflectionId " +
                "INNER JOIN Lexeme ON Inflection.LexemeId = Lexeme.Id " +
                "WHERE Lexeme.PosClassId = ?";

            IDbStatement statement = PrepareStatement(query);
            _modelDb.Platform.SQLiteApi.BindInt(statement, 1, otherPosClass.Id);
            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    string phraseWordText = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 1);
                    // Tokenizing happens per row while the statement is mid-step; the token
                    // lookups run on separate statements.
                    List<string> composingWordWords = tokenizer.WordTokenize(phraseWordText).ToList();
                    if (composingWordWords.Count >= 2)
                    {
                        int phraseWordId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        // ToList runs every token lookup before the tuple is yielded.
                        Tuple<int, IReadOnlyList<Tuple<string, int>>> result =
                            new Tuple<int, IReadOnlyList<Tuple<string, int>>>(phraseWordId,
                                composingWordWords.Select(createWordIdTuple).ToList());
                        yield return result;
                    }
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        public IEnumerable<string> GetUnsupportedPhraseWords(ITokenizer tokenizer)
        {
            // Eager: the HashSet constructor enumerates every phrase at once. Each unknown token
            // appears once, however many phrases use it.
            return new HashSet<string>(FindPhrases(tokenizer)
                .SelectMany(t => t.Item2).Where(t => t != null && t.Item2 == 0).Select(t => t.Item1));
        }

        /// <summary>
        /// Returns a sequence of composing-word strings that aren't in the lexicon.
        /// No need to worry about case mismatches or punctuation mark differences between the lexicon and LM because we're working off lexicon data.
        /// </summary>
        public IEnumerable<string> IndexPhrases(ITokenizer tokenizer)
        {
            // Rebuilds Phrase from scratch: the table is emptied and its index dropped before the
            // bulk insert, then the index is recreated after COMMIT and the file is vacuumed.
            // Unlike the iterator methods, this runs to completion when called.
            _modelDb.Execute("CREATE TABLE IF NOT EXISTS Phrase (PhraseWordId INTEGER NOT NULL, WordId INTEGER NOT NULL, WordOrder INTEGER NOT NULL)");
            _modelDb.Execute("DELETE FROM Phrase");
            _modelDb.Execute("DROP INDEX IF EXISTS Phrase_WordId_Index");

            _modelDb.Execute("BEGIN");
            HashSet<string> unsupportedWords = new HashSet<string>();
            foreach (var phrase in FindPhrases(tokenizer))
            {
                int phraseId = phrase.Item1;
                IReadOnlyList<Tuple<string, int>> words = phrase.Item2;
                bool hadUnsupportedWord = false;
                foreach (Tuple<string, int> wordAndId in words.Where(t => t != null))
                {
                    string word = wordAndId.Item1;
                    if (wordAndId.Item2 == 0)
                    {
                        unsupportedWords.Add(word);
                        hadUnsupportedWord = true;
                    }
                }
                // A phrase with any unknown token is skipped entirely, so Phrase holds only
                // phrases whose words all resolved.
                if (!hadUnsupportedWord)
                {
                    // WordOrder is the token's position counting punctuation placeholders, and
                    // placeholders are not inserted, so orders can have gaps. Example: tokens
                    // salt, comma, pepper, with the comma as punctuation, give rows with WordOrder
                    // 0 and 2.
                    foreach (var phraseWord in
                        words.Select((t, i) => new { WordId = t?.Item2 ?? 0, Word = t?.Item1, WordOrder = i }))
                    {
                        if (phraseWord.Word != null)
                        {
                            _modelDb.Execute("INSERT INTO Phrase (PhraseWordId, WordId, WordOrder) VALUES (?, ?, ?)", phraseId, phraseWord.WordId, phraseWord.WordOrder);
                        }
                    }
                }
            }

            _modelDb.Execute("COMMIT");

            _modelDb.Execute("CREATE INDEX Phrase_WordId_Index ON Phrase (WordId)");
            _modelDb.Execute("VACUUM");

            return unsupportedWords;
        }

        public bool IsSupportedWord(string word)
        {
            // True when the word, in exact or case-only form, has any Word row with a nonzero id.
            return 0 != _modelDb.ExecuteScalar<int>($"SELECT WordId from {WordMatchQuery} LIMIT 1", word);
        }

        public IEnumerable<string> GetOtherWords()
        {
            // Spellings of every inflection of every lexeme in the class named OTHER; the query
            // has no ORDER BY.
            IDbStatement statement = PrepareStatement("SELECT Word.Text From PosClass INNER JOIN Lexeme ON Lexeme.PosClassId = PosClass.Id INNER JOIN Inflection ON Inflection.LexemeId = Lexeme.Id INNER JOIN Spelling ON Spelling.InflectionId = Inflection.Id INNER JOIN Word ON Word.Id = Spelling.WordId WHERE PosClass.Name = 'OTHER'");
            if (statement == null) yield break;

            try
            {
                while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    string phraseWord = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 0);
                    yield return phraseWord;
                }
            }
            finally
            {
                FinalizeStatement(statement);
            }
        }

        /// <summary>
        /// An iterator: nothing happens until the result is enumerated, and the table is fully
        /// filled only when enumeration reaches the end. It empties InflectionSense, then, inside
        /// one transaction, attaches each sense word's ids to every inflection chosen for it. Sense
        /// words with no inflection are yielded back. Flags are not set here;
        /// SetInflectionSenseFlags sets them afterwards.
        /// </summary>
        public IEnumerable<ISenseWord> PopulateInflectionSense(IEnumerable<ISenseWord> senseWords,
            IReadOnlyDictionary<string, IReadOnlyList<string>> posMap)
        {
            IDbStatement insertStatement = PrepareStatement(
                "INSERT INTO InflectionSense (InflectionId, SenseId, SenseOrder) VALUES (?, ?, ?)");

            // The DELETE runs before BEGIN, outside the transaction.
            _modelDb.Execute("DELETE FROM InflectionSense");

            _modelDb.Execute("BEGIN");
            try
            {
                foreach (var t in GetInflectionIdsForSenseWords(senseWords, posMap))
                {
                    ISenseWord senseWord = t.Item1;
                    IReadOnlyList<int> inflectionIds = t.Item2;

                    // A sense word with no inflection adds no rows and is handed back to the
                    // caller.
                    if (inflectionIds.Count == 0)
                    {
                        yield return senseWord;
                        continue;
                    }

                    foreach (int inflectionId in inflectionIds)
                    {
                        // SenseOrder restarts at 0 for each inflection. Example: SenseIds [8, 3]
                        // and inflections 40 and 41 give rows (40,8,0), (40,3,1), (41,8,0),
                        // (41,3,1).
                        int senseOrder = 0;
                        foreach (int senseId in senseWord.SenseIds)
                        {

                            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 1, inflectionId);
                            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 2, senseId);
                            _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 3, senseOrder);

                            if (_modelDb.Platform.SQLiteApi.Step(insertStatement) !=
                                Result.Done)
                            {
                                throw new Exception(
                                    $"Failed to insert Sense ({inflectionId},{senseId},{senseOrder})");
                            }

                            // Resetting after each insert lets the same statement be rebound for
                            // the next row without returning it to the pool.
                            _modelDb.Platform.SQLiteApi.Reset(insertStatement);

                            senseOrder++;
                        }
                    }
                }
            }
            finally
            {
                // COMMIT runs on every way out of the loop, including an exception or a disposed
                // enumerator, so rows inserted up to that point are kept. The statement returns to
                // the pool only after the commit.
                _modelDb.Execute("COMMIT");
                FinalizeStatement(insertStatement);
            }
        }

        /// <summary>
        /// Also an iterator: SenseLabel is recreated and filled only as the result is enumerated.
        /// The COMMIT, index creation and VACUUM after the loop run only when enumeration reaches
        /// the end. Label texts with no Word row (plain =), or whose insert fails, are yielded
        /// back.
        /// </summary>
        public IEnumerable<string> PopulateSenseLabels(IEnumerable<Tuple<int, IReadOnlyList<string>>> senseLabels)
        {
            _modelDb.Execute("CREATE TABLE IF NOT EXISTS SenseLabel (SenseId INTEGER NOT NULL, WordId INTEGER NOT NULL, WordOrder INTEGER NOT NULL)");
            _modelDb.Execute("DELETE FROM SenseLabel");
            _modelDb.Execute("DROP INDEX IF EXISTS SenseLabel_SenseId_Index");

            _modelDb.Execute("BEGIN");
            foreach (var senseLabel in senseLabels)
            {
                int wordOrder = 0;
                // WordOrder advances only after a successful insert, so stored orders stay
                // contiguous. Example: labels alpha, beta and gamma, with beta missing from Word,
                // store alpha as 0 and gamma as 1, and yield beta.
                foreach (string labelText in senseLabel.Item2)
                {
                    // Each pass takes the lookup and insert statements back from their pool stacks
                    // rather than compiling them again.
                    IDbStatement getWordIdStatement = PrepareStatement("SELECT Id FROM Word WHERE Text = ?");
                    if (getWordIdStatement == null)
                    {
                        yield return labelText;
                        continue;
                    }
                    _modelDb.Platform.SQLiteApi.BindText16(getWordIdStatement, 1, labelText, -1, NegativePointer);

                    if (_modelDb.Platform.SQLiteApi.Step(getWordIdStatement) != Result.Row)
                    {
                        yield return labelText;
                        FinalizeStatement(getWordIdStatement);
                        continue;
                    }
                    int labelTextWordId = _modelDb.Platform.SQLiteApi.ColumnInt(getWordIdStatement, 0);
                    
                    IDbStatement insertStatement = PrepareStatement("INSERT INTO SenseLabel (SenseId, WordId, WordOrder) VALUES (?, ?, ?)");
                    if (insertStatement == null)
                    {
                        yield return labelText;
                        FinalizeStatement(getWordIdStatement);
                        continue;
                    }

                    _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 1, senseLabel.Item1);
                    _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 2, labelTextWordId);
                    _modelDb.Platform.SQLiteApi.BindInt(insertStatement, 3, wordOrder);

                    Result stepResult = _modelDb.Platform.SQLiteApi.Step(insertStatement);
                    FinalizeStatement(insertStatement);

                    if (stepResult != Result.Done)
                    {
                        yield return labelText;
                        FinalizeStatement(getWordIdStatement);
                        continue;
                    }

                    wordOrder++;
                    FinalizeStatement(getWordIdStatement);
                }
            }
            _modelDb.Execute("COMMIT");        
            _modelDb.Execute("CREATE INDEX SenseLabel_SenseId_Index ON SenseLabel (SenseId)");
            _modelDb.Execute("VACUUM");
        }

        public IEnumerable<ISenseWord> GetUnsupportedSenseWords(IEnumerable<ISenseWord> senseWords,
            IReadOnlyDictionary<string, IReadOnlyList<string>> posMap)
        {
            // Runs the same inflection selection as PopulateInflectionSense without writing
            // anything, and returns the sense words that it would hand back as having no
            // inflection.
            return GetInflectionIdsForSenseWords(senseWords, posMap).Where(t => t.Item2.Count == 0).Select(t => t.Item1);
        }

        /// <summary>
        /// Lazily pairs each sense word with the inflections chosen for it. The PosTag is looked up
        /// in posMap to get an ordered list of category names, with OTHER appended as the last
        /// fallback; a tag missing from posMap tries only OTHER.
        /// </summary>
        private IEnumerable<Tuple<ISenseWord, IReadOnlyList<int>>> GetInflectionIdsForSenseWords(IEnumerable<ISenseWord> senseWords,
            IReadOnlyDictionary<string, IReadOnlyList<string>> posMap)
        {
            string[] fallBackPosClassNames = new[] {"OTHER" };
            foreach (ISenseWord senseWord in senseWords)
            {
                IReadOnlyList<int> inflectionIds = null;
                if (posMap.TryGetValue(senseWord.PosTag, out IReadOnlyList<string> posClassNames))
                {
                    inflectionIds =
                        GetInflectionIdsForAttachingSenses(senseWord.Word, posClassNames.Concat(fallBackPosClassNames));
                }
                else
                {
                    inflectionIds = GetInflectionIdsForAttachingSenses(senseWord.Word, fallBackPosClassNames);
                }

                yield return new Tuple<ISenseWord, IReadOnlyList<int>>(senseWord, inflectionIds);
            }
        }

        /// <summary>
        /// Walks the class's lexemes for the word, exact-case matches first, and stops at the first
        /// lexeme that has a lemma inflection. If the word spells that lemma inflection, only that
        /// one is returned; otherwise every inflection of the lexeme that the word spells. Example:
        /// lexeme 7 with lemma inflection 39 and a word spelling only 40 gives [40], while a word
        /// spelling 39 and 41 gives [39].
        /// </summary>
        private IReadOnlyList<int> GetInflectionIdsForAttachingSenses(string word, PosClassImpl posClass)
        {
            foreach (int lexemeId in GetLexemeIds(word, posClass.Id))
            {
                // GetInflectionIdsForLexeme(lexemeId, 0) returns lemma inflection ids, and a 0
                // from FirstOrDefault means the lexeme has none, so that lexeme is skipped.
                int inflectionId = GetInflectionIdsForLexeme(lexemeId, 0).FirstOrDefault();
                if (inflectionId != 0)
                {
                    // This lookup uses plain = on Word.Text, so a lexeme reached only through a
                    // case-insensitive match can give an empty list here; the caller then moves on
                    // to its next category.
                    HashSet<int> inflectionIds = new HashSet<int>(GetInflectionIdsForLexeme(word, lexemeId));

                    if (inflectionIds.Contains(inflectionId))
                    {
                        return new List<int> { inflectionId };
                    }

                    return inflectionIds.ToList();
                }
            }

            return new List<int>();
        }

        /// <summary>
        /// For a subclass, every inflection of that subclass that the word spells is returned, with
        /// no lemma preference.
        /// </summary>
        private IReadOnlyList<int> GetInflectionIdsForAttachingSenses(string word, PosSubclassImpl posSubclass)
        {
            return GetInflectionIdsForWordPosSubclassId(word, posSubclass.Id).Select(t => t.Item1).ToList();
        }

        /// <summary>
        /// Categories are tried in order and the first one producing inflections wins; unknown
        /// names are skipped. An empty list means no category matched.
        /// </summary>
        private IReadOnlyList<int> GetInflectionIdsForAttachingSenses(string word, IEnumerable<string> posCategoryNames)
        {
            foreach (string posCategoryName in posCategoryNames)
            {
                if (GetClassOrSubclassForPosCategoryName(posCategoryName, out PosClassImpl posClass,
                    out PosSubclassImpl posSubclass))
                {
                    IReadOnlyList<int> inflectionIds = null;
                    if (posClass != null)
                    {
                        inflectionIds = GetInflectionIdsForAttachingSenses(word, posClass);
                    }
                    else if (posSubclass != null)
                    {
                        inflectionIds = GetInflectionIdsForAttachingSenses(word, posSubclass);
                    }

                    if (inflectionIds != null && inflectionIds.Count != 0)
                    {
                        return inflectionIds;
                    }
                }
            }

            return new List<int>();
        }

        /// <summary>
        /// Overwrites Flags on every existing InflectionSense row of the chosen inflections. With
        /// no category, every inflection the word spells in exact or case-only form is used,
        /// without lemma expansion. A subclass name uses that subclass's inflections, and a class
        /// name uses only lemma inflections the word spells exactly. An unknown name changes
        /// nothing. Each UPDATE runs on its own, outside any transaction opened here.
        /// </summary>
        public void SetInflectionSenseFlags(string word, InflectionSenseFlags flags, string posCategoryName = null)
        {
            IList<int> inflectionIds;
            if (posCategoryName == null)
            {
                // Doing it with PosSubclassId == 0 returns a lot of accented characters, thanks to SQLite casing-insensitivity.
                inflectionIds = GetInflectionIdsForWord(word, false).Select(t => t.Item1).ToList();
            }
            else
            {
                // The boolean result is not needed, because an unknown name leaves both out values
                // null and the else branch returns.
                GetClassOrSubclassForPosCategoryName(posCategoryName, out PosClassImpl posClass, out PosSubclassImpl posSubclass);
                if (posSubclass != null)
                {
                    inflectionIds = GetInflectionIdsForWordPosSubclassId(word, posSubclass.Id).Select(t => t.Item1).ToList();
                }
                else if (posClass != null)
                {
                    inflectionIds = GetLemmaInflectionIdsForLemmaWord(word, posClass.Id).Select(t => t.Item1).ToList();
                }
                else
                {
                    return;
                }
            }

            foreach (int inflectionId in inflectionIds)
            {
                // Only rows that already exist are changed; an inflection with no senses gets no
                // new row.
                _modelDb.Execute("UPDATE InflectionSense SET Flags = ? WHERE InflectionId = ?", flags, inflectionId);
            }
        }
    }
}
