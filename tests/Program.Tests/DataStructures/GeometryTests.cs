using System.Collections.Generic;
using Briteza.DataStructures;
using Xunit;

namespace Program.Tests.DataStructures
{
    /// <summary>
    /// The rectangle arithmetic that hit-testing, on-screen checks and layout rest on.
    /// </summary>
    public class GeometryTests
    {
        private static BritezaRect R(float left, float top, float width, float height) =>
            new BritezaRect(left, top, width, height);

        [Theory]
        // Overlapping rects give the shared part.
        [InlineData(0, 0, 10, 10, 5, 5, 10, 10, 5, 5, 5, 5, false)]
        // Rects that only touch give a zero-width rect on the shared edge, which is empty.
        [InlineData(0, 0, 10, 10, 10, 0, 5, 5, 10, 0, 0, 5, true)]
        // Disjoint rects give Empty.
        [InlineData(0, 0, 10, 10, 20, 20, 5, 5, 0, 0, 0, 0, true)]
        // One rect inside the other gives the inner one.
        [InlineData(0, 0, 100, 100, 30, 40, 20, 10, 30, 40, 20, 10, false)]
        public void IntersectKeepsTheSharedPartAndReportsNoOverlapAsEmpty(
            float al, float at, float aw, float ah, float bl, float bt, float bw, float bh,
            float l, float t, float w, float h, bool isEmpty)
        {
            var intersection = BritezaRect.Intersect(R(al, at, aw, ah), R(bl, bt, bw, bh));

            Assert.Equal(R(l, t, w, h), intersection);
            Assert.Equal(isEmpty, intersection.IsEmpty);
            Assert.Equal(intersection, BritezaRect.Intersect(R(bl, bt, bw, bh), R(al, at, aw, ah)));
        }

        [Theory]
        [InlineData(0, 0, 10, 10, true)]     // the rect itself
        [InlineData(0, 0, 0, 0, true)]       // a point on the top-left corner
        [InlineData(10, 10, 0, 0, true)]     // a point on the bottom-right corner
        [InlineData(2, 2, 8, 8, true)]       // flush with the right and bottom edges
        [InlineData(2, 2, 9, 8, false)]      // one unit past the right edge
        [InlineData(-1, 2, 3, 3, false)]     // starts left of the rect
        [InlineData(11, 5, 0, 0, false)]     // a point outside
        public void ContainsCountsSharedEdgesAsInside(float left, float top, float width, float height, bool expected)
        {
            Assert.Equal(expected, R(0, 0, 10, 10).Contains(R(left, top, width, height)));
        }

        [Fact]
        public void EmptyIsTheAllZeroRectAndZeroOrNegativeSizesAreEmpty()
        {
            Assert.True(BritezaRect.Empty.IsEmpty);
            Assert.Equal(default(BritezaRect), BritezaRect.Empty);
            Assert.True(R(5, 5, -3, 4).IsEmpty);
            Assert.True(R(5, 5, 4, 0).IsEmpty);
            Assert.False(R(5, 5, 0.5f, 0.5f).IsEmpty);
        }

        [Fact]
        public void RoundingRoundsEveryComponentAndFloorDropsFractions()
        {
            // Halves go to the even neighbour, as Math.Round does.
            Assert.Equal(R(12, 4, 20, 21), R(11.6f, 4.5f, 19.5f, 20.6f).Round());
            Assert.Equal(new BritezaPoint(2, -3), new BritezaPoint(1.5f, -3.4f).Round());
            Assert.Equal(new BritezaSize(10, 5), new BritezaSize(10.9f, 5.5f).Floor());
        }

        [Fact]
        public void EqualityComparesAllComponents()
        {
            var rect = R(1, 2, 3, 4);

            Assert.True(rect == R(1, 2, 3, 4));
            Assert.True(rect != R(1, 2, 3, 5));
            Assert.False(rect.Equals((object)R(1, 2, 4, 4)));
            Assert.Equal(rect.GetHashCode(), R(1, 2, 3, 4).GetHashCode());
            Assert.True(EqualityComparer<BritezaSize>.Default.Equals(new BritezaSize(1, 2), new BritezaSize(1, 2)));
            Assert.False(new BritezaPoint(1, 2).Equals(new BritezaPoint(2, 1)));
        }
    }
}
