/*
 * Records one button press as a database row holding its time, button identifier, modeling flag
 * and access method, and links it to its owning ButtonUsageBlock. Save and Remove both run their
 * work through the block's PerformSaveTransaction, and Remove deletes the row and clears its keys.
 */
using System;
using Snap.Core.DataModel;
using SQLite.Net.Attributes;
using Briteza.Access;
using Briteza.DataStructures;
using SQLiteNetExtensions.Attributes;

namespace Snap.Core.EntityModel
{
    public class ButtonUsage : IPersistable
    {
        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; private set; }

        public DateTime Timestamp { get; private set; }

        [Indexed]
        public Guid ButtonUniqueId { get; private set; }

        public bool Modeling { get; private set; }

        public AccessMethodType AccessMethod { get; private set; }

        [ForeignKey(typeof(ButtonUsageBlock))]
        public int BlockId { get; private set; }

        [ManyToOne(CascadeOperations = CascadeOperation.None)]
        public ButtonUsageBlock Block { get; private set; }

        #endregion Properties

        /// <summary>
        /// Parameterless constructor that SQLite.Net uses when it builds objects from rows.
        /// </summary>
        public ButtonUsage()
        {
        }

        #region Construction And Initialization

        /// <summary>
        /// Id and BlockId stay 0 here and are set only when the row is saved.
        /// </summary>
        public ButtonUsage(DateTime timestamp, Guid buttonUniqueId, bool modeling, AccessMethodType accessMethod, ButtonUsageBlock ownerBlock)
        {
            Timestamp = timestamp;
            ButtonUniqueId = buttonUniqueId;
            Modeling = modeling;
            AccessMethod = accessMethod;
            Block = ownerBlock;
        }

        #endregion Construction And Initialization
        #region Public Methods

        public bool Save(bool bSaveChildren = true)
        {
            // With no Block the null-conditional yields null, which is not true, so Save returns
            // false.
            return Block?.PerformSaveTransaction(DoSave) == true;
        }

        public bool Remove()
        {
            // Id 0 means the row was never inserted, so there is nothing to delete.
            if (Id == 0)
            {
                return true;
            }

            return Block?.PerformSaveTransaction(DoRemove) == true;
        }

        public ButtonUsage DeepCopy(ButtonUsageBlock toBlock = null)
        {
            // The copy starts with Id 0, so saving it inserts a new row.
            return new ButtonUsage(Timestamp, ButtonUniqueId, Modeling, AccessMethod, toBlock ?? Block);
        }
        #endregion Public Methods

        #region Private Methods

        private bool DoSave()
        {
            if (Block == null)
            {
                return false;
            }
            // While the block has no Id, saving the block is returned instead and this usage is
            // not inserted.
            if (Block.Id == 0)
            {
                return Block.Save();
            }
            BlockId = Block.Id;
            // An existing row is left as is, with no update issued.
            if (Id != 0)
            {
                return true;
            }

            //Insert the new button usage into the database.
            return Block.PageSet.Execute(db => db.Insert(this) != 0);
        }

        private bool DoRemove()
        {
            //Remove the button usage from the database.
            if (Block.PageSet.Execute(db => db.Delete(this) == 0))
            {
                return false;
            }

            // Zeroing the keys lets a later Save insert again.
            Id = 0;
            BlockId = 0;
            return true;
        }
        #endregion Private Methods
    }
}
