using System;
using System.Collections.Generic;
using System.Linq;
using PropertyChanged;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Snap.Core.DataModel;
using System.ComponentModel;
namespace Snap.Core.EntityModel
{
    /// <summary>
    /// The class represents the buttons of a remote that has been learned into SNAP.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class Remote : IPersistable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; private set; }

        /// <summary>
        /// Gets the class instance ID. This is used for my tablet's internal tracking
        /// </summary>
        [Indexed(Unique = true)]
        [NotNull]
        public Guid UniqueId { get; private set; }

        /// <summary>
        /// Gets or sets the remote's given name.
        /// </summary>
        /// <value>The remote's name.</value>
        public string RemoteName { get; set; }

        /// <summary>
        /// Gets or sets the remote's DeviceType
        /// </summary>
        /// <value>The device's we can simulate.</value>
        public int DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the remote's keyset.
        /// </summary>
        /// <value>The keyset number.</value>
        public int Keyset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Snap.Core.EntityModel.Remote"/> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool Active { get; set; }

        #endregion

        #region Many-to-one relationship

        /// <summary>
        /// Gets or sets the remote buttons.
        /// </summary>
        /// <value>The remote buttons.</value>
        [OneToMany]
        public RemoteButtonCollection RemoteButtons
        {
            get
            {
                // The collection is built on first read and cached. Callers always get a non-null
                // collection.
                return GetRemoteButtons();
            }
            private set
            {
                // The property setter is private, so only this class or the persistence layer can
                // replace the collection.
                if (Equals(_remoteButtons, value))
                    return;

                SetRemoteButtons(value);
                OnPropertyChanged(nameof(RemoteButtons));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Save the instance.
        /// </summary>
        /// <returns>bool indicating success or failure of save.</returns>
        public bool Save(bool saveChildren = true)
        {
            //on the device we can't save unless we have a connection owner.
            if (ConnectionOwner == null)
                return true;

            // Id 0 means the remote has no row yet. The insert assigns the auto-increment Id.
            if (Id == 0)
            {
                if (ConnectionOwner.Execute(db => db.Insert(this) == 0))
                    return false;
            }
            else if (ConnectionOwner.Execute(db => db.Update(this) == 0))
                return false;

            // Children are saved after the parent, so each button can copy the remote's new Id
            // into its foreign key.
            if (saveChildren)
            {
                foreach (var remoteButton in RemoteButtons)
                {
                    // Saving stops at the first failing button. The remote row and any buttons
                    // saved before it stay stored.
                    if (!remoteButton.Save())
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Remove the instance.
        /// </summary>
        /// <returns>success</returns>
        public bool Remove()
        {
            // Buttons are removed before the remote. Any() stops at the first failure, which
            // leaves the remote row and the buttons not yet reached in place.
            if (RemoteButtons.Any(remoteButton => !remoteButton.Remove()))
                return false;

            // A remote that was never stored skips the delete and still reports success.
            if (Id != 0 && ConnectionOwner.Execute(db => db.Delete(this) == 0))
                return false;

            Id = 0;
            return true;
        }

        /// <summary>
        /// Generate a new remote.
        /// </summary>
        /// <returns>The new remote.</returns>
        /// <param name="remoteName">The name of the remote as defined by the user.</param>
        /// <param name="uniqueId">The instance ID.<para>Pass empty guid to auto assign</para></param>
        public static Remote Factory(
            string remoteName, 
            Guid uniqueId, 
            IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner = null,
            int deviceType = -1,
            int keyset = 0)
        {
            // An empty Guid is replaced with a new one, so every remote has a distinct UniqueId.
            // DeviceType defaults to -1 and Keyset to 0.
            return new Remote
            {
                RemoteName = remoteName,
                DeviceType = deviceType,
                Keyset = keyset,
                UniqueId = uniqueId.Equals(Guid.Empty) ? Guid.NewGuid() : uniqueId,
                ConnectionOwner = connectionOwner
            };
        }

	    /// <summary>
	    /// Equality uses UniqueId only, so a stored copy and an unsaved copy with the same Guid
	    /// compare equal whatever their Ids.
	    /// </summary>
	    public override bool Equals(object obj)
	    {
            var remote = obj as Remote;
            return remote != null && UniqueId.Equals(remote.UniqueId);
	    }

	    /// <summary>
	    /// Hashes on UniqueId alone to stay consistent with Equals.
	    /// </summary>
	    public override int GetHashCode()
	    {
            return UniqueId.GetHashCode();
	    }

        #endregion

        #region IPersistable

        [Ignore]
        public IConnectionOwner<SQLite.Net.SQLiteConnection> ConnectionOwner { get; private set; }

        #endregion
        //the scope should only allow 100% trusted libraries to get at these methods
        public void __InternalSetConnectionOwner(IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner)
        {
	        ConnectionOwner = connectionOwner;
        }

        #region Private methods

        private RemoteButtonCollection GetRemoteButtons()
        {
            if (_remoteButtons != null)
                return _remoteButtons;

            // Buttons receive the owner held at first read. Setting a new owner later does not
            // reach buttons already in the cache.
            _remoteButtons = new RemoteButtonCollection(this);
            foreach (var remoteButton in _remoteButtons)
                remoteButton.__InternalSetConnectionOwner(this.ConnectionOwner);
            return _remoteButtons;
        }

        private void SetRemoteButtons(RemoteButtonCollection remoteButtons)
        {
            _remoteButtons = remoteButtons;
        }

        #endregion

        #region Fields

        private RemoteButtonCollection _remoteButtons;

        #endregion
    }
}
