/*
 * Checks the Atlas value types: how colour channels pack into a signed ARGB int, how rect hit
 * testing treats edge points, and how rect intersection and union work.
 */
using Briteza.Atlas.Types;
using Xunit;

namespace Program.Tests.Atlas
{
    public class AtlasTypesTests
    {
        [Fact]
        public void ColourChannelsPackIntoArgbAndBack()
        {
            // An alpha of 128 or more makes ARGB negative; the channels must still read back.
            var color = new BritezaAtlasColor(0xC8E50010u);
            Assert.Equal((200, 229, 0, 16), (color.A, color.R, color.G, color.B));

            color.G = 0x7F;
            // The expected value needs unchecked because 0xC8E57F10 is above int.MaxValue, so the
            // ARGB int is negative.
            Assert.Equal(unchecked((int)0xC8E57F10u), color.ARGB);
            Assert.Equal(unchecked((int)0xFF102030u), new BritezaAtlasColor(255, 16, 32, 48).ARGB);
        }

        [Theory]
        [InlineData(15, 15, true)]
        [InlineData(10, 15, false)]
        [InlineData(30, 15, false)]
        [InlineData(29, 39, true)]
        public void HitTestingExcludesTheRectsEdges(int x, int y, bool inside)
        {
            // The rect covers x 10..30 and y 10..40. The left edge (10,15) and the right edge
            // (30,15) fall outside, while (29,39) is the last point inside.
            Assert.Equal(inside, new BritezaAtlasRect(10, 10, 20, 30).Contains(new BritezaAtlasPoint(x, y)));
        }

        [Fact]
        public void DisjointRectsIntersectToEmpty()
        {
            var a = new BritezaAtlasRect(0, 0, 10, 10);
            Assert.Equal(new BritezaAtlasRect(5, 5, 5, 5), BritezaAtlasRect.Intersect(a, new BritezaAtlasRect(5, 5, 20, 20)));
            Assert.True(BritezaAtlasRect.Intersect(a, new BritezaAtlasRect(20, 0, 5, 5)).IsEmpty);
            // The union of two rects that do not meet spans the gap between them: x runs from 0 to
            // 20 + 5 = 25.
            Assert.Equal(new BritezaAtlasRect(0, 0, 25, 10), BritezaAtlasRect.Union(a, new BritezaAtlasRect(20, 0, 5, 5)));
        }
    }
}
