using System;

namespace Briteza.DataStructures
{
    /// <summary>
    /// Arithmetic on integer ranges, read as the half-open span [Location, Location + Length).
    /// </summary>
    public static class BritezaRangeExtensions
    {
        /// <summary>
        /// Moves the range by the offset and keeps its length, so (1,3) offset by -1 is (0,3).
        /// </summary>
        public static BritezaRange<int> Offset(this BritezaRange<int> range, int offset)
        {
            return new BritezaRange<int>(range.Location + offset, range.Length);
        }

        /// <summary>
        /// The shared part of both ranges: (4,5) and (6,10) give (6,3). Ranges that only touch
        /// give a zero-length range at the shared end, and disjoint ones give (0,0).
        /// </summary>
        public static BritezaRange<int> Intersect(this BritezaRange<int> range, BritezaRange<int> other)
        {
            var start = Math.Max(range.Location, other.Location);
            var end = Math.Min(range.Location + range.Length, other.Location + other.Length);
            if (end >= start)
            {
                return new BritezaRange<int>(start, end - start);
            }
            return new BritezaRange<int>(0, 0);
        }

        /// <summary>
        /// Spans both ranges and any gap between them: (0,3) and (5,2) give (0,7).
        /// </summary>
        public static BritezaRange<int> Union(this BritezaRange<int> range, BritezaRange<int> other)
        {
            var start = Math.Min(range.Location, other.Location);
            var end = Math.Max(range.Location + range.Length, other.Location + other.Length);
            return new BritezaRange<int>(start, end - start);
        }

        /// <summary>
        /// Cuts count elements off the start and keeps the end: (0,10) trimmed by 3 is (3,7).
        /// </summary>
        public static BritezaRange<int> TrimHead(this BritezaRange<int> range, int count)
        {
            return new BritezaRange<int>(range.Location + count, range.Length - count);
        }

        /// <summary>
        /// Cuts count elements off the end and keeps the start: (0,10) trimmed by 3 is (0,7).
        /// </summary>
        public static BritezaRange<int> TrimTail(this BritezaRange<int> range, int count)
        {
            return new BritezaRange<int>(range.Location, range.Length - count);
        }

        /// <summary>
        /// A zero or negative length counts as empty.
        /// </summary>
        public static bool IsEmpty(this BritezaRange<int> range)
        {
            return range.Length <= 0;
        }
    }
}
