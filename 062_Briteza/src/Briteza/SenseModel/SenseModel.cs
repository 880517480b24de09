/*
 * Opens a read-only SQLite sense database, answers graph and lookup queries over it, and can also
 * build a new database of the same shape. The constructor opens the connection and caches
 * tag-relation names, and every query method then prepares its own statement on that one
 * connection. The query methods are lazy iterators, so no SQL runs until enumeration starts, and
 * the model must stay undisposed until enumeration ends. Related-sense searches walk SenseRelation
 * rows breadth-first through GetChildSenseIds. BuildNew writes SenseSymbol, then SenseRelation,
 * then TagRelation, and stops at the first step that fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Interop;

namespace Briteza.SenseModel
{
	public class SenseModel : IDisposable
	{
		/// <summary>
		/// The database file is expected at rootPath/Data/LanguageModels/SenseModel.db3, and it is
		/// opened read-only unless other flags are passed.
		/// </summary>
		public SenseModel(ISQLitePlatform platform, string rootPath, SQLiteOpenFlags flags = SQLiteOpenFlags.ReadOnly)
		{
			Load(platform, rootPath, flags);
		}

		/// <summary>
		/// Exposes only the relation names; the ids they map to stay private.
		/// </summary>
		public IEnumerable<string> TagRelations => _tagRelations.Keys;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Load(ISQLitePlatform platform, string rootPath, SQLiteOpenFlags flags = SQLiteOpenFlags.ReadOnly)
		{
			// Load can run on an already open model, so any earlier connection is closed and its
			// cached relations are dropped before the new file is opened.
			_modelDb?.Dispose();
			_modelDb = null;
			_tagRelations = null;

            var modelPath = Path.Combine(rootPath, "Data", "LanguageModels", "SenseModel.db3");
            _modelDb = new SQLiteConnection(platform, modelPath, flags);
			_tagRelations = LoadTagRelations();
		}

		/// <summary>
		/// Builds a name-to-id map from the TagRelation table. If a name appears twice, the row
		/// read last wins, and if the statement cannot be prepared the map is empty.
		/// </summary>
		IReadOnlyDictionary<string, int> LoadTagRelations()
		{
			var results = new Dictionary<string, int>();

			IDbStatement nextIdStatement = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT Id, Name FROM TagRelation");
			if (nextIdStatement != null)
			{
				while (_modelDb.Platform.SQLiteApi.Step(nextIdStatement) == Result.Row)
				{
					int id = _modelDb.Platform.SQLiteApi.ColumnInt(nextIdStatement, 0);
					string name = _modelDb.Platform.SQLiteApi.ColumnText16(nextIdStatement, 1);
					results[name] = id;
				}
				_modelDb.Platform.SQLiteApi.Finalize(nextIdStatement);
			}
			return results;
		}

		/// <summary>
		/// Returns the distinct symbol ids of the start sense and of every sense reached from it,
		/// in the order each id is first met. Symbols within one sense keep their SymbolOrder.
		/// </summary>
		public IEnumerable<int> GetRelatedSymbolIdsForSenseId(int senseId)
		{
			// Symbol-search relations are followed at any depth, but the "up" relations only from
			// the start sense. For example, if A has TenseOf to B and B has TenseOf to C, then B
			// is reached at depth 0 and C is not reached from B at depth 1.
			var tagRelationPredicate = new TagRelationPredicate(
				(fromSenseId, tagRelation, toSenseId, depth) =>
					SymbolSearchTagRelations.Contains(tagRelation) ||
					(depth == 0 && UpSymbolSearchTagRelations.Contains(tagRelation)));

			var relatedSenseIds = GetAllRelatedSenseIdsWithPredicate(senseId, tagRelationPredicate);
			return relatedSenseIds.SelectMany(GetSymbolIdsForSenseId).Distinct();
		}

		// Does a graph traversal of all sense ids that are connected to the given sense-id via the given predicate.
		IEnumerable<int> GetAllRelatedSenseIdsWithPredicate(int senseId, TagRelationPredicate tagRelationPredicate, bool inclusive = true)
		{
			// Walk the graph of sense ids.

			var seen = new HashSet<int> { senseId };

			// Depth counts layers from the start sense, so edges leaving the start sense are
			// judged with depth 0.
			int depth = 0;
			List<int> layer = new List<int> { senseId };

			while (true)
			{
				var nextLayer = new List<int>();
				foreach (var sid in layer)
				{
					// Passes this layer's depth to the predicate, so every child in the layer is
					// judged at the same depth.
					var localDepth = depth;
					// With inclusive false, the start sense is still walked but is not itself
					// returned.
					if (inclusive || sid != senseId)
						yield return sid;

					// GetChildSenseIds returns pairs of related sense id and relation name. The
					// seen set keeps cycles and shared children from being visited again.
					var childSenseIds = GetChildSenseIds(sid)
						.Where(kvp => !seen.Contains(kvp.Key) && tagRelationPredicate(sid, kvp.Value, kvp.Key, localDepth))
						.Select(kvp => kvp.Key);

					// seen.Add both marks the child and drops a repeat of it within the same query
					// result.
					foreach (var childSenseId in childSenseIds)
						if (seen.Add(childSenseId))
							nextLayer.Add(childSenseId);
				}

				// The walk ends when a layer adds no unseen senses, so cycles in the graph cannot
				// make it loop forever.
				if (nextLayer.Count == 0)
					break;

				layer = nextLayer;
				depth++;
			}
		}
		/// <summary>
		/// Uses the same rule as GetRelatedSymbolIdsForSenseId but returns the related sense ids
		/// themselves, without the start sense.
		/// </summary>
		public IEnumerable<int> GetAllRelatedSenseIdsForSymbolSearch(int senseId)
		{
			var tagRelationPredicate = new TagRelationPredicate(
				(fromSenseId, tagRelation, toSenseId, depth) =>
					SymbolSearchTagRelations.Contains(tagRelation) ||
					(depth == 0 && UpSymbolSearchTagRelations.Contains(tagRelation)));

			return GetAllRelatedSenseIdsWithPredicate(senseId, tagRelationPredicate, false);
		}

		public IEnumerable<int> GetSymbolIdsForSenseId(int senseId)
		{
			// Rows come back in SymbolOrder, the position that ImportSenseSymbol gave each symbol
			// within its sense.
			IDbStatement statement = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT SymbolId FROM SenseSymbol WHERE SenseId == ? ORDER BY SymbolOrder");
		    if (statement != null)
		    {
		        _modelDb.Platform.SQLiteApi.BindInt(statement, 1, senseId);
		        // The finally block finalizes the statement both when the rows run out and when a
		        // caller stops early and disposes the enumerator.
		        try
		        {
                    while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
                    {
                        int symbolId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 0);
                        yield return symbolId;
                    }
                }
                finally
                {
                    _modelDb.Platform.SQLiteApi.Finalize(statement);
                }
            }
        }

        public IEnumerable<KeyValuePair<int, string>> GetChildSenseIds(int senseId)
		{
            // The inner join gives relation names instead of ids, and it drops any relation whose
            // id has no TagRelation row.
            IDbStatement statement = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT Name, RelatedSenseId FROM SenseRelation INNER JOIN TagRelation ON SenseRelation.TagRelationId == TagRelation.Id WHERE SenseId == ?");
		    if (statement != null)
		    {
		        _modelDb.Platform.SQLiteApi.BindInt(statement, 1, senseId);
                try
		        {
		            while (_modelDb.Platform.SQLiteApi.Step(statement) == Result.Row)
		            {
		                string tagRelation = _modelDb.Platform.SQLiteApi.ColumnText16(statement, 0);
		                int relatedSenseId = _modelDb.Platform.SQLiteApi.ColumnInt(statement, 1);
                        yield return new KeyValuePair<int, string>(relatedSenseId, tagRelation);
		            }
		        }
                finally
                {
                    _modelDb.Platform.SQLiteApi.Finalize(statement);
                }
            }
        }

        public IEnumerable<int> GetSenseIdsForSymbolId(int symbolId)
        {
			// There is no ORDER BY, so senses come back in whatever order SQLite returns them.
			IDbStatement symbolStatement = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT SenseId FROM SenseSymbol WHERE SymbolId = ?");
		    if (symbolStatement != null)
		    {
		        _modelDb.Platform.SQLiteApi.BindInt(symbolStatement, 1, symbolId);
                try
		        {
		            while (_modelDb.Platform.SQLiteApi.Step(symbolStatement) == Result.Row)
		            {
		                int senseId = _modelDb.Platform.SQLiteApi.ColumnInt(symbolStatement, 0);
		                yield return senseId;
		            }
                }
                finally
                {
                    _modelDb.Platform.SQLiteApi.Finalize(symbolStatement);
                }
            }
        }

        /// <summary>
        /// Only the connection is released; the cached tag-relation map is left in place.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _modelDb?.Dispose();
                _modelDb = null;
            }
        }

		/// <summary>
		/// Returns false at the first import step that fails, and the using block still closes the
		/// connection. VACUUM runs only after every step has succeeded.
		/// </summary>
		public static bool BuildNew(ISQLitePlatform platform, string senseModelPath, IEnumerable<KeyValuePair<int, IEnumerable<int>>> senseIdsAndSymbolIds, IEnumerable<SenseRelation> senseRelations)
		{
			using (var db = new SQLiteConnection(platform, senseModelPath, storeDateTimeAsTicks: true))
			{
				if (!CreateTables(db) || !ImportSenseSymbol(db, senseIdsAndSymbolIds) || !ImportSenseRelations(db, senseRelations))
					return false;
				db.Execute("VACUUM", EmptyArgs);
			}
			return true;
		}

		/// <summary>
		/// Always returns true. The TagRelation table is created later, by ImportSenseRelations.
		/// </summary>
		static bool CreateTables(SQLiteConnection db)
		{
			db.Execute("CREATE TABLE SenseSymbol (SenseId integer NOT NULL, SymbolId integer NOT NULL, SymbolOrder integer NOT NULL)", EmptyArgs);
			db.Execute("CREATE TABLE SenseRelation (SenseId integer NOT NULL, TagRelationId integer NOT NULL, RelatedSenseId integer NOT NULL)", EmptyArgs);
			return true;
		}

		/// <summary>
		/// Inserts all rows in one transaction and reuses one statement, resetting it after each
		/// row. The index is built only after the bulk insert.
		/// </summary>
		static bool ImportSenseSymbol(SQLiteConnection db, IEnumerable<KeyValuePair<int, IEnumerable<int>>> senseIdsAndSymbolIds)
		{
			IDbStatement insertStatement = db.Platform.SQLiteApi.Prepare2(db.Handle, "INSERT INTO SenseSymbol (SenseId, SymbolId, SymbolOrder) VALUES (?, ?, ?)");
			if (insertStatement == null)
				return false;

			db.Execute("BEGIN", EmptyArgs);
			foreach (var row in senseIdsAndSymbolIds)
			{
				var senseId = row.Key;
				// The order counter restarts for each sense. For example, sense 7 with symbols
				// [40, 12] gives rows (7,40,0) and (7,12,1).
				int symbolOrder = 0;
				foreach (var symbolId in row.Value)
				{
					db.Platform.SQLiteApi.BindInt(insertStatement, 1, senseId);
					db.Platform.SQLiteApi.BindInt(insertStatement, 2, symbolId);
					db.Platform.SQLiteApi.BindInt(insertStatement, 3, symbolOrder);
					if (db.Platform.SQLiteApi.Step(insertStatement) != Result.Done)
						return false;

					db.Platform.SQLiteApi.Reset(insertStatement);
					symbolOrder++;
				}
			}
			db.Execute("COMMIT", EmptyArgs);

			db.Platform.SQLiteApi.Finalize(insertStatement);

			db.Execute("CREATE INDEX SenseSymbol_SenseIdIndex ON SenseSymbol (SenseId ASC)", EmptyArgs);
			return true;
		}

		static bool ImportSenseRelations(SQLiteConnection db, IEnumerable<SenseRelation> senseRelations)
		{
			// Insert into both a mapping table and a table of records.
			IDbStatement insertStatement = db.Platform.SQLiteApi.Prepare2(db.Handle, "INSERT INTO SenseRelation (SenseId, TagRelationId, RelatedSenseId) VALUES (?, ?, ?)");
			if (insertStatement == null)
				return false;

			// Tuples compare by value, so each distinct id-and-name pair is collected once. If one
			// id comes with two names, both pairs are kept, and the second insert breaks the
			// TagRelation primary key, so the method returns false.
			HashSet<Tuple<int, string>> tagRelationsRecords = new HashSet<Tuple<int, string>>();

			db.Execute("BEGIN", EmptyArgs);
			foreach (var record in senseRelations)
			{
				tagRelationsRecords.Add(record.TagRelation);
				db.Platform.SQLiteApi.BindInt(insertStatement, 1, record.SenseId);
				db.Platform.SQLiteApi.BindInt(insertStatement, 2, record.TagRelation.Item1);
				db.Platform.SQLiteApi.BindInt(insertStatement, 3, record.RelatedSenseId);

				if (db.Platform.SQLiteApi.Step(insertStatement) != Result.Done)
					return false;

				db.Platform.SQLiteApi.Reset(insertStatement);
			}
			db.Execute("COMMIT", EmptyArgs);

			db.Platform.SQLiteApi.Finalize(insertStatement);

			db.Execute("CREATE INDEX SenseRelation_SenseIdIndex ON SenseRelation (SenseId ASC)", EmptyArgs);
			db.Execute("CREATE INDEX SenseRelation_RelatedSenseIdIndex ON SenseRelation (RelatedSenseId ASC)", EmptyArgs);

			db.Execute("CREATE TABLE TagRelation (Id integer PRIMARY KEY NOT NULL, Name text NOT NULL)", EmptyArgs);
			insertStatement = db.Platform.SQLiteApi.Prepare2(db.Handle, "INSERT INTO TagRelation (Id, Name) VALUES (?, ?)");
			if (insertStatement == null)
				return false;

			db.Execute("BEGIN", EmptyArgs);
			// Rows are written in ascending id order.
			foreach (var tagRelationsRecord in tagRelationsRecords.OrderBy(x => x.Item1))
			{
				db.Platform.SQLiteApi.BindInt(insertStatement, 1, tagRelationsRecord.Item1);
				// A length of -1 makes SQLite read up to the terminator, and a destructor of -1
				// (SQLITE_TRANSIENT) makes it copy the string before the call returns.
				db.Platform.SQLiteApi.BindText16(insertStatement, 2, tagRelationsRecord.Item2, -1, NegativePointer);
				if (db.Platform.SQLiteApi.Step(insertStatement) != Result.Done)
					return false;

				db.Platform.SQLiteApi.Reset(insertStatement);
			}
			db.Execute("COMMIT", EmptyArgs);

			db.Platform.SQLiteApi.Finalize(insertStatement);

			return true;
		}

		/// <summary>
		/// One directed edge for BuildNew. TagRelation.Item1 is the relation id that is stored, and
		/// Item2 is its name.
		/// </summary>
		public class SenseRelation
		{
			public SenseRelation(int senseId, Tuple<int, string> tagRelation, int relatedSenseId)
			{
				SenseId = senseId;
				TagRelation = tagRelation;
				RelatedSenseId = relatedSenseId;
			}

			public int SenseId { get; }
			public Tuple<int, string> TagRelation { get; }
			public int RelatedSenseId { get; }
		}

		/// <summary>
		/// The depth argument is the layer of fromSenseId, where 0 means the start sense.
		/// </summary>
		delegate bool TagRelationPredicate(int fromSenseId, string tagRelation, int toSenseId, int depth);
		SQLiteConnection _modelDb;
		IReadOnlyDictionary<string, int> _tagRelations;

		/// <summary>
		/// Relations followed only out of the start sense of a walk.
		/// </summary>
		static readonly HashSet<string> UpSymbolSearchTagRelations = new HashSet<string>(new []{
			"MasculineOf", "FeminineOf", "TenseOf", "InfinitiveOf"
		});

		/// <summary>
		/// Relations followed at any depth of a walk.
		/// </summary>
		static readonly HashSet<string> SymbolSearchTagRelations = new HashSet<string>(new []{
			"SimilarTo", "SeeAlso", "PluralOf", "SingularOf", "Synonym", "Is", "HasKind", "HasSymbol", "HasPart", "HasInstance", "HasMember", "HasMasculine", "HasFeminine"
		});

		/// <summary>
		/// A shared empty parameter array for Execute calls that bind nothing.
		/// </summary>
		static readonly object[] EmptyArgs = new object[0];
		static readonly IntPtr NegativePointer = new IntPtr(-1);
	}
}
