/*
 * Opens a SQLite symbol library, read-only by default, and answers questions about it: which
 * symbol ids exist, which ids match a label and tag filters, what image bytes a symbol has, and a
 * random symbol. The constructor reads the id set, the first properties row and the Tag table up
 * front, and derives the Mixed/Neutral and Warning tag id lists from them. The symbol-to-tag map
 * is built only on first use and then kept. HasSymbolId and SearchIds share their tag filtering
 * through CategorizeTagsByPrefix and ValidateSymbolTags. Tag, SymbolTag and SymbolSetProperties
 * map table rows and compare by value rather than by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using Briteza.DataStructures;
using TableAttribute = SQLite.Net.Attributes.TableAttribute;

namespace Snap.Core.LanguageModel.Impl
{
    /// <summary>
    /// Owns one SQLiteConnection for its lifetime. Dispose closes it, and after that the lazy tag
    /// map, if not yet built, comes back empty.
    /// </summary>
    public class SymbolLibrary : ISymbolLibrary, IDisposable
    {
        /// <summary>
        /// Compared exactly (ordinal Equals) against Tag.TagCategory. Only Age and Gender become
        /// filter categories in CategorizeTagsByPrefix, while Warning is matched as a category
        /// prefix.
        /// </summary>
        public static string AgeCategoryEnglish = "Age";
        public static string GenderCategoryEnglish = "Gender";
        public static string WarningCategoryEnglish = "Warning";

        /// <summary>
        /// A tag whose TagName equals Mixed or Neutral, in any category, goes into MixedNeutralTags
        /// and lets a symbol pass a category filter it would otherwise fail.
        /// </summary>
        public static string MixedTypeEnglish = "Mixed";
        public static string NeutralTypeEnglish = "Neutral";
        public static string UnknownTypeEnglish = "Unknown";
        public static string TeenTypeEnglish = "Teen";

        public static string AlphabetCategory = "Alphabet";
        
        /// <summary>
        /// Written in regular-expression syntax against the "Category:Name" text a Tag converts to;
        /// for example, "Gender:Mixed" matches the middle pattern.
        /// </summary>
        public static string WarniingCategoryTagExpression = "Warning.*";
        public static string MixedNeutralNameTagExpression = ".*?:(?:Mixed|Neutral)";
        public static string AlphabetCategoryTagExpression = "Alphabet:.*?";

        /// <summary>
        /// Shared by all instances and seeded from the tick count, so GetRandom picks differ
        /// between runs.
        /// </summary>
        private static readonly Random Rand = new Random(Environment.TickCount);
        /// <summary>
        /// Passed as the destructor argument to BindText16. In the SQLite C API a value of -1 means
        /// SQLITE_TRANSIENT, so SQLite copies the bound string before the call returns.
        /// </summary>
        private static readonly IntPtr NegativePointer = new IntPtr(-1);

        /// <summary>
        /// Queries read TableName and ColumnName from these descriptors, so the SQL text follows
        /// the mapped table and column names.
        /// </summary>
        private static readonly TableColumn SymbolIdTblCol = TableColumn.Factory<Symbol, int>(symbol => symbol.SymbolId);

        private static readonly TableColumn SymbolLabelTblCol = TableColumn.Factory<Symbol, string>(symbol => symbol.Label);

        private static readonly TableColumn SymbolImageTblCol = TableColumn.Factory<Symbol, byte[]>(symbol => symbol.Image);
        
        private static readonly TableColumn VersionTableColumn = TableColumn.Factory<SymbolSetProperties, string>(props => props.Version);

        private static readonly TableColumn TagNameTableColumn = TableColumn.Factory<Tag, string>(tag => tag.TagName);
        private static readonly TableColumn SymbolTagSymbolIdTblCol = TableColumn.Factory<SymbolTag, int>(symbolTag => symbolTag.SymbolId);
        
        /// <summary>
        /// Pairs one symbol id with all its SymbolTag rows, as produced by the GroupBy in
        /// CreateSymbolTagPairs.
        /// </summary>
        private struct SymbolTagGroup
        {
            public int SymbolId { get; }
            public List<SymbolTag> SymbolTagList { get; }

            public SymbolTagGroup(int symbolId, List<SymbolTag> tagIds)
            {
                SymbolId = symbolId;
                SymbolTagList = tagIds;
            }
        }

        /// <summary>
        /// Shared empty result for symbols with no tag rows, so GetSymbolTags never returns null.
        /// </summary>
        private static readonly IReadOnlyList<SymbolTag> EmptySymbolTags = new List<SymbolTag>();

        private readonly WeakObjectCache<int, ILibrarySymbolImage> _imageCache = new WeakObjectCache<int, ILibrarySymbolImage>();
        private readonly ILogger _logger;
        private readonly SQLiteConnection _symDb;
        /// <summary>
        /// Row count of the Symbol table; it stays zero until GetRandom first reads it.
        /// </summary>
        private int _count;

        private bool _disposed;

        private bool _imageDataEncrypted;

        /// <summary>
        /// Built on first access through SymbolTagPairs and then kept; null means not built yet.
        /// </summary>
        private Dictionary<int, List<SymbolTag>> _symbolTagPairs;

        private Dictionary<int, List<SymbolTag>> SymbolTagPairs => _symbolTagPairs ?? (_symbolTagPairs = CreateSymbolTagPairs());

        /// <summary>
        /// Every SymbolId in the Symbol table, loaded in the constructor and consulted by both
        /// HasSymbolId overloads.
        /// </summary>
        private HashSet<int> _symIds;

        /// <summary>
        /// Reads happen in order: ids, properties, tags. A missing or empty Tag table is logged and
        /// tolerated. GetTableItems throws on an empty SymbolSetProperties table, and that
        /// exception leaves the constructor uncaught.
        /// </summary>
        public SymbolLibrary(ISQLitePlatform platform, string symbolLibraryPath, SQLiteOpenFlags flags = SQLiteOpenFlags.ReadOnly)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<SymbolLibrary>>();

            Path = symbolLibraryPath;
            _symDb = new SQLiteConnection(platform, symbolLibraryPath, flags);

            // Wrapping the lazy reader in a HashSet enumerates it to the end, so its statement is
            // finalized before the next query.
            _symIds = new HashSet<int>(GetAllSymbolIds(_symDb, SymbolIdTblCol));

            SymbolSetProperties = GetTableItems<SymbolSetProperties>(_symDb, VersionTableColumn)?.FirstOrDefault();
            try
            {
                Tags = GetTableItems<Tag>(_symDb, TagNameTableColumn);
            }
            catch (Exception e)
            {
                Tags = new List<Tag>();
                _logger.LogWarning(e, $"SymbolLibrary: could not find {TagNameTableColumn.TableName} entry in {symbolLibraryPath}");
            }

            // Example: Tag rows Gender:Mixed (id 5), Age:Neutral (id 9) and Gender:Male (id 6)
            // give MixedNeutralTagIds [5, 9].
            MixedNeutralTags = Tags?.Where(tag => tag.TagName.Equals(MixedTypeEnglish) || tag.TagName.Equals(NeutralTypeEnglish)).ToList();
            MixedNeutralTagIds = MixedNeutralTags?.Select(tag => tag.Id).ToList() ?? new List<int>();
            // Ordinal prefix match on the category, so "Warning" and any category starting with it
            // mark the explicit tags that excludeExplicit filters out.
            ExplicitTagIds = Tags?.Where(tag => tag.TagCategory.StartsWith(WarningCategoryEnglish, StringComparison.Ordinal)).Select(tag => tag.Id).ToList() ?? new List<int>();

            // Copied once here; GetImageData checks it on every read to decide whether to
            // unscramble.
            _imageDataEncrypted = SymbolSetProperties.ImageDataEncrypted;
        }

        public SymbolSetProperties SymbolSetProperties { get; }

        public List<Tag> Tags { get; }
        public List<Tag> MixedNeutralTags { get; }
        public List<int> MixedNeutralTagIds { get; }

        public List<int> ExplicitTagIds { get; }

        public string Path { get; }

        /// <summary>
        /// Lazy iterator. The cached set is used when it holds ids; otherwise the table is read
        /// again and the set replaced, which happens only once enumeration starts.
        /// </summary>
        public IEnumerable<int> GetAllSymbolIds()
        {
            if (_symIds != null && _symIds.Any())
            {
                foreach (var symId in _symIds)
                {
                    yield return symId;
                }
            }
            else
            {
                _symIds = new HashSet<int>(GetAllSymbolIds(_symDb, SymbolIdTblCol));
                foreach (var symId in _symIds)
                {
                    yield return symId;
                }
            }
        }

        public bool HasSymbolId(int id)
        {
            return _symIds?.Contains(id) ?? false;
        }

        /// <summary>
        /// With no filter tags and excludeExplicit false, any existing id passes without touching
        /// the tag map. Otherwise the id must exist and pass ValidateSymbolTags, which builds the
        /// map on first use. enabledTags is enumerated before the id check, so a null argument
        /// throws even for unknown ids.
        /// </summary>
        public bool HasSymbolId(int id, IEnumerable<Tag> enabledTags, bool excludeExplicit)
        {
            if (_symIds == null)
            {
                return false;
            }
            
            var filterTags = enabledTags.ToList();   
            if (_symIds.Contains(id))
            {
                if(!filterTags.Any() && !excludeExplicit)
                {
                    return true;
                }
                return ValidateSymbolTags(id, CategorizeTagsByPrefix(filterTags),
                    excludeExplicit ? ExplicitTagIds : new List<int>());
            }

            return false;
        }

        /// <summary>
        /// The factory handed to _imageCache wraps getDataFunc in a LibrarySymbolImage keyed by the
        /// same id; no image bytes are read in this method.
        /// </summary>
        public ILibrarySymbolImage GetSymbolImage(int librarysymbolId, Func<byte[]> getDataFunc)
        {
            return _imageCache.Get(librarysymbolId, () => { return new LibrarySymbolImage(librarysymbolId, getDataFunc); });
        }

        /// <summary>
        /// Lazy iterator: nothing is prepared until the first MoveNext. Labels must match exactly,
        /// with SQLite's NOCASE collation folding only ASCII letters, so "cat" finds "Cat" but not
        /// "Cats". Each hit is then filtered by ValidateSymbolTags, and cancellation ends the
        /// sequence quietly rather than throwing.
        /// </summary>
        public IEnumerable<int> SearchIds(string labelQuery, IEnumerable<Tag> enabledFilterTags, bool excludeExplicit, CancellationToken ct = default)
        {
            if (_symDb is null)
            {
                yield break;
            }

            var queryText = $"SELECT {SymbolIdTblCol} FROM {SymbolIdTblCol.TableName}" +
                            $" WHERE {SymbolLabelTblCol} = ? COLLATE NOCASE";

            var statement = _symDb.Platform.SQLiteApi.Prepare2(
                _symDb.Handle, queryText);

            if (statement is null)
            {
                yield break;
            }

            try
            {
                // Index 1 is the single "?" placeholder; length -1 makes SQLite read the UTF-16
                // text up to its terminator.
                _symDb.Platform.SQLiteApi.BindText16(statement, 1, labelQuery, -1, NegativePointer);

                // Computed once before the loop, so every row is checked against the same
                // categories and excluded ids.
                var categorizedTags = CategorizeTagsByPrefix(enabledFilterTags);
                var explicitTagIds = excludeExplicit ? ExplicitTagIds : new List<int>();

                while (_symDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }

                    var symId = _symDb.Platform.SQLiteApi.ColumnInt(statement, 0);

                    if (ValidateSymbolTags(symId, categorizedTags, explicitTagIds))
                        yield return symId;
                }
            }
            finally
            {
                // Runs when the rows run out, on cancellation, or when the caller disposes the
                // enumerator early, for example after First().
                _symDb.Platform.SQLiteApi.Finalize(statement);
            }
        }

        /// <summary>
        /// Picks a row offset uniformly in [0, count). With 500 symbols, rnd falls between 0 and
        /// 499, and "LIMIT 1 OFFSET 499" returns the last row in scan order. The image comes from
        /// the row already loaded rather than through GetImageData, so no unscrambling is applied.
        /// </summary>
        public void GetRandom(out ILibrarySymbolImage librarySymbolImage, out string label)
        {
            // _count belongs to this instance, so each library reads its own count once.
            if (_count == 0)
            {
                // Cached after the first nonzero result, so rows added later on a writable
                // connection are not counted. An empty table leaves it zero; Rand.Next(0) then
                // returns 0, and First finds no row and throws.
                _count = _symDb.Table<Symbol>().Count();
            }

            var rnd = Rand.Next(_count);
            var symbol = _symDb.Query<Symbol>($"SELECT * FROM {SymbolIdTblCol.TableName} LIMIT 1 OFFSET {rnd}").First();
            librarySymbolImage = new LibrarySymbolImage(symbol.SymbolId, symbol.Image);
            label = symbol.Label;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Lazy: each path is opened with the default read-only flags only when enumeration reaches
        /// it. That library is disposed after its ids are yielded or when the caller stops early,
        /// and ids repeated across libraries are yielded again.
        /// </summary>
        public static IEnumerable<int> GetSymbolIdsFromSymbolLibraries(ISQLitePlatform platform,
            IEnumerable<string> symbolLibraryPaths)
        {
            foreach (var path in symbolLibraryPaths)
            {
                using (var symLib = new SymbolLibrary(platform, path))
                {
                    foreach (var symId in symLib.GetAllSymbolIds())
                    {
                        yield return symId;
                    }
                }
            }
        }

        /// <summary>
        /// We need to make this static factory function available here because SymbolLibrary.LibrarySymbolImage
        /// is not visible outside of this class.
        /// </summary>
        /// <param name="identifier">Symbol ID.</param>
        /// <param name="data">Function returning the symbol image data.</param>
        /// <returns>A new ILibrarySymbolImage.</returns>
        public static ILibrarySymbolImage FactoryLibrarySymbolImage(int identifier, Func<byte[]> data)
        {
            return new LibrarySymbolImage(identifier, data);
        }

        /// <summary>
        /// Returns null when the connection or its API is missing, or when the statement fails to
        /// prepare. The int id is interpolated into the SQL, only the first matching row is read,
        /// and the statement is finalized before any unscrambling.
        /// </summary>
        public byte[] GetImageData(int librarySymbolId)
        {
            byte[] iconData = null;
            if (_symDb?.Handle == null || _symDb?.Platform?.SQLiteApi == null)
            {
                return null;
            }

            var qny = $"SELECT {SymbolImageTblCol.ColumnName} FROM {SymbolIdTblCol.TableName} WHERE {SymbolIdTblCol.ColumnName} == {librarySymbolId}";
            var statement = _symDb.Platform.SQLiteApi.Prepare2(_symDb.Handle, qny);

            if (statement is null)
            {
                return null;
            }

            if (_symDb.Platform.SQLiteApi.Step(statement) == Result.Row)
            {
                iconData = _symDb.Platform.SQLiteApi.ColumnByteArray(statement, 0);
            }
            _symDb.Platform.SQLiteApi.Finalize(statement);

            if (_imageDataEncrypted)
            {
                iconData = Utils.UnScramble(iconData);
            }
            return iconData;
        }

        /// <summary>
        /// Reads the lazily built map; a symbol without tag rows gets the shared empty list.
        /// </summary>
        public IReadOnlyList<SymbolTag> GetSymbolTags(int symId)
        {
            return SymbolTagPairs.TryGetValue(symId, out List<SymbolTag> symbTagList) ? symbTagList : (IReadOnlyList<SymbolTag>)EmptySymbolTags;
        }

        /// <summary>
        /// Exact category match, so "Gender" with the example tags above returns [5]. The list is
        /// recomputed on each call.
        /// </summary>
        public List<int> MixedTagIdsForPrefix(string prefix)
        {
            return MixedNeutralTags.Where(tag => tag.TagCategory.Equals(prefix)).Select(tag => tag.Id).ToList();
        }

        /// <summary>
        /// Closes the connection once; a call with disposing false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _disposed)
            {
                return;
            }

            _symDb?.Dispose();
            _disposed = true;
        }
        
        /// <summary>
        /// Groups SymbolTag rows by SymbolId, so each id is added once: rows (3,10), (3,11), (4,10)
        /// give {3: [(3,10),(3,11)], 4: [(4,10)]}. A missing or empty SymbolTag table is logged and
        /// yields an empty map, so every symbol counts as untagged. After disposal the empty map is
        /// returned, and SymbolTagPairs keeps it.
        /// </summary>
        private Dictionary<int, List<SymbolTag>> CreateSymbolTagPairs()
        {
            var symPairs = new Dictionary<int, List<SymbolTag>>();
            if (_disposed)
            {
                return symPairs;
            }

            List<SymbolTag> symbTagTable;
            try
            {
                symbTagTable = GetTableItems<SymbolTag>(_symDb, SymbolTagSymbolIdTblCol);
            }
            catch (Exception)
            {
                symbTagTable = new List<SymbolTag>();
                _logger.LogWarning($"SymbolLibrary: could not find {SymbolTagSymbolIdTblCol} entry in {_symDb.DatabasePath}");
            }

            var uniqueSymbolIds = new HashSet<SymbolTagGroup>(symbTagTable?.GroupBy(tag => tag.SymbolId, tag => tag,
                (id, tagIds) => new SymbolTagGroup(id, tagIds.ToList())));
         
            foreach (var symTag in uniqueSymbolIds)
            {
                symPairs.Add(symTag.SymbolId, symTag.SymbolTagList);
            }

            return symPairs;
        }

        /// <summary>
        /// Rejects a symbol that carries any excluded id. For each filter category holding tags,
        /// the symbol passes if it has a Mixed or Neutral tag of that category, or any of that
        /// category's filter tag ids. With filter Gender:Male (id 6), a symbol tagged only
        /// Gender:Mixed (id 5) passes, while one tagged only Age:Adult fails.
        /// </summary>
        private bool ValidateSymbolTags(int symId, Dictionary<string, IEnumerable<Tag>> categorizedTags, IEnumerable<int> excludedTagIds)
        {
            IReadOnlyList<SymbolTag> symbTagListForSym = GetSymbolTags(symId);
            var allTagIds = symbTagListForSym.Select(symbTag => symbTag.TagId).ToList();
            if (allTagIds.Intersect(excludedTagIds).Any())
            {
                return false;
            }

            foreach (var catTagIdPair in categorizedTags ?? new Dictionary<string, IEnumerable<Tag>>())
            {
                var tagList = catTagIdPair.Value.ToList();
                if (!tagList.Any())
                {
                    continue;
                }

                var prefix = catTagIdPair.Key;
                if (tagList.Count > 0 && symbTagListForSym.Any(symbolTag => MixedTagIdsForPrefix(prefix).Contains(symbolTag.TagId)))
                {
                    continue;
                }
                if (!tagList.Select(tag => tag.Id).Intersect(allTagIds).Any())
                {
                    return false;
                }
            }
            return true;
        }

        // For example <"Gender:Mixed", "Gender:Male", "Gender:Female", "Age:Teen", "Age:Adult"> returns
        // <<"Gender", "Gender:Mixed", "Gender:Male", "Gender:Female">, 
        // <"Age", "Age:Teen", "Age:Adult">>
        private Dictionary<string, IEnumerable<Tag>> CategorizeTagsByPrefix(IEnumerable<Tag> filterTags)
        {
            var catTagPairs = new Dictionary<string, IEnumerable<Tag>>();
            var tagList = filterTags.ToList();
            if (tagList.Any(tag => tag.TagCategory.Equals(AgeCategoryEnglish)))
            {
                catTagPairs.Add(AgeCategoryEnglish, tagList.Where(tag => tag.TagCategory.Equals(AgeCategoryEnglish)).ToList());
            }

            if (tagList.Any(tag => tag.TagCategory.Equals(GenderCategoryEnglish)))
            {
                catTagPairs.Add(GenderCategoryEnglish, tagList.Where(tag => tag.TagCategory.Equals(GenderCategoryEnglish)).ToList());
            }

            return catTagPairs;
        }

        /// <summary>
        /// Lazy reader of one integer column; the statement is finalized when enumeration finishes
        /// or the enumerator is disposed.
        /// </summary>
        private static IEnumerable<int> GetAllSymbolIds(SQLiteConnection symDbConn, TableColumn tableCol)
        {
            var statement = symDbConn.Platform.SQLiteApi.Prepare2(symDbConn.Handle, $"SELECT {tableCol.ColumnName} FROM {tableCol.TableName}");

            try
            {
                while (symDbConn.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    yield return symDbConn.Platform.SQLiteApi.ColumnInt(statement, 0);
                }
            }
            finally
            {
                symDbConn.Platform.SQLiteApi.Finalize(statement);
            }
        }

        /// <summary>
        /// Loads every row of the table as TTable objects and throws on an empty result. Callers
        /// either catch that and use an empty list or, for the properties read, let it propagate.
        /// </summary>
        private static List<TTable> GetTableItems<TTable>(SQLiteConnection symDbConn, TableColumn tableCol) where TTable : class
        {
            var queryString = "SELECT * FROM " + tableCol.TableName;
            var tableItemList = symDbConn.Query<TTable>(queryString);
            if (tableItemList == null || !tableItemList.Any())
            {
                throw new Exception($"SymbolLibrary: could not find {tableCol.TableName} entry in {symDbConn.DatabasePath}");
            }

            return tableItemList;
        }

        /// <summary>
        /// Row shape for the Symbol table; GetRandom's SELECT * fills all four columns.
        /// </summary>
        [TableAttribute("Symbol")]
        private class Symbol
        {
            [Column("SymbolId")]
            public int SymbolId { get; set; }

            [Column("Image")]
            public byte[] Image { get; set; }

            [Column("MonoImage")]
            public byte[] MonoImage { get; set; }

            [Column("Label")]
            public string Label { get; set; }
        }

        /// <summary>
        /// The identifier is the library prefix followed by the numeric id, so id 42 gives the
        /// prefix then "42"; LibrarySymbolId keeps the plain number.
        /// </summary>
        private class LibrarySymbolImage : BritezaImage, ILibrarySymbolImage
        {
            public LibrarySymbolImage(int librarySymbolId, Func<byte[]> dataProvider)
                : base(IdentifierFromLibrarySymbolId(librarySymbolId), dataProvider, false)
            {
                LibrarySymbolId = librarySymbolId;
            }

            public LibrarySymbolImage(int librarySymbolId, byte[] data)
                : base(IdentifierFromLibrarySymbolId(librarySymbolId), data)
            {
                LibrarySymbolId = librarySymbolId;
            }

            public int LibrarySymbolId { get; }

            /// <summary>
            /// Builds a new image with the same id from this image's Data.
            /// </summary>
            public override IBritezaData DeepCopy()
            {
                return new LibrarySymbolImage(LibrarySymbolId, Data);
            }

            private static string IdentifierFromLibrarySymbolId(int librarySymbolId)
            {
                return $"{LibrarySymbolImageConstants.SymbolIdentifierPrefix}{librarySymbolId}";
            }
        }
    }

    /// <summary>
    /// Mapped row of the SymbolSetProperties table; SymbolLibrary uses the first row.
    /// </summary>
    [Table("SymbolSetProperties")]
    public class SymbolSetProperties : ILocalizable
    {
        [Column("Guid")]
        public Guid Guid { get; set; }

        [Column("SchemaVersion")]
        public string SchemaVersion { get; set; }

        [Column("Version")]
        public string Version { get; set; }

        [Column("Description")]
        public string Description { get; set; }

        [Column("DisplayName")]
        public string DisplayName { get; set; }

        [Column("IsBuiltIn")]
        public bool IsBuiltIn { get; set; }

        [Column("ImageDataEncrypted")]
        public bool ImageDataEncrypted { get; set; }

        public void Localize()
        {
            Description = Description;
            DisplayName = DisplayName;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Orders by Guid, then by Version, Description and DisplayName compared ordinally. Any
        /// object that is not a SymbolSetProperties, including null, gives -1.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            var otherSymSetProps = obj as SymbolSetProperties;
            if (otherSymSetProps == null)
            {
                return -1;
            }

            var result = Guid.CompareTo(otherSymSetProps.Guid);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(Version, otherSymSetProps.Version);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(Description, otherSymSetProps.Description);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(DisplayName, otherSymSetProps.DisplayName);
            if (result != 0)
            {
                return result;
            }

            return 0;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        /// <summary>
        /// Hashes DisplayName alone, through ToString; objects that are equal under CompareTo share
        /// it.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Serializes as "Category:Name" through the implicit string conversion, and compares, equates
    /// and hashes by that text. Id takes no part, so two rows with the same category and name but
    /// different ids are equal.
    /// </summary>
    [Table("Tag")]
    public class Tag : ILocalizable, IEquatable<Tag>, IComparable
    {
        private const char PrefixSep = ':';

        public Tag()
        {
        }

        /// <summary>
        /// Splits on ':' and keeps the first two parts: "Age:Teen" gives Age and Teen, "A:B:C"
        /// gives A and B, and text without a colon leaves both empty.
        /// </summary>
        public Tag(string serializedTag)
        {
            var tagArray = serializedTag.Split(PrefixSep);
            var tagTup = tagArray.Length < 2 ? null : new Tuple<string, string>(tagArray[0], tagArray[1]);

            TagCategory = tagTup?.Item1 ?? string.Empty;
            TagName = tagTup?.Item2 ?? string.Empty;
        }

        [Column("Id")]
        public int Id { get; set; }

        [Column("TagCategory")]
        public string TagCategory { get; set; }

        [Column("TagName")]
        public string TagName { get; set; }

        public virtual int CompareTo(object obj)
        {
            var otherTag = obj as Tag;
            if (otherTag == null)
            {
                return -1;
            }

            // The implicit conversion turns both tags into "Category:Name" text before the ordinal
            // comparison.
            var retVal = string.CompareOrdinal(this, otherTag);
            if (retVal != 0)
            {
                return retVal;
            }

            if (retVal == 0)
            {
                return 0;
            }

            return retVal;
        }

        public bool Equals(Tag other)
        {
            return CompareTo(other) == 0;
        }

        public void Localize()
        {
            TagName = TagName;
        }

        public override string ToString()
        {
            return this;
        }

        /// <summary>
        /// Lets a string such as "Gender:Male" be used where a Tag is expected; the new tag's Id
        /// stays 0.
        /// </summary>
        public static implicit operator Tag(string serializedTag)
        {
            return new Tag(serializedTag);
        }

        public static implicit operator string(Tag tag)
        {
            return tag.TagCategory + PrefixSep + tag.TagName;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Mapped row of the SymbolTag link table, one per symbol and tag pairing.
    /// </summary>
    [Table("SymbolTag")]
    public class SymbolTag
    {
        public SymbolTag()
        {
        }

        [Column("SymbolId")]
        public int SymbolId { get; set; }

        [Column("TagId")]
        public int TagId { get; set; }

        /// <summary>
        /// SymbolId 3 with TagId 10 gives "{3,10}"; GetHashCode derives from this text, which
        /// matches the fields Equals compares.
        /// </summary>
        public override string ToString()
        {
            return $"{{{SymbolId},{TagId}}}";
        }

        /// <summary>
        /// Orders by SymbolId, then by TagId; any object that is not a SymbolTag gives -1.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            var otherSymTag = obj as SymbolTag;
            if (otherSymTag == null)
            {
                return -1;
            }

            if (SymbolId < otherSymTag.SymbolId)
            {
                return -1;
            }
            if (SymbolId > otherSymTag.SymbolId)
            {
                return 1;
            }

            if (TagId < otherSymTag.TagId)
            {
                return -1;
            }
            if (TagId > otherSymTag.TagId)
            {
                return 1;
            }

            return 0;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
