/*
 * Extends PageSet with the client side of synchronization and with exporting chosen pages into a
 * separate page set file. GetSyncableItemTokens reads an id, timestamp, hash and display label
 * from the page, button usage block, vocab list, whiteboard and properties tables.
 * InitializeSynchronization resets the sync bookkeeping and records the server identifier inside
 * one transaction. ExportSyncableItems and ExportPackage both open a PageSet at a target path and
 * deep-copy the selected pages into it. They then make the first copied page its default home
 * page, copy a chosen subset of this set's properties, save, and clear the copy's sync data.
 * ExportSyncableItems first resolves sync identifiers to pages, while ExportPackage takes page ids
 * directly and reports progress and cancellation through a ProgressHelper.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Services;
using Snap.Core.Sync;
using static Snap.Core.Sync.ClientCentricSyncModel;
using Snap.Core.Utilities;
using SQLite.Net;
using Briteza.DataStructures;
using Briteza.SymbolColoring;

namespace Snap.Core.EntityModel
{
  public partial class PageSet : ConnectionOwner<SQLiteConnection>, IPageSet, ISyncableClientDocument
  {
    /// <summary>
    /// Builds one token per syncable row in this order: pages, button usage blocks, vocab lists,
    /// whiteboards, then the single page set properties row. Each token pairs a type/id identifier
    /// with a SyncValue built from the row's timestamp and sync hash, plus a label. Each query
    /// aliases its columns to Item1..Item4 so SQLite.Net can map every row onto a MutableTuple by
    /// property name.
    /// </summary>
    public IReadOnlyList<SyncableItemToken> GetSyncableItemTokens()
    {
      var tokens = new List<SyncableItemToken>();

      var pageSyncValues = Execute(db => db
          .Query<MutableTuple<string, long, long, string>>($"SELECT {PageUniqueIdTc} AS Item1, {PageTimestampTc} AS Item2, {PageSyncHashTc} AS Item3, {PageTitleTc} AS Item4 FROM {PageUniqueIdTc.TableName}"));
      // The label is the page title. The identifier type is the enum name as text, for example
      // "Page", which ExportSyncableItems parses back with Enum.Parse.
      tokens.AddRange(pageSyncValues.Select(tuple => new SyncableItemToken(new SyncIdentifier(SyncableItemType.Page.ToString(), tuple.Item1), new SyncValue(tuple.Item2, tuple.Item3), false, tuple.Item4)));

      var buttonUsageBlockSyncValues = Execute(db => db
          .Query<MutableTuple<string, long, long, string>>($"SELECT {ButtonUsageBlockUniqueIdTc} AS Item1, {ButtonUsageBlockTimestampTc} AS Item2, {ButtonUsageBlockSyncHashTc} AS Item3, {ButtonUsageBlockStartTimeTc} AS Item4 FROM {ButtonUsageBlockUniqueIdTc.TableName}"));
      // For usage blocks, the label is the block's start time column, read as a string.
      tokens.AddRange(buttonUsageBlockSyncValues.Select(tuple => new SyncableItemToken(new SyncIdentifier(SyncableItemType.ButtonUsageBlock.ToString(), tuple.Item1), new SyncValue(tuple.Item2, tuple.Item3), false, tuple.Item4)));

      var vocabListSyncValues = Execute(db => db
          .Query<MutableTuple<string, long, long, string>>($"SELECT {VocabListUniqueIdTc} AS Item1, {VocabListTimestampTc} AS Item2, {VocabListSyncHashTc} AS Item3, {VocabListNameTc} AS Item4 FROM {VocabListUniqueIdTc.TableName}"));
      tokens.AddRange(vocabListSyncValues.Select(tuple => new SyncableItemToken(new SyncIdentifier(SyncableItemType.VocabList.ToString(), tuple.Item1), new SyncValue(tuple.Item2, tuple.Item3), false, tuple.Item4)));

      var whiteboardSyncValues = Execute(db => db
          .Query<MutableTuple<string, long, long>>($"SELECT {WhiteboardUniqueIdTc} AS Item1, {WhiteboardTimestampTc} AS Item2, {WhiteboardSyncHashTc} AS Item3 FROM {WhiteboardUniqueIdTc.TableName}"));
      // The whiteboard query selects no label column, so every whiteboard token carries the fixed
      // label "Whiteboard".
      tokens.AddRange(whiteboardSyncValues.Select(tuple => new SyncableItemToken(new SyncIdentifier(SyncableItemType.Whiteboard.ToString(), tuple.Item1), new SyncValue(tuple.Item2, tuple.Item3), false, "Whiteboard")));

      var pageSetPropertiesSyncValue = Execute(db => db
          .Query<MutableTuple<long, long>>($"SELECT {PageSetPropertiesTimestampTc} AS Item1, {PageSetPropertiesSyncHashTc} AS Item2 FROM {PageSetPropertiesTimestampTc.TableName}")).First();
      // The query selects no id column for properties, so the token uses the fixed
      // PageSetProperties.PageSetPropertiesUniqueId as its id.
      tokens.Add(new SyncableItemToken(new SyncIdentifier(SyncableItemType.PageSetProperties.ToString(), PageSetProperties.PageSetPropertiesUniqueId.ToString()), new SyncValue(pageSetPropertiesSyncValue.Item1, pageSetPropertiesSyncValue.Item2), false, "Page Set Settings"));

      return tokens;
    }

    public string SyncServerIdentifier
    {
      // Read straight from the shared _synchronization object, the same one
      // InitializeSynchronization writes to.
      get { return _synchronization.SyncServerIdentifier; }
    }

    /// <summary>
    /// Clears all stored sync data before recording the new server identifier, so records from an
    /// earlier sync setup are not kept under the new identifier. Both steps run inside one
    /// transaction on this set's connection.
    /// </summary>
    public void InitializeSynchronization(string syncServerIdentifier)
    {
      Execute(db => db.RunInTransaction(() =>
      {
        SyncData.Clear(db);
        _synchronization.SyncServerIdentifier = syncServerIdentifier;
        _synchronization.Persist();
      }));
    }

    public IEnumerable<SyncableItemToken> GetDirtySyncableItemTokens()
    {
      // Passes SyncData.SyncableItemTokens as the delegate so it runs against this set's
      // connection. The result is whatever that method yields, not the full list that
      // GetSyncableItemTokens builds.
      return Execute(SyncData.SyncableItemTokens);
    }

    /// <summary>
    /// Fills the page set at exportPageSetPath with the pages behind the given sync identifiers,
    /// then with a selected copy of this set's properties. Page copying, home page replacement and
    /// the property copy all run in one transaction on the export set's connection.
    /// </summary>
    public void ExportSyncableItems(IEnumerable<SyncIdentifier> syncIdentifiers, string exportPageSetPath, 
      string pageSetFriendlyName, string indexHomePageTitle, string pageSetDescription)
    {
      IUser user = null;
      // The export set is opened with no user, and the using block disposes it after the sync data
      // clear and the closing call at the end.
      using (var exportPageSet = new PageSet(exportPageSetPath, user))
      {
        // export the page set just as we do for the export via PW, but with only the dirty pages
        exportPageSet.Execute(db => db.RunInTransaction(() =>
        {
          // Order matters here, because the first collected page that is actually copied becomes
          // the export's default home page below. Duplicates
          // are kept in this list and only dropped when the pages are copied.
          var syncUniqueIds = new List<Guid>();
          // Worked example: the identifiers [Page A, ButtonUsageBlock on page A, VocabList mapped
          // to page B] give the list [A, A, B]. At copy time this becomes A then B, so A becomes
          // the home page unless it is skipped.
          foreach (var syncIdentifier in syncIdentifiers)
          {
            // Enum.Parse throws ArgumentException if a Type string is not a SyncableItemType name,
            // and new Guid throws FormatException on a malformed UniqueId. Either exception
            // propagates out of the transaction and ends the export.
            switch (Enum.Parse(typeof(SyncableItemType), syncIdentifier.Type))
            {
              case SyncableItemType.Page:
                syncUniqueIds.Add(new Guid(syncIdentifier.UniqueId));
                break;

              case SyncableItemType.ButtonUsageBlock:
                // A usage block is exported as the page it belongs to, found through this set's
                // _buttonUsageTracker.
                var buttonUsageBlock = _buttonUsageTracker.GetBlock(new Guid(syncIdentifier.UniqueId));
                syncUniqueIds.Add(buttonUsageBlock.PageUniqueId);
                break;

              case SyncableItemType.VocabList:
                var vocabList = GetVocabList(new Guid(syncIdentifier.UniqueId));
                // Each linked page is added only when its id is set; Guid.Empty means the vocab
                // list has no such link.
                if (vocabList.MappedPageUniqueId != Guid.Empty)
                {
                  syncUniqueIds.Add(vocabList.MappedPageUniqueId);
                }
                if (vocabList.OverrideNextPageUniqueId != Guid.Empty)
                {
                  syncUniqueIds.Add(vocabList.OverrideNextPageUniqueId);
                }
                if (vocabList.OverridePreviousPageUniqueId != Guid.Empty)
                {
                  syncUniqueIds.Add(vocabList.OverridePreviousPageUniqueId);
                }
                if (vocabList.SendingCommands.Count > 0)
                {
                  // Needed for Nav Buttons' PageSetScanGroup's linked pages references.
                  syncUniqueIds.Add(HomePageUniqueId);
                }
                break;

              default:
                // We don't export non page-content items like dashboard, page set properties, and whiteboards.
                continue;
            }
          }

          var currentTimestamp = DateTime.Now;
          var firstCopiedUniqueId = Guid.Empty;

          // create a copy of every page
          foreach (var uniqueId in syncUniqueIds.Distinct())
          {
            // All work for one page sits inside the try, so a page that cannot be found is logged
            // and skipped while the remaining pages still export.
            try
            {
              var sourcePage = LoadPage(uniqueId);
              // A page flagged "skip_export" (read as false when the flag is absent) is left out
              // and can never become the export's home page.
              if (sourcePage.NoCacheGet<bool>("skip_export", false))
              {
                continue;
              }

              // DeepCopy builds the page against the export set, so the save below writes it and
              // its children into the export database rather than this one.
              var copiedPage = sourcePage.DeepCopy(exportPageSet);

              // we don't compare the timestamps like microsoft sync framework does. we simply copy it so the tables mimic the corresponding tables in the other page set.
              // all comparison/updates of metadata are single threaded (sequential) in the client and server
              copiedPage.Save(saveChildren: true);
              copiedPage.UpdateSyncValue(sourcePage.SyncValue);
              // Only the first page that both loads and passes the skip check is recorded; later
              // pages leave this id unchanged.
              if (firstCopiedUniqueId == Guid.Empty)
              {
                firstCopiedUniqueId = uniqueId;
              }
            }
            catch (PageNotFoundException e)
            {
              // Doing Backup with Last Backup Only is going to produce these inconsistencies.
              Debug.WriteLine("Export syncable items warning:\n{0}", e);
            }
          }

          // if some other page ends up being the default home page, then we have a bit of work to do
          // make the new default home page the page set home page (which should already exist in the page set)
          // and save it!
          var newHomePageUniqueId = firstCopiedUniqueId;
          // If no page was copied, the id stays Guid.Empty and the export keeps the home
          // page it was created with.
          if (newHomePageUniqueId != Guid.Empty)
          {
            // Loads the export set's current home page so it can be removed. The two lines after
            // it clear the cached active home page and the page cache entry, so later lookups on
            // the export set do not return the removed page.
            var oldHomePage = exportPageSet.LoadPage(exportPageSet.HomePageUniqueId);
            //remove the old home page
            oldHomePage.Remove();
            exportPageSet._activeHomePage = null;
            exportPageSet._pagesCache.Remove(oldHomePage.UniqueId);

            exportPageSet._properties.DefaultHomePageUniqueId = newHomePageUniqueId;
          }

          // PerformCopy goes from this set's properties to the export's. Inside the callback each
          // property is marked Copy or DontCopy, or given an explicit value with Set. Colors,
          // command lists, scan groups, language settings, scroll style and defaults are set to
          // new instances built from this set's values. Identity, sync and serialized fields are
          // excluded.
          CopyMonitor.PerformCopy(_properties, exportPageSet._properties, context =>
          {
            // Toolbar and message bar placement, ids and colors stay as the export set has them.
            context.DontCopy("ToolbarLocation");
            context.DontCopy("ToolBarUniqueId");
            context.DontCopy("ToolBarBackgroundColor");
            context.DontCopy("MessageBarVisible");
            context.DontCopy("MessageBarUniqueId");
            context.DontCopy("MessageBarBackgroundColor");
            context.Copy("DefaultHomePageUniqueId");
            context.DontCopy("SerializedHomePageUniqueIdOverrides");
            context.Copy("GridDimension");
            context.Copy("SerializedPreferredGridDimensions");
            context.DontCopy("PreferredGridDimensions");

            // The DeepCopy of each command goes into a new ObservableCollection, so the export
            // never holds this set's collection object.
            var offscreenButton1CommandsTc = new ObservableCollection<CommandHandler>(OffscreenButton1Commands.Select(cmd => cmd.DeepCopy()));
            context.Set(nameof(OffscreenButton1Commands), offscreenButton1CommandsTc);
            var offscreenButton2CommandsTc = new ObservableCollection<CommandHandler>(OffscreenButton2Commands.Select(cmd => cmd.DeepCopy()));
            context.Set(nameof(OffscreenButton2Commands), offscreenButton2CommandsTc);
            // The serialized command fields are excluded, which leaves the collections set above
            // as the export's values.
            context.DontCopy("SerializedOffscreenButton1Commands");
            context.DontCopy("SerializedOffscreenButton2Commands");

            context.Copy("SmartSymLayout");
            context.Copy("FontFamily");
            context.Copy("FontSize");
            context.Copy("FontStyle");
            context.Copy("MessageWindowFontSize");
            // Each color is rebuilt from its ARGB value into a new BritezaColor object instead of
            // being assigned by reference.
            context.Set(nameof(MessageWindowTextColor), new BritezaColor(context.Source.MessageWindowTextColor.ARGB));
            context.Set(nameof(MessageWindowBackgroundColor), new BritezaColor(context.Source.MessageWindowBackgroundColor.ARGB));
            context.Copy("MessageWindowFontFamily");
            context.Copy("MessageWindowFontStyle");
            context.Set(nameof(MessageWindowHighlightColor), new BritezaColor(context.Source.MessageWindowHighlightColor.ARGB));
            context.Copy("MessageWindowLabelAboveSymbol");
            context.Set(nameof(PageBackgroundColor), new BritezaColor(context.Source.PageBackgroundColor.ARGB));
            context.Copy("GridVisible");
            context.Copy("SceneVisible");
            context.Copy("GridMarginFactor");
            context.Copy("LinkIndicatorStyle");
            context.Set(nameof(LinkIndicatorCornerTabColor), new BritezaColor(context.Source.LinkIndicatorCornerTabColor.ARGB));
            context.Copy("ToolBarGridDimension");
            context.Copy("PreferNavigationButtons");
            // A null SymbolPersonColors stays null; otherwise the constructor builds a new
            // instance from this set's value.
            context.Set(nameof(SymbolPersonColors), SymbolPersonColors == null ? null : new SymbolPersonColors(SymbolPersonColors));

            // The name and description come from the caller, not from this set.
            context.Set(nameof(FriendlyName), pageSetFriendlyName);
            context.Set(nameof(Description), pageSetDescription);
            context.Copy("Language");

            // important to look at target's PageSetProperties object after it has been set.
            var targetPageSetProperties = exportPageSet._properties;
            var pagePageSetScanGroup = PagePageSetScanGroup.DeepCopy(null); // To avoid null references from the target page set's ids.
            // The copied scan group is attached to the export's properties object. Any audio cue
            // recording held by the export's existing page scan group is removed from the export
            // set before the group is replaced.
            pagePageSetScanGroup.__InternalSetPageSetProperties(targetPageSetProperties);
            if (targetPageSetProperties.PagePageSetScanGroup?.AudioCueRecording != null)
            {
              exportPageSet.RemoveAudio(targetPageSetProperties.PagePageSetScanGroup.AudioCueRecording);
            }
            context.Set(nameof(PagePageSetScanGroup), pagePageSetScanGroup);
            // The toolbar group follows the same sequence (copy, attach, remove the old audio cue,
            // set), and the message bar group below does the same.
            var toolbarPageSetScanGroup = ToolbarPageSetScanGroup.DeepCopy(null);
            toolbarPageSetScanGroup.__InternalSetPageSetProperties(targetPageSetProperties);
            if (targetPageSetProperties.ToolbarPageSetScanGroup?.AudioCueRecording != null)
            {
              exportPageSet.RemoveAudio(targetPageSetProperties.ToolbarPageSetScanGroup.AudioCueRecording);
            }
            context.Set(nameof(ToolbarPageSetScanGroup), toolbarPageSetScanGroup);
            var messageBarPageSetScanGroup = MessageBarPageSetScanGroup.DeepCopy(null);
            messageBarPageSetScanGroup.__InternalSetPageSetProperties(targetPageSetProperties);
            if (targetPageSetProperties.MessageBarPageSetScanGroup?.AudioCueRecording != null)
            {
              exportPageSet.RemoveAudio(targetPageSetProperties.MessageBarPageSetScanGroup.AudioCueRecording);
            }
            context.Set(nameof(MessageBarPageSetScanGroup), messageBarPageSetScanGroup);

            // A null language settings collection stays null; otherwise it is deep-copied with the
            // export's properties passed in.
            context.Set(nameof(LanguageSettingsCollection), LanguageSettingsCollection?.DeepCopy(targetPageSetProperties));

            // Both the scroll button style and the set defaults are taken from this set's
            // _properties and deep-copied.
            context.Set(nameof(PageSetProperties.ScrollButtonStyle), this._properties.ScrollButtonStyle.DeepCopy());

            context.Set(nameof(PageSetProperties.PageSetDefaults), this._properties.PageSetDefaults.DeepCopy());

            //non DI properties that should not be copied
            context.DontCopy("SchemaVersion");
            // These exclusions keep the export's own identity, sync state, icon, dashboard,
            // keyboard page and vocab planner settings, so only the values handled above move
            // across.
            context.DontCopy("UniqueId");
            context.DontCopy("ContentIdentifier");
            context.DontCopy("ContentVersion");
            context.DontCopy("SyncValue");
            context.DontCopy("Timestamp");
            context.DontCopy("SyncHash");
            context.DontCopy("Id");
            context.DontCopy("IconImageId");
            context.DontCopy("PageSet");
            context.DontCopy("IconImage");
            context.DontCopy("DashboardUniqueId");
            context.DontCopy("DefaultKeyboardPageUniqueId");
            context.DontCopy("SerializedKeyboardPageUniqueIdOverrides");
            context.DontCopy("SerializedPagePageSetScanGroup");
            context.DontCopy("SerializedToolbarPageSetScanGroup");
            context.DontCopy("SerializedMessageBarPageSetScanGroup");
            context.DontCopy("SerializedSymbolPersonColors");
            context.DontCopy(nameof(VocabPlannerEnabled)); // Not sure we should export this. For now, don't as requested.
            context.DontCopy(nameof(VocabPlannerCurrentListUniqueId));
            context.DontCopy(nameof(PageSetProperties.AutomorphingModel));
            context.DontCopy(nameof(PageSetProperties.CapabilityFlags));
            context.DontCopy(nameof(PageSetProperties.SerializedConfigurationInfo));
            context.DontCopy(nameof(ButtonSearchAllowDuplicateMatches));
            context.DontCopy(nameof(ButtonSearchShowHiddenPaths));
            context.DontCopy(nameof(ButtonSearchPathIsAccessible));
            context.DontCopy(nameof(PageSetProperties.SerializedLanguageSettingsCollection));
            context.DontCopy(nameof(PageSetProperties.SerializedScrollButtonStyle));
            context.DontCopy(nameof(PageSetProperties.SerializedPageSetDefaults));
          });

          // Saving inside the transaction commits the copied properties together with the copied
          // pages.
          exportPageSet._properties.Save();
        }));

        // Runs after the transaction has committed and clears the sync data on the export set's
        // own connection.
        exportPageSet.Execute(SyncData.Clear);

        exportPageSet.ExecuteClosed(() => { });
      }
    }

    /// <summary>
    /// Packages the given pages into the page set at exportPageSetPath, reporting progress on a 0
    /// to 100 scale and stopping at several cancellation checks. Exceptions are not rethrown. They
    /// are captured and passed to OperationCompleted, unless cancellation was requested.
    /// </summary>
    public void ExportPackage(IEnumerable<Guid> uniqueIds, string exportPageSetPath,
        string pageSetFriendlyName, string indexHomePageTitle, string pageSetDescription, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null)
    {
      // The total is 100, matching the per-page increments computed below.
      ProgressHelper progressHelper = new ProgressHelper(100, cancellationToken, progressCallback);

      Exception error = null;

      try
      {
        // Unlike ExportSyncableItems, this opens the export set without passing a user.
        using (var exportPageSet = new PageSet(exportPageSetPath))
        {
          // Cancellation is checked before any page is copied; returning here still runs the
          // finally block.
          if (progressHelper.CheckForCancellation())
          {
            return;
          }

          exportPageSet.Execute(db => db.RunInTransaction(() =>
          {
            var uniqueIdsList = uniqueIds.Distinct().ToList();
            // This uses integer division: 3 pages give 33 each (99 in total), and 150 pages give 0
            // each. An empty list gives 100, but the loop never runs.
            var progressIncrementPerPage = uniqueIdsList.Count > 0 ? (100 / uniqueIdsList.Count) : 100;

            var currentTimestamp = DateTime.Now;

            // create a copy of every page
            foreach (var uniqueId in uniqueIdsList)
            {
              // Pages are loaded with visible set to false. There is no skip_export check and no
              // PageNotFoundException handler here, so a missing page throws out of the
              // transaction to the outer catch, which reports it through OperationCompleted.
              var sourcePage = LoadPage(uniqueId, visible: false);

              var copiedPage = sourcePage.DeepCopy(exportPageSet);
              copiedPage.Save(saveChildren: true);
              copiedPage.UpdateSyncValue(sourcePage.SyncValue);

              // Returning here leaves only the transaction lambda, so RunInTransaction completes
              // normally with the pages copied so far. The cancellation check after the
              // transaction then exits the method.
              if (progressHelper.AddProgressAndCheckForCancellation(progressIncrementPerPage))
              {
                return;
              }
            }

            // The first id of the distinct list becomes the home page. FirstOrDefault on an empty
            // list gives Guid.Empty, in which case the export keeps its existing home page.
            var newHomePageUniqueId = uniqueIdsList.FirstOrDefault();

            if (newHomePageUniqueId != Guid.Empty)
            {
              // This is the same home page replacement as in ExportSyncableItems, except the old
              // home page is loaded with visible set to false.
              var oldHomePage = exportPageSet.LoadPage(exportPageSet.HomePageUniqueId, visible: false);
              oldHomePage.Remove();
              exportPageSet._activeHomePage = null;
              exportPageSet._pagesCache.Remove(oldHomePage.UniqueId);

              exportPageSet._properties.DefaultHomePageUniqueId = newHomePageUniqueId;
            }

            if (progressHelper.CheckForCancellation())
            {
              return;
            }

            // This is the same property selection as in ExportSyncableItems, written with nameof
            // so a renamed property breaks the build instead of silently missing a string match.
            CopyMonitor.PerformCopy(_properties, exportPageSet._properties, context =>
            {
              // note: all of these are valid parts of the "export" so we can decide that what we are exporting is just no longer matching the name of the method
              context.DontCopy(nameof(PageSetProperties.ToolbarLocation));
              context.DontCopy(nameof(PageSetProperties.ToolBarUniqueId));
              context.DontCopy(nameof(PageSetProperties.ToolBarBackgroundColor));
              context.DontCopy(nameof(PageSetProperties.MessageBarVisible));
              context.DontCopy(nameof(PageSetProperties.MessageBarUniqueId));
              context.DontCopy(nameof(PageSetProperties.MessageBarBackgroundColor));
              context.Copy(nameof(PageSetProperties.DefaultHomePageUniqueId));
              context.DontCopy(nameof(PageSetProperties.SerializedHomePageUniqueIdOverrides));
              context.Copy(nameof(PageSetProperties.GridDimension));
              context.Copy(nameof(PageSetProperties.SerializedPreferredGridDimensions));
              context.DontCopy(nameof(PageSetProperties.PreferredGridDimensions));

              var offscreenButton1CommandsTc = new ObservableCollection<CommandHandler>(
                  OffscreenButton1Commands.Select(cmd => cmd.DeepCopy()));
              context.Set(nameof(PageSetProperties.OffscreenButton1Commands), offscreenButton1CommandsTc);

              var offscreenButton2CommandsTc = new ObservableCollection<CommandHandler>(
                  OffscreenButton2Commands.Select(cmd => cmd.DeepCopy()));
              context.Set(nameof(PageSetProperties.OffscreenButton2Commands), offscreenButton2CommandsTc);

              context.DontCopy(nameof(PageSetProperties.SerializedOffscreenButton1Commands));
              context.DontCopy(nameof(PageSetProperties.SerializedOffscreenButton2Commands));
              context.Copy(nameof(PageSetProperties.SmartSymLayout));

              context.Copy(nameof(PageSetProperties.FontFamily));
              context.Copy(nameof(PageSetProperties.FontSize));
              context.Copy(nameof(PageSetProperties.FontStyle));
              context.Copy(nameof(PageSetProperties.MessageWindowFontSize));
              context.Set(nameof(PageSetProperties.MessageWindowTextColor), new BritezaColor(context.Source.MessageWindowTextColor.ARGB));
              context.Set(nameof(PageSetProperties.MessageWindowBackgroundColor), new BritezaColor(context.Source.MessageWindowBackgroundColor.ARGB));
              context.Copy(nameof(PageSetProperties.MessageWindowFontFamily));
              context.Copy(nameof(PageSetProperties.MessageWindowFontStyle));
              context.Set(nameof(PageSetProperties.MessageWindowHighlightColor), new BritezaColor(context.Source.MessageWindowHighlightColor.ARGB));
              context.Copy(nameof(PageSetProperties.MessageWindowLabelAboveSymbol));
              context.Set(nameof(PageSetProperties.PageBackgroundColor), new BritezaColor(context.Source.PageBackgroundColor.ARGB));
              context.Copy(nameof(PageSetProperties.GridVisible));
              context.Copy(nameof(PageSetProperties.SceneVisible));
              context.Copy(nameof(PageSetProperties.GridMarginFactor));

              context.Copy(nameof(PageSetProperties.LinkIndicatorStyle));
              // This color is read from this set's own property instead of context.Source, unlike
              // the colors above.
              context.Set(nameof(PageSetProperties.LinkIndicatorCornerTabColor), new BritezaColor(LinkIndicatorCornerTabColor.ARGB));

              context.Copy(nameof(PageSetProperties.ToolBarGridDimension));
              context.Copy(nameof(PageSetProperties.PreferNavigationButtons));
              context.Set(nameof(PageSetProperties.SymbolPersonColors), SymbolPersonColors == null ? null : new SymbolPersonColors(SymbolPersonColors));

              context.Set(nameof(PageSetProperties.FriendlyName), pageSetFriendlyName);
              context.Set(nameof(PageSetProperties.Description), pageSetDescription);
              context.Copy(nameof(PageSetProperties.Language));

              // Important to look at target's PageSetProperties object after it has been set.
              var targetPageSetProperties = exportPageSet._properties;
              var pagePageSetScanGroup = PagePageSetScanGroup.DeepCopy(null);
              pagePageSetScanGroup.__InternalSetPageSetProperties(targetPageSetProperties);
              if (targetPageSetProperties.PagePageSetScanGroup?.AudioCueRecording != null)
              {
                exportPageSet.RemoveAudio(targetPageSetProperties.PagePageSetScanGroup.AudioCueRecording);
              }
              context.Set(nameof(PageSetProperties.PagePageSetScanGroup), pagePageSetScanGroup);

              var toolbarPageSetScanGroup = ToolbarPageSetScanGroup.DeepCopy(null);
              toolbarPageSetScanGroup.__InternalSetPageSetProperties(targetPageSetProperties);
              if (targetPageSetProperties.ToolbarPageSetScanGroup?.AudioCueRecording != null)
              {
                exportPageSet.RemoveAudio(targetPageSetProperties.ToolbarPageSetScanGroup.AudioCueRecording);
              }
              context.Set(nameof(PageSetProperties.ToolbarPageSetScanGroup), toolbarPageSetScanGroup);

              var messageBarPageSetScanGroup = MessageBarPageSetScanGroup.DeepCopy(null);
              messageBarPageSetScanGroup.__InternalSetPageSetProperties(targetPageSetProperties);
              if (targetPageSetProperties.MessageBarPageSetScanGroup?.AudioCueRecording != null)
              {
                exportPageSet.RemoveAudio(targetPageSetProperties.MessageBarPageSetScanGroup.AudioCueRecording);
              }
              context.Set(nameof(PageSetProperties.MessageBarPageSetScanGroup), messageBarPageSetScanGroup);

              context.Set(nameof(PageSetProperties.LanguageSettingsCollection), LanguageSettingsCollection?.DeepCopy(targetPageSetProperties));
              context.Set(nameof(PageSetProperties.ScrollButtonStyle), this._properties.ScrollButtonStyle.DeepCopy());
              context.Set(nameof(PageSetProperties.PageSetDefaults), this._properties.PageSetDefaults.DeepCopy());

              //non DI properties that should not be copied
              context.DontCopy(nameof(PageSetProperties.SchemaVersion));
              context.DontCopy(nameof(PageSetProperties.UniqueId));
              context.DontCopy(nameof(PageSetProperties.ContentIdentifier));
              context.DontCopy(nameof(PageSetProperties.ContentVersion));
              context.DontCopy(nameof(PageSetProperties.SyncValue));
              context.DontCopy(nameof(PageSetProperties.Timestamp));
              context.DontCopy(nameof(PageSetProperties.SyncHash));
              context.DontCopy(nameof(PageSetProperties.Id));
              context.DontCopy(nameof(PageSetProperties.IconImageId));
              context.DontCopy(nameof(PageSetProperties.PageSet));
              context.DontCopy(nameof(PageSetProperties.IconImage));
              context.DontCopy(nameof(PageSetProperties.DashboardUniqueId));
              context.DontCopy(nameof(PageSetProperties.DefaultKeyboardPageUniqueId));
              context.DontCopy(nameof(PageSetProperties.SerializedKeyboardPageUniqueIdOverrides));
              context.DontCopy(nameof(PageSetProperties.SerializedPagePageSetScanGroup));
              context.DontCopy(nameof(PageSetProperties.SerializedToolbarPageSetScanGroup));
              context.DontCopy(nameof(PageSetProperties.SerializedMessageBarPageSetScanGroup));
              context.DontCopy(nameof(PageSetProperties.SerializedSymbolPersonColors));
              context.DontCopy(nameof(PageSetProperties.VocabPlannerEnabled)); // Not sure we should export this. For now, don't as requested.
              context.DontCopy(nameof(PageSetProperties.VocabPlannerCurrentListUniqueId));
              context.DontCopy(nameof(PageSetProperties.AutomorphingModel));
              context.DontCopy(nameof(PageSetProperties.CapabilityFlags));
              context.DontCopy(nameof(PageSetProperties.SerializedConfigurationInfo));
              context.DontCopy(nameof(PageSetProperties.ButtonSearchAllowDuplicateMatches));
              context.DontCopy(nameof(PageSetProperties.ButtonSearchShowHiddenPaths));
              context.DontCopy(nameof(PageSetProperties.ButtonSearchPathIsAccessible));
              context.DontCopy(nameof(PageSetProperties.SerializedLanguageSettingsCollection));
              context.DontCopy(nameof(PageSetProperties.SerializedScrollButtonStyle));
              context.DontCopy(nameof(PageSetProperties.SerializedPageSetDefaults));
            });

            // A cancellation here returns before the properties are saved, while the pages copied
            // earlier in the same transaction remain.
            if (progressHelper.CheckForCancellation())
            {
              return;
            }

            // Save is passed true here, unlike the parameterless call in ExportSyncableItems.
            exportPageSet._properties.Save(true);
          }));

          // A cancellation after the transaction skips clearing the export's sync data.
          if (progressHelper.CheckForCancellation())
          {
            return;
          }

          exportPageSet.Execute(SyncData.Clear);

          exportPageSet.ExecuteClosed(() => { });
        }
      }
      catch (Exception e)
      {
        // The exception is kept instead of rethrown so the finally block can pass it to
        // OperationCompleted; callers receive no exception from this method.
        error = e;
      }
      finally
      {
        if (!cancellationToken.IsCancellationRequested) // Update usage will not call OperationCompleted if it is canceled.
        {
          // error stays null when no exception was caught.
          progressHelper.OperationCompleted(error);
        }
      }
    }
  }
}
