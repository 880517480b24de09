using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.EntityModel;

namespace Snap.Core
{
    /// <summary>
    /// This collection maintains an ordered list of <see cref="RemoteButton" /> instances.
    /// Default ordering.? Alphabetical by name. (Not case sensitive.)
    /// </summary>
    public class RemoteButtonCollection : IEnumerable<RemoteButton>, INotifyCollectionChanged
    {
        private readonly Remote _ownerRemote;
        private readonly List<RemoteButton> _remoteButtons;
        private readonly ILogger<RemoteButtonCollection> _logger;
        private readonly IMainThreadDispatcher _dispatcher;
        private readonly IConnectionOwner<SQLite.Net.SQLiteConnection> _connectionOwner;

        /// <summary>
        /// A custom query that can be reused for any instance that has a single owner.
        /// </summary>
        private static readonly OneToManyQuery<Remote, RemoteButton> RemoteButtonsQuery =
            new OneToManyQuery<Remote, RemoteButton>(r => r.RemoteButtons);

        /// <summary>
        /// Create a <see cref="RemoteButtonCollection" /> (wrapper).
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Thrown if
        /// ownerRemote is null
        /// </exception>
        public RemoteButtonCollection(Remote ownerRemote)
        {
            // Services are resolved before the owner is checked.
            _logger = CoreIoc.Provider.Resolve<ILogger<RemoteButtonCollection>>();
            _dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();

            if (ownerRemote == null)
            {
                throw new InvalidOperationException("Attempt to create a RemoteButtonCollection with an invalid owner remote.");
            }

            _ownerRemote = ownerRemote;
            // Every database call in this collection goes through the owner remote's connection
            // owner.
            _connectionOwner = _ownerRemote.ConnectionOwner;
            _connectionOwner.Execute(
                db =>
                {
                    // Both tables are created only when the Remote table is absent.
                    if (!db.GetTableInfo("Remote").Any())
                    {
                        // Probably overkill, but useful insurance should this table go missing.
                        db.CreateTable<Remote>();
                        db.CreateTable<RemoteButton>();
                    }
                });
            _remoteButtons = new List<RemoteButton>();
            InitCollection();
        }

        public IEnumerator<RemoteButton> GetEnumerator()
        {
            return _remoteButtons.GetEnumerator();
        }

        /// <summary>
        /// <see cref="IEnumerable" />
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _remoteButtons.GetEnumerator();
        }

        /// <summary>
        /// <see cref="INotifyCollectionChanged" />
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Add a new <see cref="RemoteButton" />
        /// </summary>
        public RemoteButton Add(string buttonName, string learnedData = null)
        {
            return FactoryAndInsertButton(buttonName, learnedData);
        }

        /// <summary>
        /// Do a smarter bulk add scenario, where async insertions into the db occur,
        /// and a <see cref="CollectionChanged" /> is sent conditionally depending on when/if the incremental sorted position
        /// no longer garanteees, proper expected ordering. (ex. A-C are inserted first, then subsequently,
        /// given D, we can't blindly save it at the end.)
        /// </summary>
        /// <param name="newButtons"></param>
        public async void AddRange(IEnumerable<Tuple<string, string>> newButtons)
        {
            // Batching is used only when the list starts empty. One Add event at index 0 with the
            // whole list then describes the result. Otherwise each insert raises its own event at
            // its sorted index.
            var canBatch = !_remoteButtons.Any();
            // Saves run on the thread pool. ConfigureAwait(true) resumes on the captured context
            // to insert into the list and raise the events.
            var savedButtons = await Task.Run(
                    () => newButtons.Select(tuple => FactoryAndSaveButton(tuple.Item1, tuple.Item2))
                        .Where(button => button != null).ToList())
                .ConfigureAwait(true);

            foreach (var button in savedButtons)
            {
                var insertIdx = InsertButton(button);
                // If we can batch the inserts, don't send notifications until they've completed. Then a batch event gets dispatched.
                if (!canBatch)
                {
                    CollectionChanged?.Invoke(this,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, button, insertIdx));
                }
            }

            if (canBatch)
            {
                CollectionChanged?.Invoke(this,
                    new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Add,
                        _remoteButtons,
                        startingIndex: 0));
            }
        }

        /// <summary>
        /// Remove
        /// </summary>
        public bool Remove(RemoteButton buttonToRemove)
        {
            // Uses RemoteButton equality. A button not in this list is left untouched and returns
            // false.
            var index = _remoteButtons.IndexOf(buttonToRemove);
            if (index == -1)
            {
                return false;
            }

            // The index is taken before removal, so the Remove event reports where the button was.
            _remoteButtons.RemoveAt(index);
            buttonToRemove.Remove();

            // Notify
            CollectionChanged?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, buttonToRemove, index));
            return true;
        }

        RemoteButton FactoryAndInsertButton(string buttonName, string learnedData)
        {
            var remoteButtonToAdd = FactoryAndSaveButton(buttonName, learnedData);
            if (remoteButtonToAdd == null)
            {
                return null;
            }

            var insertIdx = InsertButton(remoteButtonToAdd);

            // Raised on the main thread.
            _dispatcher.RequestMainThreadAction(
                () =>
                {
                    CollectionChanged?.Invoke(this,
                        new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Add,
                            remoteButtonToAdd,
                            insertIdx));
                });

            return remoteButtonToAdd;
        }

        RemoteButton FactoryAndSaveButton(string buttonName, string learnedData)
        {
            // Refuse to add button if no buttonName given, or if no learned IR signal is available.
            if (string.IsNullOrEmpty(buttonName) || learnedData == null || _ownerRemote?.ConnectionOwner == null)
            {
                return null;
            }

            var remoteButtonToAdd = RemoteButton.Factory(_ownerRemote, buttonName, learnedData);

            // A button that fails to save is neither listed nor announced.
            if (!remoteButtonToAdd.Save(true))
            {
                return null;
            }

            return remoteButtonToAdd;
        }

        int InsertButton(RemoteButton remoteButtonToAdd)
        {
            // Inserts after every name that compares less or equal (current-culture CompareTo), so
            // equal names keep arrival order. Example: [A, C] plus B gives index 1; plus C gives
            // index 2.
            var insertIdx = _remoteButtons.TakeWhile(rb => rb.ButtonName.CompareTo(remoteButtonToAdd.ButtonName) <= 0)
                .Count();
            _remoteButtons.Insert(insertIdx, remoteButtonToAdd);
            return insertIdx;
        }

        void InitCollection()
        {
            var remoteButtons = _connectionOwner.Execute(
                    db =>
                    {
                        // Buttons are read by owner and sorted in memory by ButtonName afterwards.
                        return RemoteButtonsQuery.Execute(db, _ownerRemote).ToList();
                    })
                .OrderBy(rb => rb.ButtonName)
                .ToList();

            foreach (var rb in remoteButtons)
            {
                // Loaded rows carry no connection owner; later Save and Remove calls need one.
                rb.__InternalSetConnectionOwner(_connectionOwner);
                _remoteButtons.Add(rb);
            }

            // Notify
            CollectionChanged?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, remoteButtons, 0));
        }
    }
}
