/*
 * Stores a SQLite row for an element's nullable UseSymbols flag, linked one-to-one to an
 * ElementReference through the ElementReferenceId foreign key. Each setter raises a
 * property-changed notification only when the value actually changes. DoSave copies the
 * reference's Id into the foreign key, then inserts or updates through the database access of
 * ElementReference.Page.PageSet. DoRemove deletes the row and resets both keys to 0. DeepCopy
 * builds a fresh instance that carries only UseSymbols.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Snap.Core.DataModel;
using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
    public class MessageWindowElement : PersistedElement, IPersistable
    {
        #region Data Members

        private int _id;
        /// <summary>
        /// Nullable, so null, true and false are stored as three distinct values.
        /// </summary>
        private bool? _useSymbols;
        private int _elementReferenceId;
        private ElementReference _elementReference;
        #endregion

        #region Public Properties

        /// <summary>
        /// The unique identifier for the MessageWindowElement.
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
                // The equality check keeps repeated assignments of the same key from raising
                // change notifications.
                if (_id == value) return;

                _id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Overrides the storing of the UseSymbols property of the Element. This allows storing extra layout options without changing the Element.
        /// </summary>
        public bool? UseSymbols
        {
            get
            {
                return _useSymbols;
            }
            set
            {
                if (_useSymbols == value) return;

                _useSymbols = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The SQLite foreign key id for the referenced view.
        /// </summary>
        [ForeignKey(typeof(ElementReference))]
        public int ElementReferenceId
        {
            get
            {
                return _elementReferenceId;
            }
            private set
            {
                if (_elementReferenceId == value) return;

                _elementReferenceId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A SQLiteNetExtensions attribute of the referenced <see cref="Snap.Core.EntityModel.ElementReference"/>.
        /// </summary>
        [OneToOne]
        public override ElementReference ElementReference
        {
            get
            {
                return _elementReference;
            }
            protected set
            {
                // The static Equals copes with null on either side, so clearing or first setting
                // the reference does not throw.
                if (Equals(_elementReference, value)) return;

                _elementReference = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region IPersistable Interface

        /// <summary>
        /// Inserts or updates the MessageWindowElement in the database.
        /// </summary>
        protected override bool DoSave(bool saveChildren)
        {
            // Synchronous for stability
            ElementReferenceId = ElementReference.Id;

            // ElementReference must already be set and reachable from a page set, because its Id
            // feeds the foreign key above. Id 0 means no row exists yet, so Insert is used and the
            // AutoIncrement key is filled in by it. A result of 0 affected rows from Insert or
            // Update is reported as a false return.
            if (Id == 0)
            {
                if (ElementReference.Page.PageSet.Execute(db => db.Insert(this) == 0))
                {
                    return false;
                }
            }
            else
            {
                if (ElementReference.Page.PageSet.Execute(db => db.Update(this) == 0))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the MessageWindowElement from the database.
        /// </summary>
        protected override bool DoRemove()
        {
            // An element that was never inserted has no row, so removal counts as successful
            // without touching the database.
            if (Id == 0)
            {
                return true;
            }

            if (ElementReference.Page.PageSet.Execute(db => db.Delete(this) == 0))
            {
                return false;
            }

            // Resetting both keys marks the object as unsaved, so a later DoSave inserts it again
            // as a new row.
            Id = 0;
            ElementReferenceId = 0;

            return true;
        }

        #endregion

        #region Constructors

        public MessageWindowElement()
        { }

        /// <summary>
        /// Creates a new MessageWindowElement.
        /// </summary>
        /// <returns>The new MessageWindowElement.</returns>
        public static MessageWindowElement Factory()
        {
            return new MessageWindowElement();
        }
        #endregion

        #region Public Methods

        public override PersistedElement DeepCopy(IPageSet toPageSet = null)
        {
            var newElement = Factory();
            CopyHelper(this, newElement, context =>
            {
                context.Copy(nameof(UseSymbols));

                // The keys and the reference are left out, so the copy starts with Id 0 and
                // becomes a new row once it is given a reference and saved.
                context.DontCopy(nameof(Id));
                context.DontCopy(nameof(ElementReferenceId));
                context.DontCopy(nameof(ElementReference));
            });
            return newElement;
        }

        #endregion
    }
}
