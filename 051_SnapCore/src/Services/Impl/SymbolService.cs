/*
 * Keeps a set of read-only SQLite symbol libraries loaded from a bundled folder and a user folder,
 * and answers lookups across all of them: whether a symbol exists, its image, searches, tag
 * filtering and ordering. Nearly all shared state (the library list, the Guid-to-properties map
 * and the symbol-id-to-owner cache) is read and changed under _symbolLibrariesLock. Libraries
 * enter only through TryAddLibrary, which keeps one library per Guid and prefers the higher
 * version. They leave only through the private RemoveLibrary, which clears both maps, disposes the
 * library and may delete its file. Tag filters become regex-based TagPredicate objects, cached by
 * regex text, which reduce each check to a lookup of tag ids.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SQLite.Net.Interop;
using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Briteza.DataStructures;

#endregion

namespace Snap.Core.Services.Impl
{
	public class SymbolService : ISymbolService, IDisposable
	{
		private const string SymbolLibrariesFolder = "Symbols";
		/// <summary>
		/// Seeded once per process; GetRandom calls Next only while holding _symbolLibrariesLock.
		/// </summary>
		private static readonly Random Rand = new Random(Environment.TickCount);
		private static readonly TagPredicate ExplicitTagPredicate = new TagPredicate(SymbolLibrary.WarniingCategoryTagExpression);
		private static readonly TagPredicate MixedNeutralTagPredicate = new TagPredicate(SymbolLibrary.MixedNeutralNameTagExpression);
		private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger(typeof(SymbolService));
		private readonly IAppPaths _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
		private readonly IFileStore _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
		private readonly object _symbolLibrariesLock = new object();
		/// <summary>
		/// Owner cache from symbol id to the library holding it, filled by LoadLibrary and lazily
		/// by GetSymbolImage, and purged per library by RemoveLibrary. When two libraries share an
		/// id, the one recorded last wins.
		/// </summary>
		private readonly Dictionary<int, SymbolLibrary> _symbolLibraryIdsDictionary = new Dictionary<int, SymbolLibrary>();
		/// <summary>
		/// Kept in step with _symbolLibraries: every add and remove of a library updates both under
		/// the same lock.
		/// </summary>
		private readonly Dictionary<Guid, SymbolSetProperties> _symbolSetPropertiesDictionary = new Dictionary<Guid, SymbolSetProperties>();
		/// <summary>
		/// Keyed by the regex text, so a repeated filter reuses one predicate and the per-library
		/// tag id sets it has already built.
		/// </summary>
		private readonly RecentObjectCache<string, TagPredicate> _tagPredicateCache = new RecentObjectCache<string, TagPredicate>(16);
		private readonly ISQLitePlatform _sqlitePlatform;
		private readonly string _symbolSetInstallDir;
		private ISymbolServiceExtensions _symbolExtensions;
		private List<SymbolLibrary> _symbolLibraries = new List<SymbolLibrary>();

		/// <summary>
		/// The bundled folder is scanned before the user folder. A user copy with the same Guid
		/// therefore replaces a bundled one only if its version compares greater. Exceptions are
		/// logged, not rethrown, so the service can end up with no libraries at all.
		/// </summary>
		public SymbolService(ISQLitePlatform sqlp, IFileStore fs, IAppPaths appPaths)
		{
			_sqlitePlatform = sqlp;
			_symbolSetInstallDir = Path.Combine(_appPaths.UserDataDir, SymbolLibrariesFolder);
			_fileStore.EnsureFolderExists(_symbolSetInstallDir);
			try
			{
				AddLibraries(fs, Path.Combine(appPaths.ReadonlyAppDataDir, SymbolLibrariesFolder));
				AddLibraries(fs, _symbolSetInstallDir);
				if (_symbolLibraries?.Count == 0)
				{
					_logger.LogError("Failed to init SymbolService: no symbol libraries found");
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to init SymbolService");
			}
		}

		private ISymbolServiceExtensions SymbolExtensions
		{
			// Resolved on first use rather than in the constructor.
			get { return _symbolExtensions ?? (_symbolExtensions = CoreIoc.Provider.Resolve<ISymbolServiceExtensions>()); }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public event OnSymbolSetInstalled SymbolSetInstalled;
		public event OnCompositeSymbolSetInstalled CompositeSymbolSetInstalled;
		public event OnSymbolSetUninstalled SymbolSetUninstalled;

		public bool DontEmbed(int symbolId)
		{
			lock (_symbolLibrariesLock)
			{
				// True when any built-in library holds the id, or when the extensions report that
				// the id cannot be embedded.
				return _symbolLibraries.Where(lib => lib.SymbolSetProperties.IsBuiltIn).Any(library => library.HasSymbolId(symbolId)) || !SymbolExtensions.CanEmbed(symbolId);
			}
		}

		/// <summary>
		/// Only the first library that holds the id decides the result; later libraries are not
		/// consulted, even when the first one rejects the symbol because of its tags.
		/// </summary>
		public bool SymbolExists(int librarySymbolId, bool excludeExplicit, string excludeTagsRegex = null)
		{
			lock (_symbolLibrariesLock)
			{
				foreach (SymbolLibrary symbolLibrary in _symbolLibraries)
				{
					if (symbolLibrary.HasSymbolId(librarySymbolId))
					{
						if (!excludeExplicit && excludeTagsRegex == null)
						{
							return true;
						}
						IReadOnlyList<SymbolTag> tags = symbolLibrary.GetSymbolTags(librarySymbolId);
						if (excludeExplicit && tags.Any(symbolTag => ExplicitTagPredicate.Matches(symbolLibrary, symbolTag)))
						{
							return false;
						}
						if (excludeTagsRegex == null)
						{
							return true;
						}
						TagPredicate tagPredicate = GetTagPredicate(excludeTagsRegex);
						// True only when none of the symbol's tags matches the exclude regex; a
						// symbol with no tags passes.
						return tags.All(symbolTag => !tagPredicate.Matches(symbolLibrary, symbolTag));
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Each enabled filter category must be matched by at least one tag on the symbol, and
		/// within a category any listed name, or Mixed or Neutral, counts. With no filter tags, All
		/// over an empty list is true, so only the exclusions apply.
		/// </summary>
		public bool SymbolExists(int librarySymbolId, IEnumerable<Tag> enabledFilterTags, bool excludeExplicit, string excludeTagsRegex = null)
		{
			lock (_symbolLibrariesLock)
			{
				List<TagPredicate> filterTagPredicates = CreateTagPredicatesFromFilterTags(enabledFilterTags).ToList();
				TagPredicate excludeTagsPredicate = (excludeTagsRegex == null ? null : GetTagPredicate(excludeTagsRegex));
				foreach (SymbolLibrary symbolLibrary in _symbolLibraries)
				{
					if (symbolLibrary.HasSymbolId(librarySymbolId))
					{
						IReadOnlyList<SymbolTag> tags = symbolLibrary.GetSymbolTags(librarySymbolId);
						if (excludeTagsPredicate != null && tags.Any(symbolTag => excludeTagsPredicate.Matches(symbolLibrary, symbolTag)))
						{
							return false;
						}
						if (excludeExplicit && tags.Any(symbolTag => ExplicitTagPredicate.Matches(symbolLibrary, symbolTag)))
						{
							return false;
						}
						return filterTagPredicates.All(p => tags.Any(symbolTag => p.Matches(symbolLibrary, symbolTag)));
					}
				}
				return false;
			}
		}

		public IReadOnlyList<SymbolSetProperties> LibrariesInstalled(IEnumerable<Guid> preferredLibraryOrder = null)
		{
			lock (_symbolLibrariesLock)
			{
				// With a single library there is nothing to reorder.
				if (preferredLibraryOrder == null || _symbolLibraries.Count == 1)
				{
					return _symbolLibraries.Select(library => library.SymbolSetProperties).ToList();
				}
				return _symbolLibraries.Select(library => library.SymbolSetProperties).OrderByReference(preferredLibraryOrder, symbolSetProperties => symbolSetProperties.Guid);
			}
		}

		public SymbolSetProperties GetPropertiesForLibrary(Guid libraryGuid)
		{
			SymbolSetProperties properties;
			lock (_symbolLibrariesLock)
			{
				// Leaves properties at its default when the Guid is unknown.
				_symbolSetPropertiesDictionary.TryGetValue(libraryGuid, out properties);
			}
			return properties;
		}

		/// <summary>
		/// The extensions are asked first. Then the owner cache is checked, and then every library
		/// is scanned, with the owner remembered for next time. The lambda defers fetching the
		/// image bytes to GetImageData.
		/// </summary>
		public ILibrarySymbolImage GetSymbolImage(int librarysymbolId)
		{
			ILibrarySymbolImage symbolImage = SymbolExtensions.GetSymbolImage(librarysymbolId);
			if (symbolImage != null)
			{
				return symbolImage;
			}
			lock (_symbolLibrariesLock)
			{
				if (_symbolLibraryIdsDictionary.ContainsKey(librarysymbolId))
				{
					return _symbolLibraryIdsDictionary[librarysymbolId].GetSymbolImage(librarysymbolId, () => GetImageData(librarysymbolId));
				}
				foreach (SymbolLibrary library in _symbolLibraries)
				{
					if (library.HasSymbolId(librarysymbolId))
					{
						_symbolLibraryIdsDictionary[librarysymbolId] = library;
						return library.GetSymbolImage(librarysymbolId, () => GetImageData(librarysymbolId));
					}
				}
			}
			return null;
		}

		public IEnumerable<int> SearchIds(string labelQuery, CultureInfo searchLanguage, IReadOnlyList<SymbolSetProperties> orderByReference, IEnumerable<Tag> enabledFilterTags, bool excludeExplicit, CancellationToken ct = default(CancellationToken))
		{
			// Only English searches return results; any other language yields an empty sequence.
			if (searchLanguage.TwoLetterISOLanguageName != "en")
			{
				return Enumerable.Empty<int>();
			}
			List<Tag> enabledFilters = enabledFilterTags.ToList();
			// SelectMany is lazy, so each library is searched only when the caller enumerates that
			// far.
			return SymbolLibrariesOrderedBy(_symbolLibraries, orderByReference).SelectMany(lib => lib.SearchIds(labelQuery, enabledFilters, excludeExplicit));
		}

		/// <summary>
		/// An iterator, so nothing runs until it is enumerated. Each id is assigned to the first
		/// library in the requested order that holds it. Within each library, the ids that are not
		/// deprioritized come first, then those tagged Mixed or Neutral, and excluded ids are
		/// dropped. Ids found in no library are appended last in input order. Example: ids [5,7,9],
		/// where library A holds 7 and library B holds 5, give 7, then 5, then 9 when no tags
		/// apply.
		/// </summary>
		public IEnumerable<int> OrderSymbolsByLib(IEnumerable<int> symbolIds, IReadOnlyList<SymbolSetProperties> orderByReference, string excludeTagRegex = null)
		{
			List<int> idsRemaining = symbolIds.ToList();
			IReadOnlyList<SymbolLibrary> libraries = SymbolLibrariesOrderedBy(_symbolLibraries, orderByReference);
			foreach (SymbolLibrary symbolLibrary in libraries)
			{
				var idsFromLibrary = new List<int>();
				// Iterates over a copy because the loop removes from idsRemaining.
				foreach (int id in idsRemaining.ToList())
				{
					if (symbolLibrary.HasSymbolId(id))
					{
						idsRemaining.Remove(id);
						idsFromLibrary.Add(id);
					}
				}
				TagPredicate excludeTagPredicate = (excludeTagRegex != null ? GetTagPredicate(excludeTagRegex) : null);
				foreach (int i in OrderAndFilterSymbolIds(symbolLibrary, idsFromLibrary, MixedNeutralTagPredicate, excludeTagPredicate))
				{
					yield return i;
				}
			}
			foreach (int i in idsRemaining)
			{
				yield return i;
			}
		}

		public void GetRandom(out ILibrarySymbolImage librarySymbolImage, out string label)
		{
			SymbolLibrary library;
			lock (_symbolLibrariesLock)
			{
				// On an empty list, Next(0) returns 0 and ElementAtOrDefault yields null, which
				// leads to the null outputs below.
				int index = Rand.Next(_symbolLibraries.Count);
				library = _symbolLibraries.ElementAtOrDefault(index);
			}
			if (library == null)
			{
				librarySymbolImage = null;
				label = null;
				return;
			}
			library.GetRandom(out librarySymbolImage, out label);
		}

		public bool AddOrUpdateLibrary(Guid libraryGuid, string symbolLibraryPath, string extractionPath = null)
		{
			try
			{
				// Any library already registered under this Guid is removed first and its file
				// deleted, without an uninstalled event.
				RemoveLibrary(libraryGuid);
				if (symbolLibraryPath.EndsWith(".zip"))
				{
					string installDir = string.IsNullOrEmpty(extractionPath) ? _symbolSetInstallDir : extractionPath;
					var libraryPathsExtracted = CoreIoc.Provider.Resolve<IZipFileService>().ExtractZipFile(symbolLibraryPath, installDir)?.ToList();
					if (libraryPathsExtracted == null || !libraryPathsExtracted.Any())
					{
						return false;
					}
					// Several extracted libraries raise one composite event rather than an
					// installed event for each library.
					if (libraryPathsExtracted.Count > 1)
					{
						var newSymbolSetProperties = new List<SymbolSetProperties>();
						foreach (string libraryPath in libraryPathsExtracted)
						{
							SymbolSetProperties symbolSetProperties = TryAddLibrary(libraryPath, false);
							if (symbolSetProperties != null)
							{
								newSymbolSetProperties.Add(symbolSetProperties);
							}
						}
						if (newSymbolSetProperties.Count > 0)
						{
							HandleCompositeSymbolSetInstalled(newSymbolSetProperties);
						}
					}
					if (libraryPathsExtracted.Count == 1)
					{
						TryAddLibrary(libraryPathsExtracted[0], true);
					}
					// Returns true once extraction produced at least one path, whatever
					// TryAddLibrary returned.
					return true;
				}
				// Anything that is neither .zip nor .db3 is rejected.
				if (!symbolLibraryPath.EndsWith(".db3"))
				{
					return false;
				}
				TryAddLibrary(symbolLibraryPath, true);
				return true;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Unable to add Symbol Library from " + symbolLibraryPath);
			}
			return false;
		}

		/// <summary>
		/// Matches by Equals on the properties object, deletes the file unless told not to, and
		/// raises SymbolSetUninstalled.
		/// </summary>
		public bool RemoveLibrary(SymbolSetProperties symbolSetProperties, bool deleteFile = true)
		{
			SymbolLibrary library;
			lock (_symbolLibrariesLock)
			{
				library = _symbolLibraries.FirstOrDefault(lib => Equals(lib.SymbolSetProperties, symbolSetProperties));
			}
			if (library != null)
			{
				RemoveLibrary(library, deleteFile, true);
			}
			else
			{
				return false;
			}
			return true;
		}

		public IEnumerable<Tag> GetAllTags()
		{
			lock (_symbolLibrariesLock)
			{
				// Tags shared by several libraries collapse to one through Tag's equality.
				return _symbolLibraries.SelectMany(lib => lib.Tags).Distinct<Tag>();
			}
		}

		/// <summary>
		/// Opens each path read-only, yields its ids, and disposes the library once its ids are
		/// exhausted or enumeration stops early.
		/// </summary>
		public static IEnumerable<int> GetSymbolIdsFromSymbolLibraries(ISQLitePlatform platform, IEnumerable<string> symbolLibraryPaths)
		{
			foreach (string symbolLibraryPath in symbolLibraryPaths)
			{
				using (var symbolLibrary = new SymbolLibrary(platform, symbolLibraryPath, SQLiteOpenFlags.ReadOnly))
				{
					foreach (int id in symbolLibrary.GetAllSymbolIds())
					{
						yield return id;
					}
				}
			}
		}

		public bool SymbolExists(int librarySymbolId, bool alwaysAvalailable = false)
		{
			lock (_symbolLibrariesLock)
			{
				// When alwaysAvalailable is set, only built-in libraries are searched.
				return (alwaysAvalailable ? _symbolLibraries.Where(lib => lib.SymbolSetProperties.IsBuiltIn).ToList() : _symbolLibraries).Any(lib => lib.HasSymbolId(librarySymbolId));
			}
		}

		public bool SymbolExists(int librarySymbolId, Guid libraryGuid)
		{
			lock (_symbolLibrariesLock)
			{
				SymbolLibrary library = _symbolLibraries.FirstOrDefault(lib => lib.SymbolSetProperties.Guid.Equals(libraryGuid));
				if (library == null)
				{
					// An unknown Guid throws instead of returning false.
					throw new FileNotFoundException(string.Format("SymbolService: could not find symbol lib with Guid {0}", libraryGuid));
				}
				return library.HasSymbolId(librarySymbolId);
			}
		}

		/// <summary>
		/// Builds one predicate per tag category. Example: Color:Red, Color:Blue and Size:Big give
		/// "Color:(?:Red|Blue|Mixed|Neutral)" and "Size:(?:Big|Mixed|Neutral)".
		/// </summary>
		private IEnumerable<TagPredicate> CreateTagPredicatesFromFilterTags(IEnumerable<Tag> enabledFilterTags)
		{
			IEnumerable<IGrouping<string, Tag>> tagCategories = enabledFilterTags.GroupBy(t => t.TagCategory);
			foreach (IGrouping<string, Tag> g in tagCategories)
			{
				string key = g.Key;
				string value = string.Join("|", g.Select(t => t.TagName));
				value += "|Mixed|Neutral";
				string regex = key + ":(?:" + value + ")";
				yield return GetTagPredicate(regex);
			}
		}

		private TagPredicate GetTagPredicate(string regex)
		{
			return _tagPredicateCache.Get(regex, () => new TagPredicate(regex));
		}

		/// <summary>
		/// Yields ids in their input order, except that ids with a deprioritizing tag are held back
		/// and yielded after all the others. An id with an excluding tag is dropped, and exclusion
		/// takes precedence over deprioritizing. With neither predicate, the ids pass through
		/// unchanged.
		/// </summary>
		private static IEnumerable<int> OrderAndFilterSymbolIds(SymbolLibrary lib, IEnumerable<int> symbolIds, TagPredicate deprioritizeTagPredicate = null, TagPredicate excludeTagPredicate = null)
		{
			if (deprioritizeTagPredicate == null && excludeTagPredicate == null)
			{
				foreach (int value in symbolIds)
				{
					yield return value;
				}
			}
			else
			{
				var deprioritizedIds = new List<int>();
				foreach (int symbolId in symbolIds)
				{
					bool exclude = false;
					bool deprioritize = false;
					IReadOnlyList<SymbolTag> symbolTags = lib.GetSymbolTags(symbolId);
					foreach (SymbolTag symbolTag in symbolTags)
					{
						if (excludeTagPredicate != null && excludeTagPredicate.Matches(lib, symbolTag))
						{
							exclude = true;
							// One excluding tag is enough, so the rest of this symbol's tags are
							// skipped.
							break;
						}
						if (deprioritizeTagPredicate != null && deprioritizeTagPredicate.Matches(lib, symbolTag))
						{
							deprioritize = true;
						}
					}
					if (!exclude)
					{
						if (deprioritize)
						{
							deprioritizedIds.Add(symbolId);
						}
						else
						{
							yield return symbolId;
						}
					}
				}
				// Deprioritized ids keep their relative input order.
				foreach (int deprioritizedId in deprioritizedIds)
				{
					yield return deprioritizedId;
				}
			}
		}

		public IEnumerable<int> GetAllSymbolIds()
		{
			lock (_symbolLibrariesLock)
			{
				// Materialized inside the lock so that the caller enumerates a snapshot.
				return _symbolLibraries.SelectMany(lib => lib.GetAllSymbolIds()).ToList();
			}
		}

		/// <summary>
		/// Disposes every library and nulls the list, so the service must not be used after
		/// Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			lock (_symbolLibrariesLock)
			{
				foreach (SymbolLibrary symbolLibrary in _symbolLibraries)
				{
					symbolLibrary?.Dispose();
				}
				_symbolLibraries = null;
			}
		}

		/// <summary>
		/// Used by AddOrUpdateLibrary: deletes the file and raises no uninstalled event.
		/// </summary>
		private bool RemoveLibrary(Guid libGuid)
		{
			SymbolLibrary library;
			lock (_symbolLibrariesLock)
			{
				library = _symbolLibraries.FirstOrDefault(lib => lib.SymbolSetProperties.Guid.Equals(libGuid));
			}
			if (library != null)
			{
				RemoveLibrary(library, true, false);
			}
			else
			{
				return false;
			}
			return true;
		}

		private void AddLibraries(IFileStore fs, string librariesDir)
		{
			// GetFilesIn runs outside the try. A failure to list the folder therefore reaches the
			// constructor's handler, which also skips any later folder. Null entries and files not
			// ending in .db3 are ignored.
			IEnumerable<string> dbPaths = fs.GetFilesIn(librariesDir).Distinct().Where(f => f?.EndsWith(".db3") ?? false).ToList();
			try
			{
				foreach (string dbPath in dbPaths)
				{
					LoadLibrary(fs.NativePath(dbPath), _symbolLibraries, _symbolLibrariesLock, _symbolLibraryIdsDictionary);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to init symbol libraries in $" + librariesDir);
			}
		}

		/// <summary>
		/// Adds the library without raising an event, then records it as owner of every one of its
		/// ids, overwriting any earlier owner. A library rejected as a duplicate or older version
		/// leaves the owner cache untouched.
		/// </summary>
		private void LoadLibrary(string symbolLibraryPath, List<SymbolLibrary> symbolLibraries, object symbolLibrariesLock, Dictionary<int, SymbolLibrary> symbolIdOwners)
		{
			SymbolSetProperties newLibProps = TryAddLibrary(symbolLibraryPath, false);
			if (newLibProps == null)
			{
				return;
			}
			_logger.LogTrace("LoadLibrary: " + $"IsBuiltIn: {newLibProps.IsBuiltIn}, " + $"Id:{newLibProps.Guid}, " + "Version: " + newLibProps.Version + ", SchemaVersion: " + newLibProps.SchemaVersion + ", DisplayName: " + newLibProps.DisplayName + "Description: " + newLibProps.Description);
			SymbolLibrary library;
			lock (symbolLibrariesLock)
			{
				library = symbolLibraries.FirstOrDefault(lib => lib.SymbolSetProperties.Guid == newLibProps.Guid);
			}
			if (library == null)
			{
				return;
			}
			foreach (int symbolId in library.GetAllSymbolIds())
			{
				symbolIdOwners[symbolId] = library;
			}
		}

		/// <summary>
		/// Returns a new list built under the lock, so callers can enumerate it without holding the
		/// lock.
		/// </summary>
		private IReadOnlyList<SymbolLibrary> SymbolLibrariesOrderedBy(IReadOnlyList<SymbolLibrary> symbolLibraries, IReadOnlyList<SymbolSetProperties> orderByReference = null)
		{
			lock (_symbolLibrariesLock)
			{
				if (orderByReference == null || symbolLibraries.Count == 1)
				{
					return symbolLibraries.ToList();
				}
				return symbolLibraries.OrderByReference(orderByReference, symbolLibrary => symbolLibrary.SymbolSetProperties);
			}
		}

		/// <summary>
		/// The caches are purged under the lock before the event fires. The event runs
		/// synchronously, unlike the install events, and the library is disposed and its file
		/// deleted only afterwards.
		/// </summary>
		private void RemoveLibrary(SymbolLibrary library, bool deleteFile, bool fireUninstalledEvent)
		{
			if (library == null)
			{
				return;
			}
			lock (_symbolLibrariesLock)
			{
				foreach (KeyValuePair<int, SymbolLibrary> libraryPair in _symbolLibraryIdsDictionary.Where(kvp => kvp.Value == library).ToList())
				{
					_symbolLibraryIdsDictionary.Remove(libraryPair.Key);
				}
				if (_symbolLibraries.Contains(library))
				{
					_symbolLibraries.Remove(library);
					_symbolSetPropertiesDictionary.Remove(library.SymbolSetProperties.Guid);
				}
			}
			if (fireUninstalledEvent)
			{
				SymbolSetUninstalled?.Invoke(this, library.SymbolSetProperties);
			}
			IFileStore fileStore = CoreIoc.Provider.Resolve<IFileStore>();
			string path = library.Path;
			library.Dispose();
			try
			{
				// Both operands of the non-short-circuit & are evaluated, so Exists is called even
				// when deleteFile is false.
				if (fileStore.Exists(path) & deleteFile)
				{
					fileStore.DeleteFile(path);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Unable to remove " + path + ".");
			}
		}

		/// <summary>
		/// Attempt to add a symbol library, return null on failure or if not added (i.e. an existing version of the library already exists)
		/// </summary>
		private SymbolSetProperties TryAddLibrary(string symbolLibraryPath, bool fireInstalledEvent)
		{
			// Versions are compared with an ordinal string comparison, character by character. For
			// example, "1.9" compares greater than "1.10" because '9' is greater than '1'. An
			// equal or lower version is ignored and returns null.
			try
			{
				if (!_fileStore.Exists(symbolLibraryPath))
				{
					throw new FileNotFoundException("Symbol Service: there is no symbol library at path " + symbolLibraryPath);
				}
				var newLib = new SymbolLibrary(_sqlitePlatform, symbolLibraryPath, SQLiteOpenFlags.ReadOnly);
				SymbolLibrary existingLibrary;
				lock (_symbolLibrariesLock)
				{
					existingLibrary = _symbolLibraries.FirstOrDefault(lib => lib.SymbolSetProperties.Guid == newLib.SymbolSetProperties.Guid);
				}
				if (existingLibrary == null)
				{
					lock (_symbolLibrariesLock)
					{
						_symbolLibraries.Add(newLib);
						_symbolSetPropertiesDictionary[newLib.SymbolSetProperties.Guid] = newLib.SymbolSetProperties;
					}
				}
				else if (string.CompareOrdinal(newLib.SymbolSetProperties.Version, existingLibrary.SymbolSetProperties.Version) > 0)
				{
					// The library being replaced keeps its file but raises SymbolSetUninstalled
					// before the new one is added.
					RemoveLibrary(existingLibrary, false, true);
					lock (_symbolLibrariesLock)
					{
						_symbolLibraries.Add(newLib);
						_symbolSetPropertiesDictionary[newLib.SymbolSetProperties.Guid] = newLib.SymbolSetProperties;
					}
				}
				else
				{
					_logger.LogWarning("SymbolService: a library already exists for " + symbolLibraryPath + ". Ignoring.");
					return null;
				}
				if (fireInstalledEvent)
				{
					HandleSymbolSetInstalled(newLib.SymbolSetProperties);
				}
				return newLib.SymbolSetProperties;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to add library");
				return null;
			}
		}

		/// <summary>
		/// Uses the owner cache. If the owner is not cached, it falls back to GetSymbolImage, which
		/// scans the libraries and caches the owner it finds.
		/// </summary>
		private byte[] GetImageData(int librarySymbolId)
		{
			SymbolLibrary owner;
			lock (_symbolLibrariesLock)
			{
				_symbolLibraryIdsDictionary.TryGetValue(librarySymbolId, out owner);
			}
			if (owner == null)
			{
				return GetSymbolImage(librarySymbolId)?.Data;
			}
			return owner.GetImageData(librarySymbolId);
		}

		private void HandleSymbolSetInstalled(SymbolSetProperties symbolSetProperties)
		{
			if (symbolSetProperties == null)
			{
				return;
			}
			// Handlers run on the thread pool, so the caller returns before they finish.
			Task.Run(delegate
			{
				SymbolSetInstalled?.Invoke(this, symbolSetProperties);
			});
		}

		private void HandleCompositeSymbolSetInstalled(List<SymbolSetProperties> symbolSets)
		{
			if (symbolSets == null || !symbolSets.Any())
			{
				return;
			}
			Task.Run(delegate
			{
				CompositeSymbolSetInstalled?.Invoke(this, symbolSets);
			});
		}

		/// <summary>
		/// Matches the regex against each tag's string form once per library and keeps the matching
		/// tag ids in a weak table keyed by library. Entries disappear once a library is collected,
		/// and Matches itself is a hash lookup.
		/// </summary>
		private class TagPredicate
		{
			private readonly Regex _regex;
			private readonly object _syncRoot = new object();
			private readonly ConditionalWeakTable<SymbolLibrary, HashSet<int>> _tagIds = new ConditionalWeakTable<SymbolLibrary, HashSet<int>>();

			public TagPredicate(string regex)
			{
				_regex = new Regex(regex);
			}

			public bool Matches(SymbolLibrary symbolLibrary, SymbolTag symbolTag)
			{
				return GetTagIds(symbolLibrary).Contains(symbolTag.TagId);
			}

			private HashSet<int> GetTagIds(SymbolLibrary symbolLibrary)
			{
				lock (_syncRoot)
				{
					HashSet<int> tagIds;
					if (!_tagIds.TryGetValue(symbolLibrary, out tagIds))
					{
						// The (string) cast relies on an explicit conversion defined on the tag
						// type.
						tagIds = new HashSet<int>(symbolLibrary.Tags.Where(t => _regex.IsMatch((string)t)).Select(t => t.Id));
						_tagIds.Add(symbolLibrary, tagIds);
					}
					return tagIds;
				}
			}
		}
	}
}
