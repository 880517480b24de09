/*
 * Holds the static state and a few helpers of the partial PageSet class. It builds TableColumn
 * descriptors, some lazily and some at type initialization, that turn entity property selectors
 * into table and column names for SQL. It defines the schema versions and the ordered migrator
 * chain, which ends at SnapVersions.PageSetSchemaVersion. CompactDatabase deletes PageSetData rows
 * that have no references and every PageExtra row in one transaction, then runs VACUUM.
 * PageSetImage and PageSetAudio present a PageSetData row as an image or a sound, and the
 * ActiveLayoutUpdater constructor records the page set's active layout values before subscribing
 * to the objects that can change them.
 */
namespace Snap.Core.EntityModel
{
    public partial class PageSet : Snap.Core.DataModel.Impl.ConnectionOwner<SQLite.Net.SQLiteConnection>, IPageSet, Snap.Core.DataModel.IConnectionOwner<SQLite.Net.SQLiteConnection>, Snap.Core.Services.IColorReplacementInfoProvider, System.ComponentModel.INotifyPropertyChanged, System.IDisposable, Snap.Core.Sync.ISyncableItem, Snap.Core.Sync.ISyncableItemCollection, Snap.Core.Sync.ClientCentricSyncModel.ISyncableClientDocument, Snap.Core.Sync.ISyncableDocument
    {
        /// <summary>
        /// Each Lazy calls TableColumn.Factory only on its first Value read, so a column that is
        /// never read is never built. The generic type argument (int, string, Guid, an enum) has to
        /// match the selected property's type, or the lambda does not compile.
        /// </summary>
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Page, int>(page => page.Id));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageTitleCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Page, string>(page => page.Title));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageUniqueIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Page, System.Guid>(page => page.UniqueId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pagePageSetImageIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Page, int>(page => page.PageSetImageId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageLibrarySymbolIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Page, int>(page => page.LibrarySymbolId));
        /// <summary>
        /// These three describe PageLayout rows: their own Id, their layout setting, and the PageId
        /// that links each layout to a Page row.
        /// </summary>
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageLayoutIdColumn = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<PageLayout, int>(layout => layout.Id));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageLayoutSettingCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<PageLayout, PageLayoutSetting>(layout => layout.PageLayoutSetting));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageLayoutPageIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<PageLayout, int>(layout => layout.PageId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageSymbolColorDataId = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Page, int>(page => page.SymbolColorDataId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageSerializedSymbolPersonColors = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Page, string>(page => page.SerializedSymbolPersonColors));
        /// <summary>
        /// The Button columns include ElementReferenceId, which is how a button row is tied to an
        /// ElementReference row described further down.
        /// </summary>
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _buttonIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.Id));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _buttonUniqueIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Button, System.Guid>(button => button.UniqueId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _buttonElementReferenceIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.ElementReferenceId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _buttonLabelCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Button, string>(button => button.Label));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _buttonContentTypeCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Button, Snap.Core.Common.ButtonContentType>(button => button.ContentType));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _buttonPageSetImageIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.PageSetImageId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _buttonLibrarySymbolIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.LibrarySymbolId));
        /// <summary>
        /// ElementPlacement rows carry two link columns, one to an ElementReference and one to a
        /// PageLayout, plus the grid position where the element sits in that layout.
        /// </summary>
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _elementPlacementGridPositionCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<ElementPlacement, Snap.Core.Common.GridPosition>(placement => placement.GridPosition));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _elementPlacementElementReferenceIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<ElementPlacement, int>(placement => placement.ElementReferenceId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _elementPlacementPageLayoutIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<ElementPlacement, int>(placement => placement.PageLayoutId));
        /// <summary>
        /// PageSetData is the table that CompactDatabaseInTransaction prunes; Identifier is the
        /// value that PageSetImage and PageSetAudio pass to their base constructors.
        /// </summary>
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageSetDataIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<PageSetData, int>(data => data.Id));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageSetDataIdentifierCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<PageSetData, string>(data => data.Identifier));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _elementReferenceIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<ElementReference, int>(reference => reference.Id));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _elementReferencePageIdCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<ElementReference, int>(reference => reference.PageId));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _elementReferenceLanguageCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<ElementReference, string>(reference => reference.Language));
        private static readonly System.Lazy<Snap.Core.Common.TableColumn> _pageSetPropertiesLanguageCol = new System.Lazy<Snap.Core.Common.TableColumn>(() => Snap.Core.Common.TableColumn.Factory<PageSetProperties, string>(properties => properties.Language));

        /// <summary>
        /// These two read Value at type initialization, so both Lazy instances are built at once.
        /// They must stay below the Lazy fields they read, because static initializers in this file
        /// run in textual order and an unassigned Lazy would still be null, which would make type
        /// initialization fail.
        /// </summary>
        private static Snap.Core.Common.TableColumn PageSymbolColorDataId = _pageSymbolColorDataId.Value;
        private static Snap.Core.Common.TableColumn PageSerializedSymbolPersonColors = _pageSerializedSymbolPersonColors.Value;

        /// <summary>
        /// Each entry pairs a PageSet property with the PageSetButtonUsageTracker property of the
        /// same name, ShowButtonUsageCounts and ShowButtonModelingUsageCounts, to describe a
        /// one-way binding between the two types.
        /// </summary>
        private static readonly Snap.Core.Common.SimpleOneWayBindingDescription<PageSet, Snap.Core.EventTracking.PageSetButtonUsageTracker> ButtonUsageTrackerBindingDescription = new Snap.Core.Common.SimpleOneWayBindingDescription<PageSet, Snap.Core.EventTracking.PageSetButtonUsageTracker>
        {
            { ps => ps.ShowButtonUsageCounts, m => m.ShowButtonUsageCounts },
            { ps => ps.ShowButtonModelingUsageCounts, m => m.ShowButtonModelingUsageCounts }
        };

        /// <summary>
        /// This shared zero-length argument array is passed to Execute for statements that take no
        /// parameters, so no new array is allocated per call.
        /// </summary>
        private static readonly object[] EmptyArgs = new object[0];

        public static readonly int MaxPageNameLength = 100;

        /// <summary>
        /// This field is public and not readonly, so any code can reassign it. The value uses an
        /// underscore between language and region, so any string compared with it must use the same
        /// form.
        /// </summary>
        public static string NullLanguage = "en_US";

        /// <summary>
        /// The path is relative and uses forward slashes, so it must be combined with a base
        /// directory before use.
        /// </summary>
        public static readonly string AutoBackupDirectory = "AutoBackup/PageSets";

        /// <summary>
        /// System.Version compares each part as a number. Minor part 10 in "1.10" is greater than
        /// 9, so V1_10 sorts after V1_9, which would not hold if these were read as decimals.
        /// </summary>
        private static readonly System.Version V1_0 = new System.Version("1.0");
        private static readonly System.Version V1_1 = new System.Version("1.1");
        private static readonly System.Version V1_2 = new System.Version("1.2");
        private static readonly System.Version V1_3 = new System.Version("1.3");
        private static readonly System.Version V1_4 = new System.Version("1.4");
        private static readonly System.Version V1_5 = new System.Version("1.5");
        private static readonly System.Version V1_6 = new System.Version("1.6");
        private static readonly System.Version V1_7 = new System.Version("1.7");
        private static readonly System.Version V1_8 = new System.Version("1.8");
        private static readonly System.Version V1_9 = new System.Version("1.9");
        private static readonly System.Version V1_10 = new System.Version("1.10");
        private static readonly System.Version V1_11 = new System.Version("1.11");
        private static readonly System.Version V1_12 = new System.Version("1.12");
        private static readonly System.Version V1_13 = new System.Version("1.13");
        private static readonly System.Version V1_14 = new System.Version("1.14");
        private static readonly System.Version V2_0 = new System.Version("2.0");
        private static readonly System.Version V2_1 = new System.Version("2.1");
        private static readonly System.Version V2_2 = new System.Version("2.2");
        private static readonly System.Version V2_3 = new System.Version("2.3");
        private static readonly System.Version V3_0 = new System.Version("3.0");
        private static readonly System.Version V3_1 = new System.Version("3.1");
        private static readonly System.Version V3_2 = new System.Version("3.2");
        private static readonly System.Version V3_3 = new System.Version("3.3");
        private static readonly System.Version V3_4 = new System.Version("3.4");
        private static readonly System.Version V3_5 = new System.Version("3.5");
        private static readonly System.Version V3_6 = new System.Version("3.6");
        private static readonly System.Version V3_7 = new System.Version("3.7");
        private static readonly System.Version V3_8 = new System.Version("3.8");
        private static readonly System.Version V3_9 = new System.Version("3.9");
        private static readonly System.Version V4_0 = new System.Version("4.0");
        private static readonly System.Version V4_1 = new System.Version("4.1");
        private static readonly System.Version V4_2 = new System.Version("4.2");
        private static readonly System.Version V4_3 = new System.Version("4.3");
        private static readonly System.Version V4_4 = new System.Version("4.4");
        private static readonly System.Version V4_5 = new System.Version("4.5");
        private static readonly System.Version V4_6 = new System.Version("4.6");
        private static readonly System.Version V4_7 = new System.Version("4.7");
        private static readonly System.Version V4_8 = new System.Version("4.8");
        private static readonly System.Version V4_9 = new System.Version("4.9");
        private static readonly System.Version V4_10 = new System.Version("4.10");
        private static readonly System.Version V4_11 = new System.Version("4.11");
        private static readonly System.Version V4_12 = new System.Version("4.12");
        private static readonly System.Version V4_13 = new System.Version("4.13");
        private static readonly System.Version V4_14 = new System.Version("4.14");
        private static readonly System.Version V4_15 = new System.Version("4.15");
        private static readonly System.Version V4_16 = new System.Version("4.16");
        private static readonly System.Version V4_17 = new System.Version("4.17");
        private static readonly System.Version V4_18 = new System.Version("4.18");
        private static readonly System.Version V4_19 = new System.Version("4.19");
        /// <summary>
        /// This value is not a literal. It takes SnapVersions.PageSetSchemaVersion, so the last
        /// EmptyMigrator below ends at whatever that constant holds.
        /// </summary>
        private static readonly System.Version V4_20 = SnapVersions.PageSetSchemaVersion;

        /// <summary>
        /// The entries follow ascending version order. The EmptyMigrator entries name their from
        /// and to versions explicitly and fill the steps between the named migrators. For example,
        /// (V1_2, V1_3) sits between PageSetDbMigrator_1_2 and PageSetDbMigrator_1_4, and (V4_19,
        /// V4_20) closes the chain. A new schema step must be appended in its place in this order.
        /// </summary>
        private static readonly System.Collections.Generic.List<Migration.TransactMigratorBase> OrderedMigrators = new System.Collections.Generic.List<Migration.TransactMigratorBase>
        {
            new PageSet.PageSetDbMigrator_1_1(),
            new PageSet.PageSetDbMigrator_1_2(),
            new Migration.EmptyMigrator(V1_2, V1_3),
            new PageSet.PageSetDbMigrator_1_4(),
            new PageSet.PageSetDbMigrator_1_5(),
            new PageSet.PageSetDbMigrator_1_6(),
            new PageSet.PageSetDbMigrator_1_7(),
            new PageSet.PageSetDbMigrator_1_8(),
            new PageSet.PageSetDbMigrator_1_9(),
            new PageSet.PageSetDbMigrator_1_10(),
            new PageSet.PageSetDbMigrator_1_11(),
            new PageSet.PageSetDbMigrator_1_12(),
            new Migration.EmptyMigrator(V1_12, V1_13),
            new Migration.EmptyMigrator(V1_13, V1_14),
            new PageSet.PageSetDbMigrator_2_0(),
            new PageSet.PageSetDbMigrator_2_1(),
            new PageSet.PageSetDbMigrator_2_2(),
            new PageSet.PageSetDbMigrator_2_3(),
            new PageSet.PageSetDbMigrator_3_0(),
            new Migration.EmptyMigrator(V3_0, V3_1),
            new PageSet.PageSetDbMigrator_3_2(),
            new Migration.EmptyMigrator(V3_2, V3_3),
            new Migration.EmptyMigrator(V3_3, V3_4),
            new Migration.EmptyMigrator(V3_4, V3_5),
            new PageSet.PageSetDbMigrator_3_6(),
            new Migration.EmptyMigrator(V3_6, V3_7),
            new Migration.EmptyMigrator(V3_7, V3_8),
            new PageSet.PageSetDbMigrator_3_9(),
            new PageSet.PageSetDbMigrator_4_0(),
            new PageSet.PageSetDbMigrator_4_1(),
            new Migration.EmptyMigrator(V4_1, V4_2),
            new PageSet.PageSetDbMigrator_4_3(),
            new PageSet.PageSetDbMigrator_4_4(),
            new PageSet.PageSetDbMigrator_4_5(),
            new PageSet.PageSetDbMigrator_4_6(),
            new Migration.EmptyMigrator(V4_6, V4_7),
            new Migration.EmptyMigrator(V4_7, V4_8),
            new PageSet.PageSetDbMigrator_4_9(),
            new PageSet.PageSetDbMigrator_4_10(),
            new Migration.EmptyMigrator(V4_10, V4_11),
            new PageSet.PageSetDbMigrator_4_12(),
            new Migration.EmptyMigrator(V4_12, V4_13),
            new PageSet.PageSetDbMigrator_4_14(),
            new PageSet.PageSetDbMigrator_4_15(),
            new Migration.EmptyMigrator(V4_15, V4_16),
            new Migration.EmptyMigrator(V4_16, V4_17),
            new Migration.EmptyMigrator(V4_17, V4_18),
            new Migration.EmptyMigrator(V4_18, V4_19),
            new Migration.EmptyMigrator(V4_19, V4_20)
        };

        /// <summary>
        /// Unlike the Lazy fields above, these are built eagerly during type initialization. Some
        /// describe the same property as another field: Page.UniqueId appears as _pageUniqueIdCol,
        /// PageUniqueIdTblCol and PageUniqueIdTc. A change to how a property is mapped therefore
        /// has to be checked against every field that selects it.
        /// </summary>
        private static readonly Snap.Core.Common.TableColumn PageIdTblCol = Snap.Core.Common.TableColumn.Factory<Page, int>(page => page.Id);
        private static readonly Snap.Core.Common.TableColumn PageUniqueIdTblCol = Snap.Core.Common.TableColumn.Factory<Page, System.Guid>(page => page.UniqueId);
        private static readonly Snap.Core.Common.TableColumn PageTypeTblCol = Snap.Core.Common.TableColumn.Factory<Page, PageType>(page => page.PageType);
        /// <summary>
        /// The selected property is a nullable GridDimension, so the column's values may be null.
        /// </summary>
        private static readonly Snap.Core.Common.TableColumn PageGridDimensionTblCol = Snap.Core.Common.TableColumn.Factory<Page, Snap.Core.Common.GridDimension?>(page => page.GridDimension);
        private static readonly Snap.Core.Common.TableColumn PageLayoutIdTblCol = Snap.Core.Common.TableColumn.Factory<PageLayout, int>(pageLayout => pageLayout.Id);
        private static readonly Snap.Core.Common.TableColumn PageLayoutPageIdTblCol = Snap.Core.Common.TableColumn.Factory<PageLayout, int>(pageLayout => pageLayout.PageId);
        private static readonly Snap.Core.Common.TableColumn PageLayoutPageLayoutSettingTblCol = Snap.Core.Common.TableColumn.Factory<PageLayout, PageLayoutSetting>(pageLayout => pageLayout.PageLayoutSetting);
        /// <summary>
        /// From here on, Page, ButtonUsageBlock, VocabList and Whiteboard each get UniqueId,
        /// Timestamp and SyncHash columns. PageSetProperties gets only Timestamp and SyncHash.
        /// </summary>
        private static readonly Snap.Core.Common.TableColumn PageUniqueIdTc = Snap.Core.Common.TableColumn.Factory<Page, System.Guid>(page => page.UniqueId);
        private static readonly Snap.Core.Common.TableColumn PageTimestampTc = Snap.Core.Common.TableColumn.Factory<Page, System.DateTime>(page => page.Timestamp);
        private static readonly Snap.Core.Common.TableColumn PageSyncHashTc = Snap.Core.Common.TableColumn.Factory<Page, long>(page => page.SyncHash);
        private static readonly Snap.Core.Common.TableColumn PageTitleTc = Snap.Core.Common.TableColumn.Factory<Page, string>(page => page.Title);
        private static readonly Snap.Core.Common.TableColumn ButtonUsageBlockUniqueIdTc = Snap.Core.Common.TableColumn.Factory<ButtonUsageBlock, System.Guid>(block => block.UniqueId);
        private static readonly Snap.Core.Common.TableColumn ButtonUsageBlockTimestampTc = Snap.Core.Common.TableColumn.Factory<ButtonUsageBlock, System.DateTime>(block => block.Timestamp);
        private static readonly Snap.Core.Common.TableColumn ButtonUsageBlockSyncHashTc = Snap.Core.Common.TableColumn.Factory<ButtonUsageBlock, long>(block => block.SyncHash);
        private static readonly Snap.Core.Common.TableColumn ButtonUsageBlockStartTimeTc = Snap.Core.Common.TableColumn.Factory<ButtonUsageBlock, System.DateTime>(block => block.StartTime);
        private static readonly Snap.Core.Common.TableColumn VocabListUniqueIdTc = Snap.Core.Common.TableColumn.Factory<VocabList, System.Guid>(vocabList => vocabList.UniqueId);
        private static readonly Snap.Core.Common.TableColumn VocabListTimestampTc = Snap.Core.Common.TableColumn.Factory<VocabList, System.DateTime>(vocabList => vocabList.Timestamp);
        private static readonly Snap.Core.Common.TableColumn VocabListSyncHashTc = Snap.Core.Common.TableColumn.Factory<VocabList, long>(vocabList => vocabList.SyncHash);
        private static readonly Snap.Core.Common.TableColumn VocabListNameTc = Snap.Core.Common.TableColumn.Factory<VocabList, string>(vocabList => vocabList.Name);
        private static readonly Snap.Core.Common.TableColumn WhiteboardUniqueIdTc = Snap.Core.Common.TableColumn.Factory<Whiteboard, System.Guid>(whiteboard => whiteboard.UniqueId);
        private static readonly Snap.Core.Common.TableColumn WhiteboardTimestampTc = Snap.Core.Common.TableColumn.Factory<Whiteboard, System.DateTime>(whiteboard => whiteboard.Timestamp);
        private static readonly Snap.Core.Common.TableColumn WhiteboardSyncHashTc = Snap.Core.Common.TableColumn.Factory<Whiteboard, long>(whiteboard => whiteboard.SyncHash);
        private static readonly Snap.Core.Common.TableColumn PageSetPropertiesTimestampTc = Snap.Core.Common.TableColumn.Factory<PageSetProperties, System.DateTime>(psp => psp.Timestamp);
        private static readonly Snap.Core.Common.TableColumn PageSetPropertiesSyncHashTc = Snap.Core.Common.TableColumn.Factory<PageSetProperties, long>(psp => psp.SyncHash);

        /// <summary>
        /// SQLite refuses to run VACUUM inside an open transaction. That is why the deletes are
        /// wrapped in RunInTransaction and VACUUM runs only after that call has returned.
        /// </summary>
        private void CompactDatabase(SQLite.Net.SQLiteConnection db)
        {
            db.RunInTransaction(() =>
            {
                // This runs first inside the transaction, so the PageSetData cleanup and the
                // PageExtra delete are committed together.
                this.CompactDatabaseInTransaction(db);
                // This delete runs inside the transaction, before the VACUUM.
                db.Execute("DELETE FROM " + PageExtra.TableName, System.Array.Empty<object>());
            });
            // VACUUM rebuilds the database file so the space freed by the deletes above is given
            // back. It uses the shared EmptyArgs because the statement has no parameters.
            db.Execute("VACUUM", EmptyArgs);
        }

        /// <summary>
        /// Deletes the stored images and sounds that no saved holder points at any more, i.e. the
        /// PageSetData rows whose RefCount has dropped to 0 or below.
        /// </summary>
        private void CompactDatabaseInTransaction(SQLite.Net.SQLiteConnection db)
        {
            // The table and column names come from the RefCount property mapping rather than being
            // written out, so the SQL follows the entity definition if the mapping changes.
            var refCountColumn = Snap.Core.Common.TableColumn.Factory<PageSetData, int>(data => data.RefCount);
            // Only names from the mapping are joined into the SQL text, with no caller input. A
            // row with RefCount 1 is kept, while rows with 0 or -1 are deleted.
            db.Execute("DELETE FROM " + refCountColumn.TableName + " WHERE " + refCountColumn.ColumnName + " <= 0", EmptyArgs);
        }

        /// <summary>
        /// Wraps a PageSetData row as an image. The base image receives the row's Identifier and
        /// Data, and the row itself is kept for its Id.
        /// </summary>
        private class PageSetImage : Snap.Core.Common.BritezaImage, IPageSetImage, Snap.Core.Common.IBritezaImage, Snap.Core.Common.IBritezaData, IPageSetData
        {
            public PageSetData PageSetData { get; }

            /// <summary>
            /// Id is read from the row on every access rather than stored. It therefore reflects
            /// the row's current Id, including one assigned after this wrapper was created.
            /// </summary>
            public int Id => this.PageSetData.Id;

            public PageSetImage(PageSetData data) : base(data.Identifier, data.Data)
            {
                this.PageSetData = data;
            }

            /// <summary>
            /// The copy is built from DeepCopy of the PageSetData rather than from this image's
            /// base fields. Its Identifier and Data therefore come from the copied row through the
            /// constructor.
            /// </summary>
            public override Snap.Core.Common.IBritezaData DeepCopy()
            {
                return new PageSet.PageSetImage(Snap.Core.Common.BritezaDataExtensions.DeepCopy(this.PageSetData));
            }
        }

        /// <summary>
        /// This is the sound counterpart of PageSetImage: it wraps a PageSetData row and passes the
        /// row's Identifier and Data, plus the sound metadata, to the base class.
        /// </summary>
        private class PageSetAudio : Snap.Core.Common.BritezaSound, IPageSetAudio, Snap.Core.Common.IBritezaSound, Snap.Core.Common.IBritezaData, IPageSetData
        {
            public PageSetData PageSetData { get; }

            public int Id => this.PageSetData.Id;

            public PageSetAudio(PageSetData data, SoundMetadata metadata) : base(data.Identifier, data.Data, metadata)
            {
                this.PageSetData = data;
            }

            public override Snap.Core.Common.IBritezaData DeepCopy()
            {
                // The null-conditional call means a sound with null Metadata is copied with null
                // Metadata instead of throwing.
                return new PageSet.PageSetAudio(Snap.Core.Common.BritezaDataExtensions.DeepCopy(this.PageSetData), this.Metadata?.DeepCopy());
            }
        }

        private partial class ActiveLayoutUpdater : System.IDisposable
        {
            /// <summary>
            /// This field holds the owning page set, which is the source of every cached value and
            /// of the objects subscribed to in the constructor.
            /// </summary>
            private readonly PageSet _pageSet;

            /// <summary>
            /// The cached values are read from the page set's Active… properties in the
            /// constructor, before any subscription is made.
            /// </summary>
            private bool _cachedMessageBarVisible;
            private bool _cachedMessageWindowVisible;

            private PageLayoutSetting _cachedPageLayoutSetting;
            /// <summary>
            /// The two grid dimensions are not set in the constructor; the page set one starts as
            /// default(GridDimension) and the toolbar one, which may be unset, as null.
            /// </summary>
            private Snap.Core.Common.GridDimension _cachedPageSetGridDimension;
            private Snap.Core.Common.GridDimension? _cachedToolBarGridDimension;
            private Snap.Core.Common.ToolbarLocation _cachedToolbarLocation;
            /// <summary>
            /// This field holds the elements collection currently watched for changes, stored only
            /// through its change-notification interface.
            /// </summary>
            private System.Collections.Specialized.INotifyCollectionChanged _currentPageElementsCollectionChanged;
            /// <summary>
            /// Each of these handles represents one active subscription, and disposing a handle
            /// ends that subscription.
            /// </summary>
            private System.IDisposable _currentPageGridDimensionSubscription;
            private System.IDisposable _currentPageMessageBarVisibleSubscription;
            private System.IDisposable _currentPageSubscription;
            private System.IDisposable _pageSetSubscription;
            private System.IDisposable _userUseButtonNavigationSubscription;

            public ActiveLayoutUpdater(PageSet pageSet)
            {
                this._pageSet = pageSet;
                this._cachedPageLayoutSetting = this._pageSet.ActivePageLayoutSetting;
                this._cachedMessageBarVisible = this._pageSet.ActiveMessageBarVisible;
                this._cachedToolbarLocation = this._pageSet.ActiveToolBarLocation;
                this._cachedMessageWindowVisible = this._pageSet.ActiveMessageWindowVisible;
                // This call gives no property name, so the handler is attached to every
                // PropertyChanged raised by the page set.
                this._pageSetSubscription = Snap.Core.WeakSubscription.WeakSubscriptionExtensionMethods.SafeWeakSubscribe((object)this._pageSet, new System.EventHandler<System.ComponentModel.PropertyChangedEventArgs>(this.TryUpdateIfNecessary));
                // This call and the next give a property name and type, so they target
                // UseButtonNavigation on the user's settings and CurrentPage on the navigator.
                // _pageSet.User, User.Settings and Navigator must already be non-null when the
                // updater is constructed.
                this._userUseButtonNavigationSubscription = Snap.Core.WeakSubscription.WeakSubscriptionExtensionMethods.SafeWeakSubscribe<bool>((object)this._pageSet.User.Settings, "UseButtonNavigation", new System.EventHandler<System.ComponentModel.PropertyChangedEventArgs>(this.UpdateIfNecessary));
                this._currentPageSubscription = Snap.Core.WeakSubscription.WeakSubscriptionExtensionMethods.SafeWeakSubscribe<Page>((object)this._pageSet.Navigator, "CurrentPage", new System.EventHandler<System.ComponentModel.PropertyChangedEventArgs>(this.OnCurrentPageChanged));
                // OnCurrentPageChanged is called once directly because the CurrentPage
                // subscription above only reacts to later changes, not to the page that is current
                // at construction.
                this.OnCurrentPageChanged(false);
            }
        }
    }
}
