/*
 * Collects consistency and licensing statistics over page set entities through callback objects.
 * IterativeOperationBase offers one no-op callback per entity kind. Each operation overrides only
 * the kinds it inspects, keeps its counts in its own dictionaries and exposes them through Result
 * methods that are read after the callbacks have run. The reference count check compares counted
 * references with the RefCount column of PageSetData, while the symbol operations send library
 * symbol ids through ProcessSymbol. SymbolSetExtension loads the premium symbol tables from a
 * read-only symbols database on first use and answers premium lookups for these operations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Attributes;
using Briteza.DataStructures;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using static Snap.Core.Ioc.CoreIoc;
using Snap.Core.Services;

namespace Snap.Core.EntityModel.PageSetUtility {
  /// <summary>
  /// Every callback is an empty virtual, so a subclass overrides only the entity kinds it needs and
  /// inherits silence for the rest.
  /// </summary>
  [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:File may only contain a single type", Justification = "Analysis disabled")]
  internal abstract class IterativeOperationBase {
    public virtual void OnPageIterated(Page page) { }

    public virtual void OnElementReferenceIterated(ElementReference elementReference) { }

    public virtual void OnButtonIterated(Button button) { }

    public virtual void OnBehaviorSupportIterated(BehaviorSupportButtonData behaviorSupportButtonData) { }

    public virtual void OnScanGroupIterated(ScanGroup scanGroup) { }

    public virtual void OnPageSetScanGroupIterated(PageSetScanGroup pageSetScanGroup) { }

    public virtual void OnWhiteboardIterated(Whiteboard whiteboard) { }

    public virtual void OnWhiteboardImageIterated(WhiteboardImage whiteboardImage) { }

    public virtual void OnMessageWindowElementIterated(MessageWindowElement messageWindowElement) { }
  }

  /// <summary>
  /// Counts how many image, recording and thumbnail ids point at each PageSetData id, so the totals
  /// can be checked against the stored RefCount. Buttons and behavior support data add two
  /// references each: an image and a message recording.
  /// </summary>
  internal class InconsistentPageSetDataRefCountOperation : IterativeOperationBase {
    private IConnectionOwner<SQLiteConnection> _connectionOwner;
    /// <summary>
    /// Key is a PageSetData id and value is the number of references seen so far. An id that is
    /// never referenced has no entry.
    /// </summary>
    private readonly Dictionary<int, int> _referenceCounts = new Dictionary<int, int>();

    public InconsistentPageSetDataRefCountOperation(IConnectionOwner<SQLiteConnection> connectionOwner) {
      if (connectionOwner == null) {
        throw new ArgumentNullException(nameof(connectionOwner));
      }

      _connectionOwner = connectionOwner;
    }

    /// <summary>
    /// Zero means the entity has no such reference, so it is not counted. TryGetValue leaves result
    /// at 0 for a new key, so the first reference stores 1.
    /// </summary>
    private void AddReference(int key) {
      if (key == 0) {
        return;
      }
      int result = 0;
      _referenceCounts.TryGetValue(key, out result);
      result++;
      _referenceCounts[key] = result;
    }

    public override void OnPageIterated(Page page) {
      AddReference(page.PageSetImageId);
    }

    public override void OnElementReferenceIterated(ElementReference elementReference) {
      AddReference(elementReference.AudioCueRecordingId);
    }

    public override void OnButtonIterated(Button button) {
      AddReference(button.PageSetImageId);
      AddReference(button.MessageRecordingId);
    }

    public override void OnBehaviorSupportIterated(BehaviorSupportButtonData behaviorSupportButtonData) {
      AddReference(behaviorSupportButtonData.PageSetImageId);
      AddReference(behaviorSupportButtonData.MessageRecordingId);
    }

    public override void OnScanGroupIterated(ScanGroup scanGroup) {
      AddReference(scanGroup.AudioCueRecordingId);
    }

    public override void OnPageSetScanGroupIterated(PageSetScanGroup pageSetScanGroup) {
      AddReference(pageSetScanGroup.AudioCueRecordingId);
    }

    public override void OnWhiteboardIterated(Whiteboard whiteboard) {
      AddReference(whiteboard.ThumbnailImageId);
    }

    public override void OnWhiteboardImageIterated(WhiteboardImage whiteboardImage) {
      AddReference(whiteboardImage.PageSetImageId);
    }

    /// <summary>
    /// Reports mismatches as id mapped to (counted, stored). The first pass covers every counted id
    /// whose stored RefCount differs: for example, id 7 seen 3 times with RefCount 2 gives (3, 2).
    /// The second pass adds (0, stored) for every PageSetData row never seen during iteration,
    /// whatever its stored value.
    /// </summary>
    public IReadOnlyDictionary<int, Tuple<int, int>> Result() {
      var items = new Dictionary<int, Tuple<int, int>>();

      foreach (KeyValuePair<int, int> kv in _referenceCounts) {
        var currentRefCount = kv.Value;
        var pageSetDataId = kv.Key;
        // Runs one scalar query per counted id, with the id bound as a parameter.
        var entityRefCount = _connectionOwner.Execute((db) => db.ExecuteScalar<int>("SELECT RefCount FROM PageSetData WHERE Id = ?", pageSetDataId));
        if (currentRefCount != entityRefCount) {
          items[pageSetDataId] = new Tuple<int, int>(currentRefCount, entityRefCount);
        }
      }

      // The Item1 and Item2 aliases let each row map onto the MutableTuple properties.
      var pageSetDatas = _connectionOwner.Execute((db) => db.DeferredQuery<MutableTuple<int, int>>("SELECT Id AS Item1, RefCount AS Item2 FROM PageSetData"));
      foreach (var pageSetData in pageSetDatas) {
        var id = pageSetData.Item1;
        var refCount = pageSetData.Item2;
        if (!_referenceCounts.ContainsKey(id)) {
          items[id] = new Tuple<int, int>(0, refCount);
        }
      }
      return new ReadOnlyDictionary<int, Tuple<int, int>>(items);
    }
  }

  /// <summary>
  /// Counts, per entity type, the pages, buttons and behavior support entries that set both a
  /// library symbol id and a page set image id, where zero means unset.
  /// </summary>
  internal class AmbiguousImageReferencesOperation : IterativeOperationBase {
    private Dictionary<Type, int> _counts = new Dictionary<Type, int>();

    public override void OnPageIterated(Page page) {
      if (page.LibrarySymbolId != 0 && page.PageSetImageId != 0) {
        UpdateCounts(typeof(Page));
      }
    }

    public override void OnButtonIterated(Button button) {
      if (button.LibrarySymbolId != 0 && button.PageSetImageId != 0) {
        UpdateCounts(typeof(Button));
      }
    }

    public override void OnBehaviorSupportIterated(BehaviorSupportButtonData behaviorSupportButtonData) {
      if (behaviorSupportButtonData.LibrarySymbolId != 0 && behaviorSupportButtonData.PageSetImageId != 0) {
        UpdateCounts(typeof(BehaviorSupportButtonData));
      }
    }

    private void UpdateCounts(Type type) {
      int result = 0;
      _counts.TryGetValue(type, out result);
      result++;
      _counts[type] = result;
    }

    /// <summary>
    /// The read-only wrapper is a view over _counts, not a copy, so it also shows callbacks made
    /// after it is returned.
    /// </summary>
    public IReadOnlyDictionary<Type, int> Result() {
      return new ReadOnlyDictionary<Type, int>(_counts);
    }
  }

  /// <summary>
  /// Passes the library symbol id of each page, button and behavior support entry to ProcessSymbol.
  /// That id may be 0, so overrides check for it.
  /// </summary>
  internal abstract class SymbolsOperationBase : IterativeOperationBase {
    protected virtual void ProcessSymbol(int librarySymbolId) { }

    public override void OnPageIterated(Page page) {
      ProcessSymbol(page.LibrarySymbolId);
    }

    public override void OnButtonIterated(Button button) {
      ProcessSymbol(button.LibrarySymbolId);
    }

    public override void OnBehaviorSupportIterated(BehaviorSupportButtonData behaviorSupportButtonData) {
      ProcessSymbol(behaviorSupportButtonData.LibrarySymbolId);
    }
  }

  /// <summary>
  /// Counts uses of each premium library symbol. Non-premium ids and 0 are skipped.
  /// </summary>
  internal class PremiumSymbolReferencesOperation : SymbolsOperationBase {
    private readonly Dictionary<int, int> _counts = new Dictionary<int, int>();
    private readonly ISymbolService _symbolService = Provider.Resolve<ISymbolService>();

    protected override void ProcessSymbol(int librarySymbolId) {
      if (librarySymbolId == 0) {
        return;
      }
      if (SymbolSetExtension.IsPremiumSymbol(librarySymbolId)) {
        int result = 0;
        _counts.TryGetValue(librarySymbolId, out result);
        result++;
        _counts[librarySymbolId] = result;
      }
    }

    public IReadOnlyDictionary<int, int> Result() {
      return new ReadOnlyDictionary<int, int>(_counts);
    }
  }

  /// <summary>
  /// Finds symbols that are embedded in the page set data although the symbol service reports
  /// DontEmbed for them. Premium symbols are kept with their product association name; other
  /// symbols go into a separate list. The embedded ids are read once, in the constructor.
  /// </summary>
  internal class InvalidEmbeddedSymbolsOperation : SymbolsOperationBase {
    private Dictionary<int, string> _embeddedPremiumSymbols = new Dictionary<int, string>();
    private List<int> _embeddedCoreSymbols = new List<int>();
    private Snap.Core.Services.ISymbolService _symbolService = Provider.Resolve<ISymbolService>();
    private List<int> _embeddedSymbolIds;

    public InvalidEmbeddedSymbolsOperation(PageSet pageSet) {
      _embeddedSymbolIds = InvalidEmbeddedSymbolsOperation.GetEmbeddedSymbolIds(pageSet);
    }

    /// <summary>
    /// Recovers symbol ids from PageSetData identifiers by removing the symbol prefix and parsing
    /// the rest as an integer. Identifiers that do not parse are skipped. Replace removes the
    /// prefix wherever it occurs, not only at the start.
    /// </summary>
    private static List<int> GetEmbeddedSymbolIds(PageSet pageSet) {
      var q = $"SELECT * FROM {nameof(PageSetData)}";
      var pageSetDatas = pageSet.Execute((db) => db.Query<PageSetData>(q));
      var symbolIds = new List<int>();
      foreach (var psd in pageSetDatas) {
        if (int.TryParse(psd.Identifier.Replace(LibrarySymbolImageConstants.SymbolIdentifierPrefix, ""), out int symbolId)) {
          symbolIds.Add(symbolId);
        }
      }
      return symbolIds;
    }

    protected override void ProcessSymbol(int librarySymbolId) {
      if (librarySymbolId == 0 || _embeddedSymbolIds == null || _embeddedSymbolIds.Count == 0) {
        return;
      }
      // Both collections act as sets, so each symbol id is recorded once however many entities use
      // it.
      if (_embeddedSymbolIds.Contains(librarySymbolId) && _symbolService.DontEmbed(librarySymbolId)) {
        if (SymbolSetExtension.IsPremiumSymbol(librarySymbolId)) {
          if (!_embeddedPremiumSymbols.ContainsKey(librarySymbolId)) {
            _embeddedPremiumSymbols.Add(librarySymbolId, SymbolSetExtension.GetPremiumProductAssociation(librarySymbolId).ToString());
          }
        } else if (!_embeddedCoreSymbols.Contains(librarySymbolId)) {
          _embeddedCoreSymbols.Add(librarySymbolId);
        }
      }
    }

    public IReadOnlyDictionary<int, string> EmbeddedPremiumSymbolsResult() {
      return new ReadOnlyDictionary<int, string>(_embeddedPremiumSymbols);
    }

    public IReadOnlyList<int> EmbeddedCoreSymbolsResult() {
      return _embeddedCoreSymbols;
    }
  }

  [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1009:ClosingParenthesisMustBeSpacedCorrectly", Justification = "Analysis disabled")]
  [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1008:OpeningParenthesisMustBeSpacedCorrectly", Justification = "Analysis disabled")]
  public static class SymbolSetExtension {
    /// <summary>
    /// These map a symbol id to its premium library id, and a library id to its parsed product
    /// association. Both stay null until the first lookup calls EnsureData.
    /// </summary>
    private static Dictionary<int, int> _premiumSymbols;
    private static Dictionary<int, PremiumSymbols> _premiumLibraries;

    public enum PremiumSymbols {
      Metacom,
      Widgit,
      Unknown
    }

    [SQLite.Net.Attributes.Table("PremiumSymbol")]
    public class PremiumSymbol {
      [Column("SymbolId")]
      public int SymbolId { get; set; }

      [Column("PremiumLibrary")]
      public int PremiumLibrary { get; set; }
    }

    [SQLite.Net.Attributes.Table("PremiumLibrary")]
    public class PremiumLibrary {
      [Column("Id")]
      public int Id { get; set; }

      [Column("ProductAssociation")]
      public string ProductAssociation { get; set; }
    }

    /// <summary>
    /// Loads both tables once, and every public method calls it first; a non-null _premiumSymbols
    /// marks the data as loaded. The database is opened read-only and closed when the using block
    /// ends. A repeated SymbolId makes ToDictionary throw, and a repeated library Id makes Add
    /// throw.
    /// </summary>
    private static void EnsureData() {
      if (_premiumSymbols != null) {
        return;
      }
      _premiumSymbols = new Dictionary<int, int>();
      _premiumLibraries = new Dictionary<int, PremiumSymbols>();

      var symbolsDatabase = Path.Combine(
        Provider.Resolve<IAppPaths>().ReadonlyAppDataDir,
        "Symbols",
        $"symbols.sse"
      );
      using (var db = new SQLiteConnection(
          Provider.Resolve<SQLite.Net.Interop.ISQLitePlatform>(),
          symbolsDatabase,
          SQLite.Net.Interop.SQLiteOpenFlags.ReadOnly,
          true,
          null
      )) {
        List<PremiumSymbol> symbols = db.Query<PremiumSymbol>("SELECT * FROM PremiumSymbol");
        if (symbols == null) {
          throw new ApplicationException("Could not load premium symbol data from symbols.sse database.");
        }
        _premiumSymbols = symbols.ToDictionary(sym => sym.SymbolId, sym => sym.PremiumLibrary);
        List<PremiumLibrary> librarys = db.Query<PremiumLibrary>("SELECT * FROM PremiumLibrary");
        if (librarys == null) {
          throw new ApplicationException("Could not load premium symbol library from symbols.sse database.");
        }
        foreach (PremiumLibrary p in librarys) {
          PremiumSymbols premiumLibrary = PremiumSymbols.Unknown;
          Enum.TryParse<PremiumSymbols>(p.ProductAssociation, out premiumLibrary);
          _premiumLibraries.Add(p.Id, premiumLibrary);
        }
      }
    }

    /// <summary>
    /// A symbol counts as premium if it appears in the PremiumSymbol table, whatever its library.
    /// </summary>
    public static bool IsPremiumSymbol(int symbolId) {
      EnsureData();
      return _premiumSymbols?.ContainsKey(symbolId) ?? false;
    }

    public static bool IsPremiumSymbol(int symbolId, PremiumSymbols premiumSymbolLibrary) {
      EnsureData();
      if (_premiumSymbols == null || _premiumLibraries == null) {
        return false;
      }
      return _premiumSymbols.ContainsKey(symbolId) && GetPremiumProductAssociation(symbolId) == premiumSymbolLibrary;
    }

    /// <summary>
    /// A missing key raises KeyNotFoundException, which is caught and reported as Unknown. This
    /// happens when the symbol is not premium or when its library id has no PremiumLibrary row.
    /// </summary>
    public static PremiumSymbols GetPremiumProductAssociation(int premiumSymbolId) {
      EnsureData();
      try {
        return _premiumLibraries[_premiumSymbols[premiumSymbolId]];
      } catch {
        return PremiumSymbols.Unknown;
      }
    }
  }
}
