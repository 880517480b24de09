/*
 * Raises change notifications for a collection in two forms: a mapped event carrying items
 * together with their positions, and the standard INotifyCollectionChanged event. Derived code
 * reports changes through OnAddedItems, OnRemovedItems and OnMovedItems. Outside a transaction
 * each report is sent at once; inside PerformTransaction the reports are merged into one pending
 * args object. When the outermost transaction's action returns, the merged changes are sent in the
 * order removed, moved, added. Every send goes first to MappedCollectionChanged and is then
 * translated for CollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Briteza.DataStructures
{
    public class NotifyMapppedCollectionChanged<TItem, TPosition> : INotifyMappedCollectionChanged<TItem, TPosition>,
        INotifyCollectionChanged
    {
        /// <summary>
        /// Wraps the void action as a Func&lt;bool&gt; so both overloads share one transaction
        /// path; the returned true is thrown away.
        /// </summary>
        public void PerformTransaction(Action action)
        {
            PerformTransaction(() =>
            {
                action();
                return true;
            });
        }

        public T PerformTransaction<T>(Func<T> action)
        {
            T retVal;
            // A null pending object marks the outermost call. A nested call takes the else branch
            // and only runs its action, so its reports join the outer transaction and only the
            // outermost call sends events.
            if (_pendingTransaction == null)
            {
                // Must exist before the action runs, so that the On*Items calls made by the action
                // merge into it instead of sending right away.
                _pendingTransaction = new CoalescingNotifyMappedCollectionChangedEventArgs();
                try
                {
                    retVal = action();

                    // The same object is sent up to three times with only its Action changed
                    // between sends, and its lists hold all three kinds of change each time. A
                    // kind whose merged list ended up empty is not sent at all.
                    if (_pendingTransaction.RemovedItems.Count != 0)
                    {
                        _pendingTransaction.SetAction(NotifyMappedCollectionChangedAction.Removed);
                        SendMappedCollectionChanged(_pendingTransaction);
                    }
                    if (_pendingTransaction.MovedItems.Count != 0)
                    {
                        _pendingTransaction.SetAction(NotifyMappedCollectionChangedAction.Moved);
                        SendMappedCollectionChanged(_pendingTransaction);
                    }
                    if (_pendingTransaction.AddedItems.Count != 0)
                    {
                        _pendingTransaction.SetAction(NotifyMappedCollectionChangedAction.Added);
                        SendMappedCollectionChanged(_pendingTransaction);
                    }
                }
                finally
                {
                    // Runs even if the action or a handler throws, so the next call starts a fresh
                    // transaction. If the action throws, the changes it reported are dropped
                    // without any event.
                    _pendingTransaction = null;
                }
            }
            else retVal = action();

            return retVal;
        }

        /// <summary>
        /// Items and positions are paired by index; if one list is longer, its extra entries are
        /// ignored by Zip.
        /// </summary>
        protected void OnAddedItems(IReadOnlyList<TItem> items, IReadOnlyList<TPosition> positions)
        {
            if (_pendingTransaction == null)
            {
                var addedEventArg = new CoalescingNotifyMappedCollectionChangedEventArgs();

                addedEventArg.UpdateAddedItems(items, positions);
                addedEventArg.SetAction(NotifyMappedCollectionChangedAction.Added);

                SendMappedCollectionChanged(addedEventArg);
            }
            else _pendingTransaction.UpdateAddedItems(items, positions);
        }

        /// <summary>
        /// Same pattern as OnAddedItems: send a one-off Removed args now, or fold the removal into
        /// the pending transaction.
        /// </summary>
        protected void OnRemovedItems(IReadOnlyList<TItem> items, IReadOnlyList<TPosition> positions)
        {
            if (_pendingTransaction == null)
            {
                var removedEventArg = new CoalescingNotifyMappedCollectionChangedEventArgs();

                removedEventArg.UpdateRemovedItems(items, positions);
                removedEventArg.SetAction(NotifyMappedCollectionChangedAction.Removed);

                SendMappedCollectionChanged(removedEventArg);
            }
            else _pendingTransaction.UpdateRemovedItems(items, positions);
        }

        /// <summary>
        /// The three lists are paired by index, and pairing stops at the shortest list.
        /// </summary>
        protected void OnMovedItems(IReadOnlyList<TItem> items, IReadOnlyList<TPosition> fromPositions,
            IReadOnlyList<TPosition> toPositions)
        {
            if (_pendingTransaction == null)
            {
                var movedEventArg = new CoalescingNotifyMappedCollectionChangedEventArgs();

                movedEventArg.UpdateMovedItems(items, fromPositions, toPositions);
                movedEventArg.SetAction(NotifyMappedCollectionChangedAction.Moved);

                SendMappedCollectionChanged(movedEventArg);
            }
            else _pendingTransaction.UpdateMovedItems(items, fromPositions, toPositions);
        }

        /// <summary>
        /// Mapped subscribers always run before standard CollectionChanged subscribers for the same
        /// change.
        /// </summary>
        private void SendMappedCollectionChanged(CoalescingNotifyMappedCollectionChangedEventArgs eventArgs)
        {
            MappedCollectionChanged?.Invoke(this, eventArgs);
            SendNotifyCollectionChanged(eventArgs);
        }

        public event NotifyMappedCollectionChangedEventHandler<TItem, TPosition> MappedCollectionChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void SendNotifyCollectionChanged(CoalescingNotifyMappedCollectionChangedEventArgs eventArgs)
        {
            // With no standard subscribers, the translated args are never built.
            if (CollectionChanged == null) return;

            if (eventArgs.Action == NotifyMappedCollectionChangedAction.Removed)
            {
                // One item uses the single-item constructor, several use the list constructor, and
                // none sends nothing. Positions are not passed, so the standard args carry no
                // index. The cast works because each property returns a List.
                if (eventArgs.RemovedItems.Count == 1)
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Remove, eventArgs.RemovedItems.First()));
                if (eventArgs.RemovedItems.Count > 1)
                    CollectionChanged(this,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                            (IList)eventArgs.RemovedItems));
            }
            else if (eventArgs.Action == NotifyMappedCollectionChangedAction.Moved)
            {
                // Both indexes are passed as 0; the real from and to positions exist only on the
                // mapped event.
                if (eventArgs.MovedItems.Count > 0)
                {
                    CollectionChanged(this,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move,
                            (IList)eventArgs.MovedItems, 0, 0));
                }
            }
            else if (eventArgs.Action == NotifyMappedCollectionChangedAction.Added)
            {
                if (eventArgs.AddedItems.Count == 1)
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Add, eventArgs.AddedItems.First()));
                if (eventArgs.AddedItems.Count > 1)
                    CollectionChanged(this,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                            (IList)eventArgs.AddedItems));
            }
        }

        /// <summary>
        /// Non-null only while the outermost PerformTransaction is running.
        /// </summary>
        private NotifyMapppedCollectionChanged<TItem, TPosition>.CoalescingNotifyMappedCollectionChangedEventArgs
            _pendingTransaction;

        /// <summary>
        /// Event args that also act as a merge buffer: each Update method folds new changes into
        /// the added, removed and moved lists so that changes which undo each other cancel out.
        /// </summary>
        private class CoalescingNotifyMappedCollectionChangedEventArgs
            : NotifyMappedCollectionChangedEventArgs<TItem, TPosition>
        {
            private NotifyMappedCollectionChangedAction _action;

            public override NotifyMappedCollectionChangedAction Action => _action;

            /// <summary>
            /// Each read projects a new list from the private store, so a caller keeps a snapshot
            /// that later merges do not change.
            /// </summary>
            public override IReadOnlyList<TItem> AddedItems
                => _addedItems.Select(ip => ip.Item).ToList();

            public override IReadOnlyList<TPosition> AddedPositions
                => _addedItems.Select(ip => ip.Position).ToList();

            public override IReadOnlyList<TItem> RemovedItems
                => _removedItems.Select(ip => ip.Item).ToList();

            public override IReadOnlyList<TPosition> RemovedPositions
                => _removedItems.Select(ip => ip.Position).ToList();

            public override IReadOnlyList<TItem> MovedItems
                => _movedItems.Select(ip => ip.Item).ToList();

            public override IReadOnlyList<TPosition> FromPositions
                => _movedItems.Select(ip => ip.FromPosition).ToList();

            public override IReadOnlyList<TPosition> ToPositions
                => _movedItems.Select(ip => ip.ToPosition).ToList();

            private readonly List<ItemPosition> _addedItems
                = new List<ItemPosition>();

            private readonly List<ItemPosition> _removedItems
                = new List<ItemPosition>();

            private readonly List<ItemFromToPosition> _movedItems
                = new List<ItemFromToPosition>();

            public void SetAction(NotifyMappedCollectionChangedAction action)
            {
                _action = action;
            }

            /// <summary>
            /// Appends without looking for existing entries, so two adds at the same position are
            /// both kept.
            /// </summary>
            public void UpdateAddedItems(IReadOnlyList<TItem> items, IReadOnlyList<TPosition> positions)
            {
                var newAddedItems = ItemPosition.Zip(items, positions);

                _addedItems.AddRange(newAddedItems);
            }

            /// <summary>
            /// Matches on position only. Add X at 3 then remove at 3: the add is cancelled and
            /// nothing is recorded. Move Y 1→4 then remove at 4: the move is dropped and Y is
            /// recorded as removed at 1. Otherwise the removal is recorded as given.
            /// </summary>
            public void UpdateRemovedItems(IReadOnlyList<TItem> items, IReadOnlyList<TPosition> positions)
            {
                foreach (var removed in ItemPosition.Zip(items, positions))
                {
                    var addedIndex = _addedItems.FindIndex(itemPosition => itemPosition.Position.Equals(removed.Position));
                    // FindIndex returns -1 when nothing matches.
                    if (addedIndex >= 0)
                        _addedItems.RemoveAt(addedIndex);

                    else
                    {
                        var movedIndex = _movedItems.FindIndex(
                            itemFromToPosition => itemFromToPosition.ToPosition.Equals(removed.Position));
                        if (movedIndex >= 0)
                        {
                            var movedIfp = _movedItems[movedIndex];
                            _movedItems.RemoveAt(movedIndex);
                            // Uses the item stored with the move, not the item passed in, and
                            // places the removal at the position it held before the transaction.
                            _removedItems.Add(new ItemPosition { Item = movedIfp.Item, Position = movedIfp.FromPosition });
                        }
                        else _removedItems.Add(removed);
                    }
                }
            }

            /// <summary>
            /// Matches on both the position and the item. A pending add of the same item at the
            /// from-position becomes an add at the to-position. A pending move of the same item
            /// that ends at the from-position is chained into one move. Otherwise the move is
            /// recorded as given.
            /// </summary>
            public void UpdateMovedItems(IReadOnlyList<TItem> items, IReadOnlyList<TPosition> fromPositions,
                IReadOnlyList<TPosition> toPositions)
            {
                foreach (var moved in ItemFromToPosition.Zip(items, fromPositions, toPositions))
                {
                    var addedIndex =
                        _addedItems.FindIndex(
                            itemPosition =>
                                itemPosition.Position.Equals(moved.FromPosition) && itemPosition.Item.Equals(moved.Item));
                    if (addedIndex >= 0)
                    {
                        _addedItems.RemoveAt(addedIndex);
                        // The updated add goes to the end of the list, so the order of added items
                        // can differ from the order in which they were reported.
                        _addedItems.Add(new ItemPosition {Item = moved.Item, Position = moved.ToPosition});
                    }

                    else
                    {
                        var movedIndex =
                            _movedItems.FindIndex(
                                itemFromToPosition =>
                                    itemFromToPosition.ToPosition.Equals(moved.FromPosition) &&
                                    itemFromToPosition.Item.Equals(moved.Item));
                        if (movedIndex >= 0)
                        {
                            var movedIfp = _movedItems[movedIndex];
                            _movedItems.RemoveAt(movedIndex);
                            // Chained moves: Y 1→4 then 4→6 becomes Y 1→6; a further 6→1 brings Y
                            // back to its start, so the move disappears.
                            if (!movedIfp.FromPosition.Equals(moved.ToPosition))
                                _movedItems.Add(new ItemFromToPosition
                                {
                                    Item = moved.Item,
                                    FromPosition = movedIfp.FromPosition,
                                    ToPosition = moved.ToPosition
                                });
                        }
                        else _movedItems.Add(moved);
                    }
                }
            }

            /// <summary>
            /// Pairs an item with one position for the add and remove lists.
            /// </summary>
            private struct ItemPosition
            {
                public TItem Item;
                public TPosition Position;

                /// <summary>
                /// A lazy iterator that stops at the end of the shorter input; the callers
                /// enumerate it right away.
                /// </summary>
                public static IEnumerable<ItemPosition> Zip(IEnumerable<TItem> items, IEnumerable<TPosition> positions)
                {
                    // The using blocks dispose both enumerators whether iteration finishes or is
                    // abandoned early.
                    using (var itemEnumerator = items.GetEnumerator())
                    using (var positionEnumerator = positions.GetEnumerator())
                        while (itemEnumerator.MoveNext() && positionEnumerator.MoveNext())
                            yield return new ItemPosition
                            {
                                Item = itemEnumerator.Current,
                                Position = positionEnumerator.Current
                            };
                }
            }

            /// <summary>
            /// Pairs an item with the position it left and the position it reached, for the move
            /// list.
            /// </summary>
            private struct ItemFromToPosition
            {
                public TItem Item;
                public TPosition FromPosition;
                public TPosition ToPosition;

                /// <summary>
                /// Stops as soon as any of the three inputs runs out; positions are paired by
                /// index, just as in ItemPosition.Zip.
                /// </summary>
                public static IEnumerable<ItemFromToPosition> Zip(IEnumerable<TItem> items,
                    IEnumerable<TPosition> fromPositions, IEnumerable<TPosition> toPositions)
                {
                    using (var itemEnumerator = items.GetEnumerator())
                    using (var fromPositionEnumerator = fromPositions.GetEnumerator())
                    using (var toPositionEnumerator = toPositions.GetEnumerator())
                        while (itemEnumerator.MoveNext() && fromPositionEnumerator.MoveNext() &&
                               toPositionEnumerator.MoveNext())
                            yield return new ItemFromToPosition
                            {
                                Item = itemEnumerator.Current,
                                FromPosition = fromPositionEnumerator.Current,
                                ToPosition = toPositionEnumerator.Current
                            };
                }
            }
        }
    }
}
