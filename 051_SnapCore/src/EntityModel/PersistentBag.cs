/*
 * Stores objects of a reference type T as JSON text in a SQLite table, one row per item, in the
 * database file given to the constructor. Each item is wrapped in the nested BagItem row class.
 * Its Content property serializes the value when set and deserializes it lazily when read. All
 * database work goes through the inherited Execute, using the connection built by OpenConnection.
 * Count is queried once, cached, and then kept up to date by Add, Pop and Remove. Rows read back
 * from the table have no connection owner, so Pop and Remove attach this bag before deleting them.
 */
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Attributes;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.IO;
using Snap.Core.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Implements a persistable ConcurrentBag type, using sqlite.net.
    ///
    /// <see cref="ConnectionOwner{Tconn}" />
    /// </summary>
    public class PersistentBag<T>
    : ConnectionOwner<SQLiteConnection>
        where T : class
    {
        /// <summary>
        /// Path of the SQLite database file; OpenConnection uses it each time it builds a
        /// connection.
        /// </summary>
        private readonly string _filePath;
        /// <summary>
        /// Cached row count: null until Count first queries the table, then adjusted in place by
        /// the mutating methods.
        /// </summary>
        private int? _count;

        public PersistentBag(string filePath)
        {
            _filePath = filePath;
        }

        public int Count
        {
            get
            {
                if (!_count.HasValue)
                {
                    // Counts rows in the table named by the connection's first table mapping,
                    // which is the BagItem table registered by CreateTable in OpenConnection.
                    // Example: a file already holding 3 rows makes the first call return 3, and
                    // later calls read the cache.
                    _count = Execute(db => db.ExecuteScalar<int>($"SELECT COUNT(*) FROM \"{db.TableMappings.First().TableName}\""));
                }
                return _count.Value;
            }
        }

        public bool IsEmpty => Count == 0;

        public virtual void Add(T item)
        {
            // Reading Count first loads the cache if needed, so a bag of 3 rows becomes 4 before
            // the row is written.
            _count = Count + 1;
            var bagItem = new BagItem<T>(item, this);
            // Save inserts the row because its Id is still 0, and this bag is the row's connection
            // owner.
            Execute(db => bagItem.Save(saveChildren: true));
        }

        public virtual void Add(IEnumerable<T> items)
        {
            if (items == null || !items.Any())
            {
                return;
            }

            // Forces the lazy count to load so the increments below act on a number; incrementing
            // a null int? would leave it null.
            _count = Count;

            // Deferred: each BagItem is built and serialized only as the loop below enumerates it,
            // inside the Execute call.
            var bagItems = items.Select(item => new BagItem<T>(item, this));

            Execute(db =>
            {
                foreach (var item in bagItems)
                {
                    item.Save(saveChildren: true);
                    // One increment per saved item; for example, 2 existing rows plus 3 items
                    // gives 5.
                    _count++;
                }
            });
        }

        public virtual T GetFirstItemOrDefault()
        {
            return Execute(db =>
            {
                var item = db.Table<BagItem<T>>().FirstOrDefault();
                // An empty table yields null rather than throwing.
                if (item == null)
                {
                    return null;
                }
                return item.Content;
            });
        }

        public virtual List<T> GetAllItems()
        {
            // Each row's JSON is deserialized into a new object, so the list holds objects rebuilt
            // from storage.
            return Execute(db => db.Table<BagItem<T>>().Select(item => item.Content).ToList());
        }

        public virtual List<T> Pop()
        {
            // The cache is set to zero up front because every row is deleted below.
            _count = 0;
            return Execute(db =>
            {
                var table = db.Table<BagItem<T>>();
                // Contents are collected before the deletion loop so they can still be returned
                // once the rows are gone.
                var items = table.Select(item => item.Content).ToList();
                foreach (var item in table)
                {
                    // Rows loaded from the table come from the parameterless constructor and have
                    // no connection owner, and Remove needs one to run its delete.
                    item.SetConnectionOwner(this);
                    item.Remove();
                }
                return items;
            });
        }

        /// <summary>
        /// Deletes each stored row whose deserialized content is in itemSet. Matching uses the
        /// given comparer or else EqualityComparer&lt;T&gt;.Default; for a T without an Equals
        /// override, the default compares references and so cannot match objects rebuilt from JSON.
        /// If itemSet is already a HashSet&lt;T&gt;, it is used with its own comparer.
        /// </summary>
        public void Remove(IEnumerable<T> itemSet, IEqualityComparer<T> comparer = null)
        {
            if (itemSet == null || !itemSet.Any())
            {
                return;
            }

            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }
            var itemHashSet = itemSet as HashSet<T> ?? new HashSet<T>(itemSet, comparer);
            // Loads the count first so the decrements below act on a number.
            _count = Count;
            Execute(db =>
            {
                foreach (var item in db.Table<BagItem<T>>())
                {
                    if (itemHashSet.Contains(item.Content))
                    {
                        item.SetConnectionOwner(this);
                        item.Remove();
                        // For example, 5 rows with 2 matches leaves the cache at 3.
                        _count--;
                    }
                }
            });
        }

        protected override SQLiteConnection OpenConnection()
        {
            // The platform comes from CoreIoc and the file from the bag's path.
            var conn = new SQLiteConnection(CoreIoc.Provider.Resolve<SQLite.Net.Interop.ISQLitePlatform>(), _filePath);
            // Creates the item table when it is missing and registers its mapping, which Count
            // reads.
            conn.CreateTable<BagItem<T>>();
            return conn;
        }

        /// <summary>
        /// One table row: an auto-increment Id plus the item serialized to JSON in a text column
        /// named Content.
        /// </summary>
        protected class BagItem<T1>
        : IPersistable
            where T1 : class
        {
            /// <summary>
            /// Set by the content constructor, or later by SetConnectionOwner for rows read from
            /// the database; Save and Remove run their SQL through it.
            /// </summary>
            private IConnectionOwner<SQLiteConnection> _connectionOwner;
            private T1 _content;

            public BagItem()
            {
            }

            public BagItem(T1 content, IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                Content = content;
                _connectionOwner = connectionOwner;
            }

            [PrimaryKey, AutoIncrement]
            public int Id { get; private set; }

            /// <summary>
            /// Not mapped to a column; the stored form is BlobbedContent.
            /// </summary>
            [Ignore]
            public T1 Content
            {
                get => GetContent();
                set => SetContent(value);
            }

            [Column("Content")]
            public string BlobbedContent { get; private set; }

            /// <summary>
            /// <see cref="IPersistable" />
            /// </summary>
            public bool Save(bool saveChildren = true)
            {
                // Without a connection owner nothing is written and false is returned.
                if (_connectionOwner == null)
                {
                    return false;
                }

                // Only a row with Id 0 is inserted; a row whose Id is already set returns true
                // without any write.
                if (Id == 0 && _connectionOwner.Execute(db => db.Insert(this) == 0))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// <see cref="IPersistable" />
            /// </summary>
            public bool Remove()
            {
                // Id 0 means the row was never stored or was already deleted, so there is nothing
                // to delete.
                if (Id == 0)
                {
                    return true;
                }

                if (_connectionOwner.Execute(db => db.Delete(this) == 0))
                {
                    return false;
                }
                // Resetting Id marks the row as unstored, so a later Save would insert it again.
                Id = 0;
                return true;
            }

            /// <summary>
            /// <see cref="IPersistable" />
            /// </summary>
            public void SetConnectionOwner(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                _connectionOwner = connectionOwner;
            }

            private T1 GetContent()
            {
                // A cached non-null value is returned as is; a null cache triggers deserialization
                // on each read, which yields null again while BlobbedContent is null.
                if (!Equals(_content, null))
                {
                    return _content;
                }
                _content = BlobbedContent == null ? null : JsonConvert.DeserializeObject<T1>(BlobbedContent);
                return _content;
            }

            private void SetContent(T1 content)
            {
                _content = content;
                // Null content stores a null column; anything else is serialized with default
                // Newtonsoft.Json settings.
                BlobbedContent = _content == null ? null : JsonConvert.SerializeObject(_content);
            }
        }
    }
}
