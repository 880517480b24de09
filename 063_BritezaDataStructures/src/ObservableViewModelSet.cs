/*
 * Keeps an unordered set of view models in step with an observable set of models, holding one view
 * model per model in a dictionary keyed by the model. Assigning Source builds view models for the
 * current models and announces the swap. The source's later events are then translated, model by
 * model, into events carrying view models. These events carry no indexes, and enumeration order is
 * the dictionary's, not the source's.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Briteza.DataStructures
{
    public class ObservableViewModelSet<TViewModel, TModel> : IReadOnlyCollection<TViewModel>, INotifyCollectionChanged
        where TViewModel : class
        where TModel : class
    {
        private readonly Func<TModel, TViewModel> _viewModelFactory;
        private IReadOnlyObservableSet<TModel> _source;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Model-to-view-model map. Model equality follows the model type's default comparer, and
        /// the values are what this collection enumerates and counts.
        /// </summary>
        private readonly Dictionary<TModel, TViewModel> _items = new Dictionary<TModel, TViewModel>();

        public ObservableViewModelSet(Func<TModel, TViewModel> viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// Returns null when no factory was given, so a model can map to a null view model.
        /// </summary>
        protected virtual TViewModel CreateViewModel(TModel model)
        {
            var item = (TViewModel)null;

            if (_viewModelFactory != null)
            {
                item = _viewModelFactory(model);
            }

            return item;
        }

        /// <summary>
        /// Setting the same reference again does nothing. Otherwise the old source is unhooked,
        /// view models are rebuilt for every model in the new one, and the handler is hooked last.
        /// Old view models are simply dropped; there is no destroy step here.
        /// </summary>
        public IReadOnlyObservableSet<TModel> Source 
        { 
            get
            {
                return _source;
            }
            set
            {
                if (_source != value)
                {
                    if (_source != null)
                    {
                        _source.CollectionChanged -= OnSourceCollectionChanged;
                    }

                    _source = value;

                    if (_source != null)
                    {
                        var priorItems = new List<TViewModel>(this);

                        _items.Clear();

                        foreach (var model in _source)
                        {
                            _items[model] = CreateViewModel(model);
                        }

                        var oldCount = priorItems.Count;
                        var newCount = Count;

                        // Event choice by count: old 2 and new 5 raise Replace with all new and
                        // all old view models, old 2 and new 0 raise Remove, old 0 and new 5 raise
                        // Add, and 0 to 0 raises nothing.
                        if (oldCount > 0 && newCount > 0)
                        {
                            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, 
																				 _items.Values.ToList(), 
																				 priorItems);
                            
                            OnCollectionChanged(eventArgs);
                        }
                        else if (oldCount > 0 && newCount == 0)
                        {
                            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, priorItems);
                            
                            OnCollectionChanged(eventArgs);
                        }
                        else if (oldCount == 0 && newCount > 0)
                        {
                            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, 
																				 _items.Values.ToList());
                            OnCollectionChanged(eventArgs);
                        }
                    }
                    else
                    {
                        // A null source clears the map with a Reset only if it held any view
                        // models.
                        if (Count != 0)
                        {
                            _items.Clear();

                            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

                            OnCollectionChanged(eventArgs);
                        }
                    }

                    if (_source != null)
                    {
                        _source.CollectionChanged += OnSourceCollectionChanged;
                    }
                }
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var removedItems = new List<TViewModel>();
            var addedItems = new List<TViewModel>();
            System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs = null;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // A model already in the map gets a new view model that overwrites the old
                    // one; the Add event lists every created view model.
                    foreach (TModel newItem in e.NewItems)
                    {
                        var viewModelItem = CreateViewModel(newItem);
                        _items[newItem] = viewModelItem;
                        addedItems.Add(viewModelItem);
                    }

                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems);
                    OnCollectionChanged(eventArgs);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Each removed model must already be in the map, because the indexer throws
                    // for an unknown key. Its view model is looked up before removal so the event
                    // can report it.
                    foreach (TModel removedItem in e.OldItems)
                    {
                        var viewModelRemovedItem = _items[removedItem];
                        removedItems.Add(viewModelRemovedItem);
                        _items.Remove(removedItem);
                    }

                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems);
                    OnCollectionChanged(eventArgs);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // Old models' view models are removed before new ones are created, so a model
                    // in both lists ends up with a fresh view model.
                    foreach (TModel removedItem in e.OldItems)
                    {
                        var viewModelRemovedItem = _items[removedItem];
                        removedItems.Add(viewModelRemovedItem);
                        _items.Remove(removedItem);
                    }
                    foreach (TModel newItem in e.NewItems)
                    {
                        var viewModelItem = CreateViewModel(newItem);
                        addedItems.Add(viewModelItem);
                        _items[newItem] = viewModelItem;
                    }

                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, addedItems, removedItems);
                    OnCollectionChanged(eventArgs);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // A Move changes nothing in the map; the listed models' view models are
                    // re-raised as Move with indexes 0 and 0. An ObservableSet source raises
                    // exactly such an event from SetModified, so item-changed signals reach
                    // view-level subscribers.
                    removedItems.AddRange(e.OldItems.Cast<TModel>().Select(m => _items[m]));
                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, removedItems, 0, 0);
                    OnCollectionChanged(eventArgs);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // Reset drops every view model; models present in the source afterwards are
                    // not mapped again here.
                    _items.Clear();

                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                    OnCollectionChanged(eventArgs);
                    break;
            }
        }

        public IEnumerator<TViewModel> GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count { get { return _items.Values.Count; } }

        /// <summary>
        /// Exceptions thrown by any handler are caught and ignored, so a failing subscriber cannot
        /// break the source update. When one handler throws, the later handlers in the same
        /// delegate list are skipped.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var collectionChanged = CollectionChanged;

            if (collectionChanged != null)
            {
                try
                {
                    collectionChanged(this, e);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
