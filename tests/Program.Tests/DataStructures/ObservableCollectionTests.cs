/*
 * Checks the collection types in Briteza.DataStructures by driving either a source or the
 * collection itself and recording each CollectionChanged args object raised. The view-model set
 * and the synchronized collection wrap each source model in a ViewModel and follow the source's
 * changes. The batch collection turns a group of adds or removes into one event. The suppressible
 * collection applies changes while its flag holds back their events. Each test asserts both the
 * resulting contents and the recorded actions or indices.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Briteza.DataStructures;
using Xunit;

namespace Program.Tests.DataStructures
{
    /// <summary>
    /// The observable collections that keep view models in step with their models, and the
    /// batch and suppressible collections behind selections and grid items.
    /// </summary>
    public class ObservableCollectionTests
    {
        private class Model
        {
            public Model(string name) { Name = name; }
            public string Name { get; }
        }

        /// <summary>
        /// Holds the model it was made from, so assertions can map view models back to their models
        /// by reference.
        /// </summary>
        private class ViewModel
        {
            public ViewModel(Model model) { Model = model; }
            public Model Model { get; }
        }

        /// <summary>
        /// Keeps the args objects themselves in the order they are raised, so tests can read
        /// Action, items and both starting indices afterwards.
        /// </summary>
        private static List<NotifyCollectionChangedEventArgs> Record(INotifyCollectionChanged source)
        {
            var log = new List<NotifyCollectionChangedEventArgs>();
            source.CollectionChanged += (sender, e) => log.Add(e);
            return log;
        }

        [Fact]
        public void AViewModelSetFollowsItsObservableSet()
        {
            var a = new Model("a");
            var b = new Model("b");
            var set = new ObservableSet<Model>(new[] { a });
            var viewModels = new ObservableViewModelSet<ViewModel, Model>(m => new ViewModel(m)) { Source = set };
            var log = Record(viewModels);

            set.Add(b);
            // Three changes, one event each: add b, mark a as modified, remove a. The set ends
            // holding only b.
            set.SetModified(new List<Model> { a });
            set.Remove(a);

            Assert.Equal(new[] { b }, viewModels.Select(vm => vm.Model));
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Move, NotifyCollectionChangedAction.Remove },
                log.Select(e => e.Action));
            // A modified model is relayed as a move of its own view model.
            Assert.Same(a, ((ViewModel)log[1].OldItems[0]).Model);
            Assert.Same(a, ((ViewModel)log[2].OldItems[0]).Model);
        }

        [Fact]
        public void ReplacingTheSourceOfAViewModelSetRebuildsItAndNullClearsIt()
        {
            var viewModels = new ObservableViewModelSet<ViewModel, Model>(m => new ViewModel(m))
            {
                Source = new ObservableSet<Model>(new[] { new Model("a") })
            };
            var log = Record(viewModels);
            var next = new ObservableSet<Model>(new[] { new Model("b"), new Model("c") });

            // Swapping in a source of two models raises one Replace whose NewItems holds their two
            // view models. Setting null then raises Reset and leaves the set empty.
            viewModels.Source = next;
            viewModels.Source = null;
            // The old source no longer reaches the view models.
            next.Add(new Model("d"));

            Assert.Empty(viewModels);
            Assert.Equal(new[] { NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Reset }, log.Select(e => e.Action));
            Assert.Equal(2, log[0].NewItems.Count);
        }

        [Fact]
        public void ASynchronizedCollectionMirrorsInsertsMovesAndRemovesAndDestroysRemovedItems()
        {
            var destroyed = new List<ViewModel>();
            var source = new ObservableCollection<Model> { new Model("a"), new Model("b") };
            var mirror = new ObservableSynchronizedCollection<ViewModel, Model>(m => new ViewModel(m), destroyed.Add);
            mirror.SetSource(source);
            var log = Record(mirror);

            // Source a,b becomes a,x,b (Add at 1), then x,b,a (Move from 0 to 2), then x,a (Remove
            // at 1, which drops b). An Add carries -1 as its old index and a Remove -1 as its new
            // one, and b's view model goes to the destroy callback.
            source.Insert(1, new Model("x"));
            source.Move(0, 2);
            source.RemoveAt(1);

            Assert.Equal(new[] { "x", "a" }, mirror.Select(vm => vm.Model.Name));
            Assert.Equal(new[] { "b" }, destroyed.Select(vm => vm.Model.Name));
            Assert.Equal(new[] { 1, 2, -1 }, log.Select(e => e.NewStartingIndex));
            Assert.Equal(new[] { -1, 0, 1 }, log.Select(e => e.OldStartingIndex));
        }

        [Fact]
        public void ABatchIsAddedOrRemovedWithOneEvent()
        {
            var collection = new BatchObservableCollection<string> { "a" };
            var log = Record(collection);

            // Three items added after a raise one Add starting at index 1.
            collection.Add(new[] { "b", "c", "d" });
            // A lazy query over the collection itself, as the editor's selection passes it.
            collection.Remove(collection.Where(s => s != "c"));
            // None of these items is present, so nothing changes and no event is raised; the log
            // stays at two entries.
            collection.Remove(new[] { "zz" });

            Assert.Equal(new[] { "c" }, collection);
            Assert.Equal(2, log.Count);
            Assert.Equal(new[] { "b", "c", "d" }, log[0].NewItems.Cast<string>());
            Assert.Equal(1, log[0].NewStartingIndex);
            // The expected a, b, d shows that every item the query matched is removed in one
            // event, even though the query reads the collection being changed.
            Assert.Equal(new[] { "a", "b", "d" }, log[1].OldItems.Cast<string>());
        }

        [Fact]
        public void SuppressedChangesStillApplyButRaiseNoCollectionChanged()
        {
            var collection = new SuppressibleObservableCollection<int> { 1 };
            var log = Record(collection);

            // The 2 is stored while the flag is set, yet only the Add of 3 reaches the log.
            collection.SuppressNotification = true;
            collection.Add(2);
            collection.SuppressNotification = false;
            collection.Add(3);

            Assert.Equal(new[] { 1, 2, 3 }, collection);
            Assert.Single(log);
        }
    }
}
