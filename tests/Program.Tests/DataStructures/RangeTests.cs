using Briteza.DataStructures;
using Xunit;

namespace Program.Tests.DataStructures
{
    /// <summary>
    /// The text-range arithmetic that message-window formatting, selection and caret hit-testing
    /// rest on.
    /// </summary>
    public class RangeTests
    {
        private static BritezaRange<int> R(int location, int length) => new BritezaRange<int>(location, length);

        [Theory]
        [InlineData(4, 5, 6, 10, 6, 3, false)]   // a token and a text range overlapping
        [InlineData(0, 5, 3, 4, 3, 2, false)]    // clipped to a 5-code-point token
        [InlineData(2, 1, 0, 10, 2, 1, false)]   // a one-unit search range inside a line
        [InlineData(0, 3, 3, 2, 3, 0, true)]     // touching ranges share nothing
        [InlineData(0, 3, 7, 2, 0, 0, true)]     // disjoint ranges
        public void IntersectKeepsTheSharedPart(int al, int an, int bl, int bn, int location, int length, bool isEmpty)
        {
            var intersection = R(al, an).Intersect(R(bl, bn));

            Assert.Equal(R(location, length), intersection);
            Assert.Equal(isEmpty, intersection.IsEmpty());
            Assert.Equal(intersection, R(bl, bn).Intersect(R(al, an)));
        }

        [Fact]
        public void UnionSpansTheGapAndOffsetMovesTheRange()
        {
            Assert.Equal(R(0, 7), R(5, 2).Union(R(0, 3)));
            Assert.Equal(R(0, 3), R(1, 3).Offset(-1));
        }
    }
}
