using Snap.Core.Common;
using Xunit;

namespace Program.Tests.ViewModels
{
    /// <summary>
    /// The custom colour dialog splits a colour into hue, saturation and brightness with
    /// ToHSV_Double and rebuilds it with FromHSV_Double.
    /// </summary>
    public class CustomColorTests
    {
        [Theory]
        [InlineData(255, 0, 0, 0, 1, 1)]
        [InlineData(0, 0, 255, 240, 1, 1)]
        [InlineData(255, 0, 128, 329.88, 1, 1)]
        [InlineData(128, 128, 128, 0, 0, 0.502)]
        public void HsvSplit_MatchesAndRebuildsTheColour(int r, int g, int b, double hue, double saturation, double value)
        {
            var color = new BritezaColor(r, g, b);

            color.ToHSV_Double(out double h, out double s, out double v);

            Assert.Equal(hue, h, 2);
            Assert.Equal(saturation, s, 3);
            Assert.Equal(value, v, 3);
            var rebuilt = BritezaColor.FromHSV_Double(h, s, v);
            Assert.Equal((r, g, b), (rebuilt.R, rebuilt.G, rebuilt.B));
        }
    }
}
