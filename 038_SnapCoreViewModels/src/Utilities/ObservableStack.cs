/*
 * Wraps a Stack<T> so that bound views can observe it, raising change events after each mutation
 * that are meant for UI binding. Push reports an Add of the new item and Pop a Remove of the
 * popped item. Clear reports a Reset, and all three raise PropertyChanged for Count. Reads and
 * enumeration go straight to the inner stack and raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Snap.Core.ViewModels.Utilities
{
    internal sealed class ObservableStack<T> : ICollection, IReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Stack<T> _stack;

        public ObservableStack() : this(0)
        {
        }

        public ObservableStack(int capacity)
        {
            _stack = new Stack<T>(capacity);
        }

        public int Count => _stack.Count;

        public bool IsSynchronized => ((ICollection) _stack).IsSynchronized;

        public object SyncRoot => ((ICollection) _stack).SyncRoot;

        public void CopyTo(Array array, int index)
        {
            ((ICollection) _stack).CopyTo(array, index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable) _stack).GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler         PropertyChanged;

        public IEnumerator<T> GetEnumerator()
        {
            // The inner stack's struct enumerator is boxed to IEnumerator<T>, and items come out
            // top first, in reverse push order.
            return (IEnumerator<T>) _stack.GetEnumerator();
        }

        public void Push(T item)
        {
            _stack.Push(item);
            // Raised after the push, so handlers already see the new Count; the Add event carries
            // the item but no index.
            CollectionChanged?.Invoke(this,
                                      new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                                           item));
            PropertyChanged?.Invoke(this,
                                    new PropertyChangedEventArgs(nameof(Count)));
        }

        public void Pop()
        {
            // Stack<T>.Pop throws InvalidOperationException on an empty stack, and then no event
            // is raised; the popped value is used for the event and not returned.
            var popped = _stack.Pop();
            CollectionChanged?.Invoke(this,
                                      new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                                                                           popped));
            PropertyChanged?.Invoke(this,
                                    new PropertyChangedEventArgs(nameof(Count)));
        }

        public void Clear()
        {
            _stack.Clear();
            // Reset carries no items, so listeners have to re-read the whole collection.
            CollectionChanged?.Invoke(this,
                                      new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this,
                                    new PropertyChangedEventArgs(nameof(Count)));
        }

        public T Peek()
        {
            // Throws InvalidOperationException when empty, as Stack<T>.Peek does.
            return _stack.Peek();
        }
    }
}
