/*
 * Describes one page set stored as a SQLite file, built from the single row of its
 * PageSetProperties table. The public constructor reads that row through
 * FactoryPageSetDescriptorProperties, trying a read-only connection first and a read-write one
 * second. If both fail it still returns a descriptor carrying only the file path. The static
 * InitializePageSetCopy and AssignNewPageSetId rewrite the stored row. InitializePageSetCopy does
 * so through UpdatePageSetProperties, which writes the row, relinks page references using the
 * returned old-to-new id map, and refreshes the cached properties. Equality and hashing use only
 * UniqueId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using PropertyChanged;
using SQLite.Net;
using SQLite.Net.Interop;
using SQLiteNetExtensions.Extensions;
using Briteza.Access;
using Briteza.Device;
using Briteza.SymbolColoring.Interfaces;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.Services.Impl
{
	/// <summary>
	/// The PropertyChanged weaver adds change notification. The private setters refreshed in
	/// UpdatePageSetProperties therefore notify listeners.
	/// </summary>
	[AddINotifyPropertyChangedInterface]
    public class LocalPageSetDescriptor : IPageSetDescriptor, IEquatable<IPageSetDescriptor>
    {
        public const int MaxDescriptionLength = 1_000;

        #region Public Properties

        public string ContentIdentifier { get; }

        public Version ContentVersion { get; }

        public string FriendlyName { get; private set; }

        public string Description { get; private set; }

        public string FilePath { get; }

        public IEnumerable<GridDimensionInfo> PreferredGridDimensions { get; }

        public GridDimension GridDimension { get; private set; }

        public Guid UniqueId { get; private set; }

        public Version SchemaVersion { get; }

        public string IsoLanguageCode { get; }

        public DateTime TimestampUtc { get; }
        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// FactoryPageSetDescriptorProperties never returns null, so the private constructor always
        /// receives an object, even for an unreadable file.
        /// </summary>
        public LocalPageSetDescriptor(string dbFileName) : this(FactoryPageSetDescriptorProperties(dbFileName)) { }

        public LocalPageSetDescriptor(string dbFileName, PageSetProperties properties)
        {
            // When either argument is null the constructor returns at once. Every property then
            // keeps its default: null strings and versions, Guid.Empty, and a null FilePath.
            if (dbFileName == null || properties == null)
                return;

            // Version.TryParse sets the out value to null when the text is null or malformed, so
            // ContentVersion and SchemaVersion may be null.
            Version.TryParse(properties.ContentVersion, out var contentVersion);
            Version.TryParse(properties.SchemaVersion, out var schemaVersion);
            ContentIdentifier = properties.ContentIdentifier;
            ContentVersion = contentVersion;
            FriendlyName = properties.FriendlyName;
            Description = properties.Description;
            FilePath = dbFileName;
            PreferredGridDimensions = properties.PreferredGridDimensions;
            GridDimension = properties.GridDimension;
            UniqueId = properties.UniqueId;
            SchemaVersion = schemaVersion;
            // A missing language is stored as PageSet.NullLanguage rather than null, so
            // IsoLanguageCode is non-null whenever this constructor runs past its guard.
            IsoLanguageCode = properties.Language ?? PageSet.NullLanguage;
            TimestampUtc = properties.Timestamp;
        }

        private LocalPageSetDescriptor(PageSetDescriptorProperties properties)
        {
            Version.TryParse(properties.ContentVersion, out var contentVersion);
            Version.TryParse(properties.SchemaVersion, out var schemaVersion);
            ContentIdentifier = properties.ContentIdentifier;
            ContentVersion = contentVersion;
            FriendlyName = properties.FriendlyName;
            Description = properties.Description;
            FilePath = properties.FilePath;
            // The stored text is a ';'-separated list with empty pieces dropped; for example
            // "A;;B;" yields two entries, each parsed by new GridDimension(string). Select is
            // lazy, so that parsing runs each time the sequence is enumerated. A null column gives
            // an empty list.
            PreferredGridDimensions =
                properties.SerializedPreferredGridDimensions
                    ?.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries)
                    .Select(value => new GridDimensionInfo(new GridDimension(value)))
                ?? new List<GridDimensionInfo>();
            GridDimension = properties.GridDimension;
            UniqueId = properties.UniqueId;
            SchemaVersion = schemaVersion;
            IsoLanguageCode = properties.Language ?? PageSet.NullLanguage;
            TimestampUtc = properties.Timestamp;
        }
        #endregion Public Constructors

        #region Private Properties

        private static ILogger Logger => _logger.Value;

        /// <summary>
        /// Receives the query columns by matching property names. FilePath is not a column; it is
        /// filled in from the file name afterwards.
        /// </summary>
        private class PageSetDescriptorProperties
        {
            public string ContentVersion { get; set; }

            public string SchemaVersion { get; set; }

            public string ContentIdentifier { get; set; }

            public string FriendlyName { get; set; }

            public string Description { get; set; }

            public string FilePath { get; set; }

            public string SerializedPreferredGridDimensions { get; set; }

            public GridDimension GridDimension { get; set; }

            public Guid UniqueId { get; set; }

            public string Language { get; set; }

            public DateTime Timestamp { get; set; }
        }

        private static ISQLitePlatform SqlitePlatform => _sqlitePlatform.Value;

        private static TableColumn PspUniqueId => _pspUniqueId.Value;

        private static TableColumn PspGridDimension => _pspGridDimension.Value;

        private static TableColumn PspPreferNavigationButtons => _pspPreferNavigationButtons.Value;
        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Null or blank fields mean "keep the stored value", as applied in
        /// SetNewPageSetProperties. Id is always written.
        /// </summary>
        public struct PageSetCopyInfo
        {
            public PageSetCopyInfo(Guid id, string title, string description, GridDimension? gridDimension,
                bool? preferNavigationButtons)
            {
                Id = id;
                Title = title;
                Description = description;
                GridDimension = gridDimension;
                PreferNavigationButtons = preferNavigationButtons;
            }

            public Guid Id { get; }

            public string Title { get; }

            public string Description { get; }

            public GridDimension? GridDimension { get; }

            public bool? PreferNavigationButtons { get; }
        }

        public struct PageSetSetupInfo
        {
            public PageSetSetupInfo(Briteza.Device.OperatingSystem operatingSystem, AccessMethodType accessMethodType,
                ISymbolPersonColors personColors)
            {
                OperatingSystem = operatingSystem;
                AccessMethodType = accessMethodType;
                PersonColors = personColors;
            }

            /// <summary>
            /// Fills the operating system from the IDevice resolved through CoreIoc, so it needs
            /// that registration to exist at call time.
            /// </summary>
            public PageSetSetupInfo(AccessMethodType accessMethodType, ISymbolPersonColors personColors) :
                this(CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem, accessMethodType, personColors)
            {
                
            }

            public Briteza.Device.OperatingSystem OperatingSystem { get; }

            public AccessMethodType AccessMethodType { get; }
            
            public ISymbolPersonColors PersonColors { get; }
        }

        public bool Equals(IPageSetDescriptor other)
        {
            // Only the id is compared, so two descriptors for different files that hold the same
            // UniqueId are equal.
            return other != null && UniqueId == other.UniqueId;
        }

        public static LocalPageSetDescriptor InitializePageSetCopy(string newFilePath, IUser user, PageSetCopyInfo pageSetCopyInfo, PageSetSetupInfo? pageSetSetupInfo = null)
        {
            // The file at newFilePath must already exist. The descriptor is read first, the
            // database is migrated before any properties are written, and then the new properties
            // are applied, which also refreshes this same instance's cached values.
            var values = new LocalPageSetDescriptor(newFilePath);
            PageSet.MigrateDbIfNecessary(values, user);
            values.SetNewPageSetProperties(pageSetCopyInfo, pageSetSetupInfo);
            return values;
        }

        public static LocalPageSetDescriptor AssignNewPageSetId(IPageSetDescriptor descriptor)
        {
            using (var db = new SQLiteConnection(
                SqlitePlatform,
                descriptor.FilePath,
                SQLiteOpenFlags.ReadWrite))
            {
                // The file must contain a PageSetProperties row, because TryGetPageSetProperties
                // returns null on a SQLite error.
                var properties = TryGetPageSetProperties(db);
                var id = Guid.NewGuid();
                properties.__InternalSetUniqueId(id);
                db.Update(properties);
                // Only computes a path named after the new id in the same directory; the file
                // itself is not moved here. The returned descriptor reads its values from the
                // updated row, not from the file.
                return new LocalPageSetDescriptor(Path.Combine(
                    Path.GetDirectoryName(descriptor.FilePath), id + LocalUserService.PageSetFileExtension), properties);
            }
        }

        public override bool Equals(object obj)
        {
            // Any object that isn't an IPageSetDescriptor is unequal; otherwise the comparison
            // falls through to the UniqueId check.
            if (!(obj is IPageSetDescriptor other))
                return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same single field that Equals compares, which keeps the two consistent.
            return UniqueId.GetHashCode();
        }
        #endregion Public Methods

        #region Private Methods

        // ReSharper disable once SuggestBaseTypeForParameter
        private void SetNewPageSetProperties(PageSetCopyInfo pageSetCopyInfo, PageSetSetupInfo? pageSetSetupInfo)
        {
            UpdatePageSetProperties(properties =>
            {
                // The id is always replaced. Title and description change only when non-blank, and
                // the grid dimension only when given.
                properties.__InternalSetUniqueId(pageSetCopyInfo.Id);
                if (!string.IsNullOrWhiteSpace(pageSetCopyInfo.Title))
                    properties.FriendlyName = pageSetCopyInfo.Title;
                if (!string.IsNullOrWhiteSpace(pageSetCopyInfo.Description))
                    properties.Description = pageSetCopyInfo.Description;
                if (pageSetCopyInfo.GridDimension.HasValue)
                    properties.GridDimension = pageSetCopyInfo.GridDimension.Value;
                // Without swipe capability, buttons are forced on whatever the copy asks. With
                // swipe capability, the copy's preference is used only if nothing is stored. For
                // example, stored null with copy false becomes false, while stored true with copy
                // false stays true.
                if (!properties.HasSwipeNavigationCapability)
                    properties.PreferNavigationButtons = true;
                else if (pageSetCopyInfo.PreferNavigationButtons.HasValue)
                    if (!properties.PreferNavigationButtons.HasValue)
                        properties.PreferNavigationButtons = pageSetCopyInfo.PreferNavigationButtons;
                // Without setup info, no pages are reconfigured, so an empty map is returned and
                // UpdateLinks has nothing to remap.
                if (!pageSetSetupInfo.HasValue)
                    return new Dictionary<Guid, Guid>();
                if (pageSetSetupInfo.Value.PersonColors.IsValid())
                    properties.SymbolPersonColors = pageSetSetupInfo.Value.PersonColors;
                // Returns the map of old page ids to the new ids given to preconfigured pages; a
                // null result becomes an empty map.
                return properties.UpdatePreConfiguredPages(
                    pageSetSetupInfo.Value.OperatingSystem,
                    pageSetSetupInfo.Value.AccessMethodType) ?? new Dictionary<Guid, Guid>();
            });
        }

        private void UpdatePageSetProperties(
            Func<PageSetProperties, Dictionary<Guid, Guid>> updater)
        {
            using (var db = new SQLiteConnection(SqlitePlatform, FilePath, SQLiteOpenFlags.ReadWrite))
            {
                // Order matters: the updater edits the loaded row, the row is written back, and
                // only then are page links remapped in the same connection.
                var properties = TryGetPageSetProperties(db);
                var oldToNewIdMap = updater(properties);
                db.Update(properties);

                // Update Uid of all pages that have been assigned a brand new Uid
                // so that they can still be correctly linked.
                ButtonPageLink.UpdateLinks(db, oldToNewIdMap);
                // Copies the written values back onto this instance so it matches the file without
                // being read again.
                UniqueId = properties.UniqueId;
                FriendlyName = properties.FriendlyName;
                Description = properties.Description;
                GridDimension = properties.GridDimension;
            }
        }
        #endregion Private Methods

        #region Private Methods

        private static readonly Lazy<ILogger> _logger = new Lazy<ILogger>(() => CoreIoc.Provider.Resolve<ILogger<LocalPageSetDescriptor>>());

        private static PageSetProperties TryGetPageSetProperties(SQLiteConnection db)
        {
            try
            {
                // First throws InvalidOperationException on an empty table, and this catch doesn't
                // handle that. Only SQLite errors become a logged null.
                return db.Table<PageSetProperties>().First();
            }
            catch (SQLiteException exception)
            {
                Logger.LogError(exception, "Failed to query page set properties");
                return null;
            }
        }

        private static readonly Lazy<ISQLitePlatform> _sqlitePlatform = new Lazy<ISQLitePlatform>(() => CoreIoc.Provider.Resolve<ISQLitePlatform>());

        // These use Lazy so as to not be created during the initialization.
        private static readonly Lazy<TableColumn> _pspUniqueId = new Lazy<TableColumn>(() => TableColumn.Factory<PageSetProperties, Guid>(props => props.UniqueId));

        private static readonly Lazy<TableColumn> _pspGridDimension = new Lazy<TableColumn>(() => TableColumn.Factory<PageSetProperties, GridDimension>(props => props.GridDimension));

        private static readonly Lazy<TableColumn> _pspPreferNavigationButtons = new Lazy<TableColumn>(() => TableColumn.Factory<PageSetProperties, bool?>(props => props.PreferNavigationButtons));

        /// <summary>
        /// The returned object always has FilePath set. Every other field is default when both
        /// connection attempts fail.
        /// </summary>
        private static PageSetDescriptorProperties FactoryPageSetDescriptorProperties(string dbFile)
        {
            var query =
                new[]
                {
                    "SELECT",
                    "ContentVersion,",
                    "SchemaVersion,",
                    "ContentIdentifier,",
                    "FriendlyName,",
                    "Description,",
                    "SerializedPreferredGridDimensions,",
                    "GridDimension,",
                    "UniqueId,",
                    "Language,",
                    "Timestamp",
                    "FROM PageSetProperties"
                }.Combine("\n");

            PageSetDescriptorProperties DoQuery(SQLiteConnection connection)
            {
                try
                {
                    // SQLite.Net maps the selected columns onto same-named properties. Only the
                    // first row is used.
                    var properties = connection.Query<PageSetDescriptorProperties>(query)
                        .First();
                    properties.FilePath = dbFile;
                    return properties;
                }
                catch (Exception exception)
                {
                    // Any failure, not just a SQLite one, is logged at debug level and reported as
                    // null, which triggers the read-write retry.
                    Logger.LogDebug(exception, "Failed to retrieve PageSetDescriptorProperties.");
                    return null;
                }
            }

            PageSetDescriptorProperties properties;
            using (var db = new SQLiteConnection(SqlitePlatform, dbFile, SQLiteOpenFlags.ReadOnly))
                properties = DoQuery(db);
            if (properties == null)
            {
                Logger.LogInformation("Will attempt to retieve PageSetDescriptorProperties with ReadWrite");
                // If this fails we may be dealing with a page set created on another platform that does not support ReadOnly with SQLite.Net
                using (var db = new SQLiteConnection(SqlitePlatform, dbFile, SQLiteOpenFlags.ReadWrite))
                    properties = DoQuery(db);
            }
            // The fallback gives the constructor a usable FilePath while leaving versions null and
            // UniqueId empty.
            return properties ?? new PageSetDescriptorProperties
            {
                FilePath = dbFile
            };
        }
        #endregion Private Methods
    }
}
