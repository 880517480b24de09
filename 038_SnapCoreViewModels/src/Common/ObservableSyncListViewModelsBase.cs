using System;
using System.Collections;
using System.Collections.Generic;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Provides a built in array for dispatch view models.
    /// Must define creation factory and lock object in constructor.
    /// </summary>
    /// <typeparam name="TViewModelType">View model type that is wrapping this type.</typeparam>
    /// <typeparam name="TEntityType">View model type that will be wrapped in the collection.</typeparam>
    public class ObservableSyncListViewModelsBase<TViewModelType, TEntityType> : ObservableSynchronizedCollection<TViewModelType, TEntityType>, IList
        where TEntityType : class
        where TViewModelType : class
    {

        #region Constructor
        /// <summary>
        /// Inialize a sync list view model base.
        /// </summary>
        /// <param name="factoryItem">Factory method that generates the child items in this
        /// collection based on the parent entity.</param>
        public ObservableSyncListViewModelsBase(Func<TEntityType, TViewModelType> factoryItem) :
            base(factoryItem)
        { }
        #endregion

        #region Implementation of ICollection
        /// <summary>
        /// Locking on SyncRoot locks this instance. IsSynchronized reports false, so IList users
        /// get no thread-safety promise from this interface.
        /// </summary>
        public object SyncRoot => this;
        public bool IsSynchronized => false;

        /// <summary>
        /// Gets a value indicating whether the IList has a fixed size.
        /// </summary>
        public bool IsFixedSize => false;

        /// <summary>
        /// Gets a value indicating whether the IList is read-only.
        /// </summary>
        public bool IsReadOnly => false;

        ///<summary>Not implemented, always returns 0.</summary>
        public int Add(object value)
        {
            return 0;
        }

        ///<summary>Not implemented.</summary>
        public void Insert(int index, object value)
        {
        }
        ///<summary>Not implemented.</summary>
        public void Remove(object value)
        {
        }

        ///<summary>Not implemented.</summary>
        public void RemoveAt(int index)
        {
        }

        public void Clear()
        {
        }

        public void CopyTo(Array array, int index) { }

        /// <summary>
        /// Determines whether the IList contains a specific value.
        /// </summary>
        /// <param name="value">The object to locate in the IList.</param>
        /// <returns>
        /// true if the Object is found in the IList; otherwise, false.
        /// </returns>
        public bool Contains(object value)
        {
            // Values of another type become null through "as", so they are looked up as null
            // instead of throwing InvalidCastException.
            return _items.Contains(value as TViewModelType);
        }

        /// <summary>
        /// Determines the index of a specific item in the IList.
        /// </summary>
        /// <param name="value">The object to locate in the IList.</param>
        /// <returns>
        /// The index of value if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(object value)
        {
            // As with Contains, a value of another type is searched for as null, which gives -1
            // unless a null entry exists.
            return _items.IndexOf(value as TViewModelType);
        }

        /// <summary>
        /// Gets the element at the specified index; setting has no effect.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The element at the specified index.</returns>
        public new object this[int index]
        {
            // "new" hides the base indexer, so this getter runs only when the reference is typed
            // as this class or as IList. It returns the wrapping view model.
            get => _items[index];
            set
            {
            }
        }

        #endregion
    }
}
