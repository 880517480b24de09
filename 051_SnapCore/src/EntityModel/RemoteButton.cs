using System;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using PropertyChanged;
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// The class represents the buttons of a remote that has been learned into SNAP.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class RemoteButton : IPersistable
    {

        #region Properties

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; private set; }

        /// <summary>
        /// Gets the name of a Snap defined remote button.
        /// </summary>
        /// <value>The name of a Snap defined remote button.</value>
        [Indexed("RemoteButtonID", 2, true)]
        public string ButtonName { get; set; }

        /// <summary>
        /// Gets the the data associated with a learned IR remote button.
        /// </summary>
        /// <value>The data associated with a learned IR remote button.</value>
        [Indexed("RemoteButtonID", 3, true)]
        public string LearnedData { get; private set; }

        #endregion

        #region Many-to-one relationship

        /// <summary>
        /// Gets the id of the remote that this belongs to.
        /// </summary>
        /// <value>The remote id.</value>
        [ForeignKey(typeof(Remote)), Indexed("RemoteButtonID", 1, true)]
        public int RemoteId { get; private set; }

        /// <summary>
        /// Gets the remote that this RemoteButton is associated with.
        /// </summary>
        /// <value>The remote.</value>
        [ManyToOne]
        public Remote Remote { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Save this instance.
        /// </summary>
        /// <returns>success</returns>
        public bool Save(bool bSaveChildren = true)
        {
            // The remote must be set. While it has no row, the remote is saved with its children
            // first, and a failure is returned. This button is then written below in any case.
            if (Remote.Id == 0 && !Remote.Save(true))
                return false;

            // The foreign key is copied on every save, so it always follows the remote's current
            // Id.
            RemoteId = Remote.Id;
            
            //on the device we can't save unless we have a connection owner.
            if (ConnectionOwner == null)
                return true; 

            // Id 0 marks an unstored button. Insert assigns the auto-increment Id.
            if (Id == 0)
            {
                if (ConnectionOwner.Execute(db => db.Insert(this) == 0))
                    return false;
            }
            else if (ConnectionOwner.Execute(db => db.Update(this) == 0))
                return false;

            return true;
        }

        /// <summary>
        /// Remove this instance.
        /// </summary>
        /// <returns>bool indicating success or failure of save.</returns>
        public bool Remove()
        {
            // A button that was never stored counts as removed without a delete.
            if (Id != 0 && ConnectionOwner.Execute(db => db.Delete(this) == 0))
                return false;

            Id = 0;
            // Clearing the foreign key lets the next Save take it again from Remote.
            RemoteId = 0;
            return true;
        }

        /// <summary>
        /// Generate a remote object.
        /// </summary>
        /// <returns>The remote button.</returns>
        /// <param name="remote">The remote that this button belongs to.</param>
        /// <param name="buttonName">The name of the button as designated in the SNAP catalog.</param>
        /// <param name="learnedData">Learned data.</param>
        public static RemoteButton Factory(Remote remote, string buttonName, string learnedData = null)
        {
            var result = new RemoteButton 
            { 
                Remote = remote, 
                ButtonName = buttonName, 
                LearnedData = learnedData 
            };
            // The button starts with its remote's owner. A null remote leaves the owner null,
            // which makes Save skip the database.
            result.__InternalSetConnectionOwner(remote?.ConnectionOwner);
            return result;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Determines whether the specified <see cref="Snap.Core.EntityModel.RemoteButton"/> is equal to the current <see cref="T:Snap.Core.EntityModel.RemoteButton"/>.
        /// </summary>
        /// <param name="obj">The <see cref="Snap.Core.EntityModel.RemoteButton"/> to compare with the current <see cref="T:Snap.Core.EntityModel.RemoteButton"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="Snap.Core.EntityModel.RemoteButton"/> is equal to the current
        /// <see cref="T:Snap.Core.EntityModel.RemoteButton"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var remoteButton = obj as RemoteButton;

            if (remoteButton == null)
                return false;

            // Buttons are equal when their remotes share a UniqueId, both names are non-null and
            // equal, and the learned data is either null on both or equal. A button with a null
            // name is not equal even to itself. Id is not compared.
            return Remote.Equals(remoteButton.Remote) &&
                   ButtonName != null && remoteButton.ButtonName != null &&
                   ButtonName.Equals(remoteButton.ButtonName) &&
                   (LearnedData == null && remoteButton.LearnedData == null || 
                    LearnedData != null && remoteButton.LearnedData != null && 
                    LearnedData.Equals(remoteButton.LearnedData));
        }

        /// <summary>
        /// Gets a hash code for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same fields as Equals, with a null name or data adding 0. Because the
                // parts are XORed, a name equal to its data cancels out. For example, name "A"
                // with data "A" hashes to the remote's UniqueId hash alone.
                return Remote.UniqueId.GetHashCode() ^ (ButtonName?.GetHashCode() ?? 0) ^ (LearnedData?.GetHashCode() ?? 0);
            }
        }
        #endregion

        #region IPersistable

        [Ignore]
        public IConnectionOwner<SQLite.Net.SQLiteConnection> ConnectionOwner { get; private set; }

        #endregion
        //the scope should only allow 100% trusted libraries to get at these methods
        public void __InternalSetConnectionOwner(IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner)
        {
            // Save and Remove use whatever owner is set here. Factory sets it from the remote.
            ConnectionOwner = connectionOwner;
        }
    }
}
