/*
 * Persists a whiteboard in its owning page set's SQLite database, together with a thumbnail image,
 * drawn doodle paths and placed images, and exposes it to sync through a Guid-based identifier and
 * a timestamp/hash pair. Save and Remove run through PerformSaveTransaction, which wraps the work
 * in one database transaction and then stamps fresh sync values on both the whiteboard and the
 * page set. Calls made while a transaction is already running reuse it through the
 * _inSaveTransaction flag. The child collections and thumbnail are loaded from the database
 * through the owning PageSet the first time they are read and are kept in memory afterwards.
 * DeepCopy builds a new whiteboard with copied children and thumbnail, and keeps the sync identity
 * only when the target is another page set.
 */
using SkiaSharp;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Sync;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Snap.Core.EntityModel
{
    public class Whiteboard : ISyncableItem, IPersistable, INotifyPropertyChanged
    {
        #region Data Members

        private int _id;
        private Guid _uniqueId;
        private int _thumbnailImageId;
        private DateTime _timestamp;
        private long _syncHash;

        /// <summary>
        /// True while PerformSaveTransaction is running, so that a nested call runs its work inside
        /// the outer transaction instead of opening a second one.
        /// </summary>
        private bool _inSaveTransaction;

        private IBritezaImage _thumbnailImage;
        private ObservableCollection<WhiteboardDoodlePath> _whiteboardDoodlePaths;
        private ObservableCollection<WhiteboardImage> _whiteboardImages;

        /// <summary>
        /// Every database access of this class goes through this owner, including lazy loading,
        /// saving, removing and sync updates.
        /// </summary>
        private PageSet _pageSetOwner;

        /// <summary>
        /// One-to-many queries that fetch the child rows belonging to a given whiteboard; used only
        /// by the lazy getters below.
        /// </summary>
        private static readonly OneToManyQuery<Whiteboard, WhiteboardImage> WhiteboardImagesQuery = new OneToManyQuery<Whiteboard, WhiteboardImage>(wb => wb.Images);
        private static readonly OneToManyQuery<Whiteboard, WhiteboardDoodlePath> WhiteboardDoodlePathsQuery = new OneToManyQuery<Whiteboard, WhiteboardDoodlePath>(wb => wb.DoodlePaths);

        private static readonly TableColumn TimestampTableColumn = TableColumn.Factory<Whiteboard, DateTime>(whiteboard => whiteboard.Timestamp);
        private static readonly TableColumn SyncHashTableColumn = TableColumn.Factory<Whiteboard, long>(whiteboard => whiteboard.SyncHash);
        private static readonly TableColumn IdTableColumn = TableColumn.Factory<Whiteboard, int>(whiteboard => whiteboard.Id);
        /// <summary>
        /// Built once from the mapped column names. The three placeholders are bound by position in
        /// UpdateSyncValue, as 1 for the timestamp, 2 for the hash and 3 for the Id, so their order
        /// here must match those bind calls.
        /// </summary>
        private static readonly string UpdateSyncValueQuery = $"UPDATE {TimestampTableColumn.TableName} SET {TimestampTableColumn} = ?, {SyncHashTableColumn} = ? WHERE {IdTableColumn} = ?";

        #endregion

        #region Public Properties

        /// <summary>
        /// The unique identifier for the Whiteboard.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id
        {
            get
            {
                return _id;
            }
            private set
            {
                if (_id == value) return;

                _id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An auto-generated Guid used to uniquely identify whiteboards between different page sets.
        /// </summary>
        [Indexed(Unique = true), NotNull]
        public Guid UniqueId
        {
            get
            {
                return _uniqueId;
            }
            private set
            {
                if (_uniqueId == value) return;
                _uniqueId = value;
                // SyncIdentifier is derived from UniqueId, so listeners are told that it changed
                // as well.
                OnPropertyChanged(nameof(SyncIdentifier));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The SQLite foreign key for the ThumbnailImage.
        /// </summary>
        public int ThumbnailImageId
        {
            get
            {
                return _thumbnailImageId;
            }
            private set
            {
                if (_thumbnailImageId == value) return;

                _thumbnailImageId = value;
                // The ThumbnailImage getter resolves the image from this id when nothing is
                // cached, so its listeners are notified too.
                OnPropertyChanged(nameof(ThumbnailImage));
                OnPropertyChanged();
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return _timestamp;
            }
            private set
            {
                if (_timestamp == value) return;
                _timestamp = value;
                // SyncValue is composed from Timestamp and SyncHash, so a change to either one
                // also changes SyncValue.
                OnPropertyChanged(nameof(SyncValue));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An integer hash of the <see cref="Snap.Core.EntityModel.Whiteboard"/>.
        /// </summary>
        public long SyncHash
        {
            get
            {
                return _syncHash;
            }
            private set
            {
                if (_syncHash == value) return;
                _syncHash = value;
                OnPropertyChanged(nameof(SyncValue));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The list of WhiteboardImages containing images and their attributes.
        /// </summary>
        [OneToMany]
        public ObservableCollection<WhiteboardImage> Images
        {
            get
            {
                // Reading Images may query the database on first access; see GetWhiteboardImages.
                return GetWhiteboardImages();
            }
            private set
            {
                // The comparison reads the getter, so setting the property can itself trigger the
                // lazy load before the new collection replaces it.
                if (Equals(Images, value)) return;

                SetWhiteboardImages(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The list of WhiteboardDoodlePaths containing drawings and their attributes.
        /// </summary>
        [OneToMany]
        public ObservableCollection<WhiteboardDoodlePath> DoodlePaths
        {
            get
            {
                return GetWhiteboardDoodlePaths();
            }
            private set
            {
                if (Equals(DoodlePaths, value)) return;

                SetWhiteboardDoodlePaths(value);
                OnPropertyChanged();
            }
        }

        #endregion

        #region IPersistable Interface

        public bool Save(bool bSaveChildren = true)
        {
            return PerformSaveTransaction(() => DoSave(bSaveChildren));
        }

        public bool Remove()
        {
            if (Id == 0)
            {
                return true;
            }

            // A whiteboard without a row returns immediately, without opening a transaction or
            // writing any sync data.
            return PerformSaveTransaction(DoRemove);
        }

        /// <summary>
        /// Performs the save transaction for the whiteboard.
        /// </summary>
        /// <param name="saveTransaction">The transaction to run in between set sync values.</param>
        /// <returns>True if the save is successful, else false.</returns>
        public bool PerformSaveTransaction(Func<bool> saveTransaction)
        {
            // In the nested case the work runs directly, with no sync stamping; the outermost call
            // does that stamping once.
            if (_inSaveTransaction)
            {
                return saveTransaction.Invoke();
            }

            _inSaveTransaction = true;
            try
            {
                _pageSetOwner.Execute(db =>
                {
                    db.RunInTransaction(() =>
                    {
                        // Sync values are written when the whiteboard had a row before the work or
                        // has one after it. A removal therefore still records sync, because Id
                        // goes from nonzero to 0 and UpdateSyncValue then marks it deleted.
                        var saved = Id != 0;
                        if (!saveTransaction.Invoke())
                        {
                            // The exception makes RunInTransaction roll back every write made in
                            // the block. It propagates out of this method, so a failed save
                            // reaches callers as an exception rather than as a false result.
                            throw new Exception("Saving whiteboard failed.");
                        }

                        var savedAfter = Id != 0;
                        if (saved || savedAfter)
                        {
                            // Each call reads DateTime.UtcNow separately, so the whiteboard and
                            // page set timestamps can differ by a few ticks.
                            UpdateSyncValue(new SyncValue(DateTime.UtcNow));
                            _pageSetOwner.UpdateSyncValue(new SyncValue(DateTime.UtcNow));
                        }
                    });
                });
            }
            finally
            {
                // The flag is cleared even when the transaction throws, so a later Save can open a
                // new transaction.
                _inSaveTransaction = false;
            }
            return true;
        }

        /// <summary>
        /// Internal save whiteboard logic performed by the PerformSaveTransaction() function.
        /// </summary>
        /// <param name="bSaveChildren">Flag to control transitive operation.</param>
        /// <returns>True when successful, else false.</returns>
        private bool DoSave(bool bSaveChildren = true)
        {
            var pageSet = _pageSetOwner;

            // The thumbnail is saved first, so that ThumbnailImageId holds the stored image's id
            // before the whiteboard row is inserted or updated. The image returned by SaveImage
            // replaces the cached one.
            if (_thumbnailImage != null)
            {
                var savedImage = pageSet .SaveImage(_thumbnailImage);
                if (savedImage == null)
                {
                    return false;
                }

                _thumbnailImage = savedImage;
                ThumbnailImageId = savedImage.Id;
            }

            if (pageSet == null)
            {
                return true;
            }

            // Synchronous for stability
            if (Id == 0)
            {
                // Insert fills in the AutoIncrement Id, which the children and the sync update
                // rely on afterwards.
                if (pageSet.Execute(db => db.Insert(this) == 0))
                {
                    return false;
                }
            }
            else
            {
                if (pageSet.Execute(db => db.Update(this) == 0))
                {
                    return false;
                }
            }

            // Children are saved only after the whiteboard row is written. The first child that
            // fails stops the loop and returns false, which makes PerformSaveTransaction throw and
            // roll back the whole save.
            if (bSaveChildren)
            {
                foreach (var whiteboardDoodlePath in DoodlePaths)
                {
                    if (!whiteboardDoodlePath.Save(true))
                    {
                        return false;
                    }
                }

                foreach (var whiteboardImage in Images)
                {
                    if (!whiteboardImage.Save(true))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Internal remove whiteboard logic performed by the PerformSaveTransaction() function.
        /// </summary>
        private bool DoRemove()
        {
            // Any stops at the first child whose Remove fails. The children removed before it are
            // restored only by the transaction rollback that the false result triggers.
            if (DoodlePaths.Any(doodlePath => !doodlePath.Remove()))
            {
                return false;
            }

            if (Images.Any(image => !image.Remove()))
            {
                return false;
            }

            //This MUST be done here because we need the images already removed to be certain of the database deletion order.
            if (Id != 0)
            {
                // Synchronous for stability
                if (_pageSetOwner.Execute(db => db.Delete(this) == 0))
                {
                    return false;
                }
            }

            // Id is set to 0 before the thumbnail is handled. PerformSaveTransaction and
            // UpdateSyncValue read this to record the whiteboard as deleted.
            Id = 0;
            // The ThumbnailImage getter may load the image from the page set by its id if it is
            // not cached yet.
            if (ThumbnailImageId != 0 && !_pageSetOwner.RemoveImage(ThumbnailImage))
            {
                return false;
            }
            ThumbnailImageId = 0;

            return true;
        }

        #endregion

        #region Constructors
        public Whiteboard()
        { }

        /// <summary>
        /// The PageSet that containts the Whiteboard.
        /// </summary>
        [Ignore]
        public PageSet PageSet
        {
            get
            {
                return _pageSetOwner;
            }
            set
            {
                // Images, DoodlePaths and ThumbnailImage are served through the owner, so their
                // listeners are notified. Collections and a thumbnail that were already loaded
                // stay cached.
                if (Equals(_pageSetOwner, value)) return;

                _pageSetOwner = value;
                OnPropertyChanged(nameof(Images));
                OnPropertyChanged(nameof(DoodlePaths));
                OnPropertyChanged(nameof(ThumbnailImage));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The thumbnail image for the Whiteboard.
        /// </summary>
        [Ignore]
        public IBritezaImage ThumbnailImage
        {
            get
            {
                // The first read with an owner loads the image by ThumbnailImageId and caches it.
                // With no owner the result is null and nothing is cached, so a later read tries
                // again.
                return _thumbnailImage ?? (_thumbnailImage = _pageSetOwner?.GetImage(ThumbnailImageId, 0));
            }
            set
            {
                if (Equals(_thumbnailImage, value)) return;

                ThumbnailImageId = 0; //We want to create a copy in the database of the new image on save.
                _thumbnailImage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Creates a new Whiteboard for the given PageSetDb.
        /// </summary>
        /// <returns>The new Whiteboard.</returns>
        public static Whiteboard Factory(PageSet pageSetOwner)
        {
            // A new Guid gives each fresh whiteboard its own sync identity. PageSet is assigned
            // through its property, which raises the related notifications.
            return new Whiteboard()
            {
                UniqueId = Guid.NewGuid(),
                PageSet = pageSetOwner
            };
        }

        /// <summary>
        /// Creates a new WhiteboardDoodlePath and adds it to the whiteboard.
        /// </summary>
        /// <param name="path">The doodle drawing path.</param>
        /// <param name="paint">The paint information for the path.</param>
        public WhiteboardDoodlePath FactoryDoodlePath(SKPath path, SnapPaint paint)
        {
            var whiteboardDoodlePath = WhiteboardDoodlePath.Factory(path, paint);
            // The child gets its back-reference to this whiteboard before it joins the collection.
            whiteboardDoodlePath.__InternalSetWhiteboard(this);
            // Adds through DoodlePaths, which loads the collection first if needed.
            DoodlePaths.Add(whiteboardDoodlePath);
            return whiteboardDoodlePath;
        }

        /// <summary>
        /// Creates a new WhiteboardImage and adds it to the whiteboard.
        /// </summary>
        /// <param name="image">The image object to draw.</param>
        public WhiteboardImage FactoryImage(IBritezaImage image)
        {
            var newWhiteboardImage = WhiteboardImage.Factory(image);
            newWhiteboardImage.__InternalSetWhiteboard(this);
            // Same as for doodle paths: Images loads the collection first if needed.
            Images.Add(newWhiteboardImage);
            return newWhiteboardImage;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Create a deep copy of this object without accessing any attributes. Also copies all children.
        /// </summary>
        /// <param name="toPageSet">The page set to copy to. If null, will copy to current pageset.</param>
        /// <returns>A copy of the this object.</returns>
        public Whiteboard DeepCopy(PageSet toPageSet = null)
        {
            var whiteboardCopy = Factory(toPageSet ?? _pageSetOwner);
            if (whiteboardCopy == null) return null;

            // A copy into a different page set keeps UniqueId and SyncValue, so it stands for the
            // same sync item there. A copy within the same page set keeps the new Guid from
            // Factory and the default sync value.
            if (!ReferenceEquals(whiteboardCopy.PageSet, _pageSetOwner))
            {
                whiteboardCopy.UniqueId = UniqueId;
                whiteboardCopy.SyncValue = SyncValue;
            }

            // The children are deep-copied one by one and re-pointed at the copy. The keys, owner
            // and sync fields are excluded, so the copy keeps what Factory and the block above
            // assigned.
            CopyMonitor.PerformCopy(this, whiteboardCopy, context =>
            {
                //Copy children
                var images = new ObservableCollection<WhiteboardImage>();
                foreach (var whiteboardImage in Images)
                {
                    var whiteboardImageCopy = whiteboardImage.DeepCopy();
                    whiteboardImageCopy.__InternalSetWhiteboard(whiteboardCopy);
                    images.Add(whiteboardImageCopy);
                }
                context.Set(nameof(Images), images);

                var doodlePaths = new ObservableCollection<WhiteboardDoodlePath>();
                foreach (var doodlePath in DoodlePaths)
                {
                    var doodlePathCopy = doodlePath.DeepCopy();
                    doodlePathCopy.__InternalSetWhiteboard(whiteboardCopy);
                    doodlePaths.Add(doodlePathCopy);
                }
                context.Set(nameof(DoodlePaths), doodlePaths);

                // The thumbnail is deep-copied as well, or set to null when the source has none.
                context.Set(nameof(ThumbnailImage), ThumbnailImage?.DeepCopy());

                //Don't copy what is set in the copy constructor
                context.DontCopy(nameof(Id));
                context.DontCopy(nameof(UniqueId));
                context.DontCopy(nameof(ThumbnailImageId));
                context.DontCopy(nameof(PageSet));

                context.DontCopy(nameof(Timestamp));
                context.DontCopy(nameof(SyncHash));
                context.DontCopy(nameof(SyncValue));
            });
            return whiteboardCopy;
        }

        /// <summary>
        /// Assigns the owner through the PageSet property, so the same change notifications fire.
        /// </summary>
        public void __InternalSetPageSet(PageSet pageSet)
        {
            PageSet = pageSet;
        }
        #endregion

        #region SQLNet Backing Members
        private ObservableCollection<WhiteboardImage> GetWhiteboardImages()
        {
            if (_whiteboardImages != null)
            {
                return _whiteboardImages;
            }

            // Synchronous for stability
            var images = _pageSetOwner.Execute(db => WhiteboardImagesQuery.Execute(db, this));

            // A null query result becomes an empty collection. The getter therefore never returns
            // null, and the database is queried at most once, even when it finds no rows.
            return images != null
                ? (_whiteboardImages = new ObservableCollection<WhiteboardImage>(images))
                : (_whiteboardImages = new ObservableCollection<WhiteboardImage>());
        }

        private void SetWhiteboardImages(ObservableCollection<WhiteboardImage> whiteboardImages)
        {
            _whiteboardImages = whiteboardImages;
        }

        private ObservableCollection<WhiteboardDoodlePath> GetWhiteboardDoodlePaths()
        {
            if (_whiteboardDoodlePaths != null)
            {
                return _whiteboardDoodlePaths;
            }

            // Synchronous for stability
            var paths = _pageSetOwner.Execute(db => WhiteboardDoodlePathsQuery.Execute(db, this));

            // Same rule as for images: null becomes an empty cached collection, so later reads do
            // not query again.
            return paths != null
                ? (_whiteboardDoodlePaths = new ObservableCollection<WhiteboardDoodlePath>(paths))
                : (_whiteboardDoodlePaths = new ObservableCollection<WhiteboardDoodlePath>());
        }

        private void SetWhiteboardDoodlePaths(ObservableCollection<WhiteboardDoodlePath> whiteboardDoodlePaths)
        {
            _whiteboardDoodlePaths = whiteboardDoodlePaths;
        }
        #endregion

        #region ISyncableItem

        [Ignore]
        public SyncIdentifier SyncIdentifier { get { return new SyncIdentifier(SyncableItemType.Whiteboard.ToString(), UniqueId.ToString()); } }

        [Ignore]
        public SyncValue SyncValue
        {
            get
            {
                return new SyncValue(Timestamp, SyncHash);
            }
            private set
            {
                // Assigning an equal value changes nothing and raises no notification.
                if (SyncValue.Equals(value)) return;

                // SyncValue carries the timestamp as ticks, which are turned back into a UTC
                // DateTime here.
                Timestamp = new DateTime(value.Timestamp, DateTimeKind.Utc);
                SyncHash = value.SyncHash;
                OnPropertyChanged();
            }
        }

        public void UpdateSyncValue(SyncValue syncValue)
        {
            SyncValue = syncValue;

            // Updated to perform update in current transaction (UpdateInFolder() has ExecuteInDeferredTransaction() that's will timeout)
            bool deleted = Id == 0;
            _pageSetOwner.Execute(db =>
            {
                if (!deleted)
                {
                    // The update runs on the connection directly through a prepared statement. If
                    // preparing yields null, the row is left unchanged, but the sync record below
                    // is still written.
                    var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, UpdateSyncValueQuery);
                    if (stmt != null)
                    {
                        db.Platform.SQLiteApi.BindInt64(stmt, 1, SyncValue.Timestamp);
                        db.Platform.SQLiteApi.BindInt64(stmt, 2, SyncValue.SyncHash);
                        db.Platform.SQLiteApi.BindInt(stmt, 3, Id);

                        db.Platform.SQLiteApi.Step(stmt);
                        db.Platform.SQLiteApi.Finalize(stmt);
                    }
                }

                // The sync record is written inside the same Execute call, so it shares the
                // caller's transaction.
                SyncData.Update(db, SyncData.Factory(this, deleted), true);
            });
        }

        #endregion ISyncableItem

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }


        #endregion INotifyPropertyChanged
    }
}
