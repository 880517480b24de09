using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Briteza.DataStructures;
using Xunit;

namespace Program.Tests.DataStructures
{
    /// <summary>
    /// How a mapped collection (the base of the page grid's collections) reports its changes, and
    /// how a transaction merges the changes made inside it.
    /// </summary>
    public class MappedCollectionNotificationTests
    {
        /// <summary>
        /// Reports changes the way the grid collections do, through the protected On... calls.
        /// </summary>
        private class Grid : NotifyMapppedCollectionChanged<string, int>
        {
            public void Added(string item, int at) => OnAddedItems(new[] { item }, new[] { at });
            public void Removed(string item, int at) => OnRemovedItems(new[] { item }, new[] { at });
            public void Moved(string item, int from, int to) => OnMovedItems(new[] { item }, new[] { from }, new[] { to });
        }

        /// <summary>
        /// Each event as text, read when it is raised because the same args object is sent again
        /// with another Action.
        /// </summary>
        private static List<string> Record(Grid grid)
        {
            var log = new List<string>();
            grid.MappedCollectionChanged += (sender, e) =>
            {
                switch (e.Action)
                {
                    case NotifyMappedCollectionChangedAction.Added:
                        log.Add("added " + string.Join(",", e.AddedItems.Zip(e.AddedPositions, (i, p) => $"{i}@{p}")));
                        break;
                    case NotifyMappedCollectionChangedAction.Removed:
                        log.Add("removed " + string.Join(",", e.RemovedItems.Zip(e.RemovedPositions, (i, p) => $"{i}@{p}")));
                        break;
                    case NotifyMappedCollectionChangedAction.Moved:
                        log.Add("moved " + string.Join(",", e.MovedItems.Select((i, n) => $"{i}@{e.FromPositions[n]}>{e.ToPositions[n]}")));
                        break;
                }
            };
            ((INotifyCollectionChanged)grid).CollectionChanged += (sender, e) => log.Add("collection " + e.Action);
            return log;
        }

        [Fact]
        public void OutsideATransactionEachChangeIsSentAtOnceMappedEventFirst()
        {
            var grid = new Grid();
            var log = Record(grid);

            grid.Added("A", 1);
            grid.Moved("A", 1, 2);
            grid.Removed("A", 2);

            Assert.Equal(new[]
            {
                "added A@1", "collection Add",
                "moved A@1>2", "collection Move",
                "removed A@2", "collection Remove"
            }, log);
        }

        [Fact]
        public void ATransactionSendsOnceInTheOrderRemovedMovedAdded()
        {
            var grid = new Grid();
            var log = Record(grid);

            grid.PerformTransaction(() =>
            {
                grid.Added("N", 9);
                grid.Moved("M", 5, 6);
                // A nested transaction merges into the outer one.
                grid.PerformTransaction(() => grid.Removed("R", 7));
                Assert.Empty(log);
            });

            Assert.Equal(new[]
            {
                "removed R@7", "collection Remove",
                "moved M@5>6", "collection Move",
                "added N@9", "collection Add"
            }, log);
        }

        [Theory]
        // Adding at 3 and removing at 3 cancel out.
        [InlineData("add X 3|remove X 3", "")]
        // Removing a moved item reports the removal from where it started.
        [InlineData("move M 1 4|remove M 4", "removed M@1")]
        // Chained moves become one move.
        [InlineData("move M 1 4|move M 4 7", "moved M@1>7")]
        // A move back to the start leaves nothing.
        [InlineData("move M 1 4|move M 4 1", "")]
        // Moving an added item is one add at the final position.
        [InlineData("add X 2|move X 2 5", "added X@5")]
        // A move of another item from an added position is kept apart.
        [InlineData("add X 2|move Y 2 5", "moved Y@2>5|added X@2")]
        public void ATransactionMergesChangesThatCancelOrChain(string steps, string expected)
        {
            var grid = new Grid();
            var log = Record(grid);

            grid.PerformTransaction(() =>
            {
                foreach (var step in steps.Split('|').Select(s => s.Split(' ')))
                {
                    if (step[0] == "add") grid.Added(step[1], int.Parse(step[2]));
                    else if (step[0] == "remove") grid.Removed(step[1], int.Parse(step[2]));
                    else grid.Moved(step[1], int.Parse(step[2]), int.Parse(step[3]));
                }
            });

            Assert.Equal(expected, string.Join("|", log.Where(l => !l.StartsWith("collection"))));
        }

        [Fact]
        public void TheFunctionFormReturnsTheResultAfterSending()
        {
            var grid = new Grid();
            var log = Record(grid);

            var result = grid.PerformTransaction(() =>
            {
                grid.Added("A", 1);
                return log.Count;
            });

            Assert.Equal(0, result);
            Assert.Equal(new[] { "added A@1", "collection Add" }, log);
        }

        [Fact]
        public void ChangesAfterATransactionThatThrewAreSentAtOnce()
        {
            var grid = new Grid();
            var log = Record(grid);

            Assert.Throws<InvalidOperationException>(() => grid.PerformTransaction(() =>
            {
                grid.Added("A", 1);
                throw new InvalidOperationException();
            }));
            grid.Added("B", 2);

            Assert.Equal(new[] { "added B@2", "collection Add" }, log);
        }
    }
}
