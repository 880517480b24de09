/*
 * Keeps the user's Remote entities in memory, keyed by UniqueId and ordered by name, backed by the
 * SQLite connection owned by the user's settings. The constructor makes sure the Remote and
 * RemoteButton tables exist. It then loads every stored remote sorted by RemoteName and attaches
 * the connection owner to each. Add saves a new remote before placing it at its sorted position.
 * Remove takes a remote out of both the collection and the database. Both raise CollectionChanged
 * with the affected index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Briteza.DataStructures;
using Microsoft.Extensions.Logging;
using Snap.Core.DataModel.Impl;
using Snap.Core.Services;
using Snap.Core.EntityModel;

namespace Snap.Core
{
    /// <summary>
    /// This collection maintains an ordered list of <see cref="Remote" /> instances.
    /// Default ordering: Alphabetical, by name. Not case sensitive.
    /// </summary>
    public class RemoteCollection : IEnumerable<Remote>, INotifyCollectionChanged, IDisposable
    {
        /// <summary>
        /// Keyed by UniqueId through the selector given at construction; position order is the name
        /// order kept by Add and InitCollection.
        /// </summary>
        private readonly ConcreteKeyedCollection<Guid, Remote> _remotes;
        private readonly UserSettings _userSettings;

        /// <summary>
        /// Initialize a <see cref="RemoteCollection" /> wrapper.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// </exception>
        public RemoteCollection(IUser user)
        {
            // A null user or null Settings both reject construction.
            if (user?.Settings == null)
            {
                throw new InvalidOperationException("Attempt to create a RemoteCollection with an invalid UserSettings.");
            }

            _userSettings = user.Settings;
            // GetTableInfo returns an empty column list when the Remote table does not exist.
            if (!_userSettings.ConnectionOwner.Execute(db => db.GetTableInfo("Remote")).Any())
            {
                _userSettings.ConnectionOwner.Execute(db =>
                {
                    // Probably overkill, but useful insurance should this table go missing.
                    db.CreateTable<Remote>();
                    db.CreateTable<RemoteButton>();
                });
            }

            _remotes = new ConcreteKeyedCollection<Guid, Remote>(r => r.UniqueId);
            InitCollection();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        IEnumerator<Remote> IEnumerable<Remote>.GetEnumerator() { return _remotes.GetEnumerator(); }

        /// <summary>
        /// <see cref="IEnumerable" />
        /// </summary>
        public IEnumerator GetEnumerator() { return _remotes.GetEnumerator(); }

        /// <summary>
        /// <see cref="INotifyCollectionChanged" />
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Get a remote.
        /// </summary>
        public Remote GetRemote(Guid remoteUniqueId) { try { return _remotes[remoteUniqueId]; } catch (Exception) { return null; } }

        /// <summary>
        /// Add a <see cref="Remote" />
        /// </summary>
        public Remote Add(string remoteName, Guid uniqueId, int deviceType = -1, int keyset = 0)
        {
            // A null name is refused; an empty name still goes on to be saved.
            if (remoteName == null)
            {
                return null;
            }

            var remoteToAdd = Remote.Factory(remoteName, uniqueId, _userSettings.ConnectionOwner, deviceType, keyset);

            // A remote that fails to save is not added, and no event is raised.
            if (!remoteToAdd.Save(saveChildren: true))
            {
                return null;
            }

            // Counts the leading remotes whose names sort at or before the new one. Example: with
            // Alpha and Gamma present, adding Beta gives index 1; a name equal to an existing one
            // goes after it.
            var index = _remotes.TakeWhile(remote => remote.RemoteName.CompareTo(remoteToAdd.RemoteName) <= 0).Count();
            _remotes.Insert(index, remoteToAdd);

            CollectionChanged?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, remoteToAdd, index));
            return remoteToAdd;
        }

        /// <summary>
        /// Remove the specified <see cref="Remote" />
        /// </summary>
        public bool Remove(Remote remoteToRemove)
        {
            var index = _remotes.IndexOf(remoteToRemove);
            if (index == -1)
            {
                return false;
            }

            _remotes.RemoveAt(index);
            // The list entry is removed first, then the stored remote; the event reports the index
            // it had.
            remoteToRemove.Remove();

            //Notify
            CollectionChanged?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, remoteToRemove, index));
            return true;
        }

        void InitCollection()
        {
            // Sorting here is done by the database query, not by the CompareTo used in Add.
            var remoteTable = _userSettings.ConnectionOwner
                .Execute(db => db.Table<Remote>().OrderBy(r => r.RemoteName));

            // Runs the query and holds the rows in a list.
            var remotesToAdd = remoteTable.ToList();

            foreach (var remote in remotesToAdd)
            {
                // Each loaded remote gets the settings' connection owner before it joins the
                // collection.
                remote.__InternalSetConnectionOwner(_userSettings.ConnectionOwner);
                _remotes.Add(remote);
            }

            CollectionChanged?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, remotesToAdd));
        }
    }
}
