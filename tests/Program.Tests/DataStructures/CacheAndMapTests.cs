/*
 * Covers the caches, the two-way Map, the keyed collection and the grouping from
 * Briteza.DataStructures. Each test feeds in a few values and checks lookups, factory calls,
 * removal and duplicate handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Xunit;

namespace Program.Tests.DataStructures
{
    /// <summary>
    /// The object caches, the two-way map and the keyed collections.
    /// </summary>
    public class CacheAndMapTests
    {
        [Fact]
        public void ObjectCacheRunsTheFactoryOncePerKeyEvenForNull()
        {
            // With a case-insensitive comparer, "Key" and "KEY" reach the same entry, so the
            // second factory never runs.
            IObjectCache<string, object> cache = new ObjectCache<string, object>(StringComparer.OrdinalIgnoreCase);
            var calls = 0;
            var value = new object();

            Assert.Same(value, cache.Get("Key", () => { calls++; return value; }));
            Assert.Same(value, cache.Get("KEY", () => { calls++; return new object(); }));
            // A null from the factory is stored like any other value. The second "none" lookup
            // skips its factory, so calls ends at 2: one for "Key" and one for the first "none".
            Assert.Null(cache.Get("none", () => { calls++; return null; }));
            Assert.Null(cache.Get("none", () => { calls++; return new object(); }));
            // The indexer only looks up a key; a missing key gives null.
            Assert.Null(cache["missing"]);
            Assert.Equal(2, calls);
        }

        [Fact]
        public void RecentObjectCacheKeepsOnlyTheLastSizeMinusOneValuesInItsRecentList()
        {
            var cache = new RecentObjectCache<int, string>(3);
            var values = new[] { "a", "b", "c" };
            foreach (var i in Enumerable.Range(0, 3))
                cache.Get(i, () => values[i]);

            // Reaching the size evicts the oldest, so "a" has left the recent list while the
            // weak cache still finds it.
            Assert.Same(values[0], cache[0]);
            // Remove answers false for key 0, which is no longer in the recent list, yet the
            // indexer returns null for it afterwards.
            Assert.False(cache.Remove(0));
            Assert.Null(cache[0]);
            Assert.True(cache.Remove(2));
            // Only key 1 is left after key 2 is removed, so the recent list held 1 and 2.
            Assert.Equal(new[] { 1 }, cache.Keys());
        }

        [Fact]
        public void WeakObjectCacheWithoutAFactoryOnlyLooksUp()
        {
            var cache = new WeakObjectCache<int, string>();

            // A missing key with a null factory gives null and stores nothing, so the next call
            // still runs its factory.
            Assert.Null(cache.Get(1, null));
            Assert.Equal("x", cache.Get(1, () => "x"));
            Assert.Equal("x", cache.Get(1, null));
        }

        [Fact]
        public void MapLooksUpBothWaysAndRefusesADuplicateOnEitherSide()
        {
            var map = new Map<string, int>();
            map.Add("red", 1);
            map.Add("blue", 2);

            Assert.True(map.TryGetValue("blue", out int number));
            Assert.Equal(2, number);
            Assert.True(map.TryGetValue(1, out string name));
            Assert.Equal("red", name);
            Assert.False(map.TryGetValue(3, out string _));
            // Reverse is keyed by number and lists its values in the order they were added.
            Assert.Equal(new[] { "red", "blue" }, map.Reverse.Values);

            // A repeated value or a repeated key throws ArgumentException, and the failed Add
            // leaves nothing behind on either side.
            Assert.Throws<ArgumentException>(() => map.Add("green", 1));
            Assert.Throws<ArgumentException>(() => map.Add("red", 3));
            Assert.False(map.Forward.ContainsKey("green"));
            Assert.False(map.Reverse.ContainsKey(3));
        }

        [Fact]
        public void KeyedCollectionFindsItemsByTheSelectedKeyUnderItsComparer()
        {
            // The key is the first letter, compared without case, so "B" finds "berry", and
            // "avocado" clashes with "apple" on key "a".
            var collection = new ConcreteKeyedCollection<string, string>(StringComparer.OrdinalIgnoreCase, s => s.Substring(0, 1)) { "apple", "berry" };

            Assert.Equal("berry", collection["B"]);
            Assert.True(collection.TryGetValue("A", out var apple));
            Assert.Equal("apple", apple);
            Assert.Throws<ArgumentException>(() => collection.Add("avocado"));
        }

        [Fact]
        public void AGroupTakesOnlyElementsWithItsKey()
        {
            // The group's key comes from its first element: "one" has length 3. "two" has the same
            // length and is taken, while "three" has length 5 and is refused.
            var group = new ConcreteGrouping<int, string>("one", s => s.Length);

            Assert.True(group.TryAdd("two"));
            Assert.False(group.TryAdd("three"));
            Assert.Equal(3, group.Key);
            Assert.Equal(new[] { "one", "two" }, group);
        }
    }
}
