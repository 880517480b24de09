/*
 * Checks how the people in an SVG symbol are found by their palette colours and then recoloured.
 * SvgSymbolPeopleAnalyzer groups skin, hair and interior-line colours into people.
 * ColorReplacementHelper builds an old-to-new colour map from chosen colours, and
 * SvgSymbolColorReplacer rewrites the SVG text from that map. SymbolPeopleColorReplacer joins the
 * analyzer and the replacer for the hot-colour and auto-diversity paths. The expected outputs are
 * exact strings, so any change in how colours are written, such as letter case or notation, breaks
 * these tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Svg;
using Xunit;

namespace Program.Tests.SymbolColoring
{
    /// <summary>
    /// Recolouring the people in a symbol: the SVG colourer joined with the shared colouring rules.
    /// </summary>
    public class SymbolRecoloringTests
    {
        // PCS palette colours: two skins, a hair and an interior line.
        private const string SkinA = "f7d1a8";
        private const string SkinB = "ce976d";
        private const string Hair = "613717";
        private const string Line = "a67c52";

        private static byte[] Svg(string body) => Encoding.UTF8.GetBytes($"<svg>{body}</svg>");

        private static string Text(byte[] data) => Encoding.UTF8.GetString(data);

        private static SymbolColor Color(uint rgb) => new SymbolColor(rgb);

        /// <summary>
        /// The analyzer and the replacer are built fresh on each call, so no state carries over
        /// between tests.
        /// </summary>
        private static SymbolPeopleColorReplacer NewSvgReplacer() =>
            new SymbolPeopleColorReplacer(new SvgSymbolPeopleAnalyzer(new PCSColorPalette()), new SvgSymbolColorReplacer());

        [Fact]
        public void ChosenSkinAndHairReplaceThePersonsColoursAndDarkenTheInteriorLines()
        {
            // One person is drawn here: a SkinA fill with an interior-line stroke, plus a hair
            // path. The white path belongs to no person and must come out unchanged.
            var svg = Svg($"<path style=\"fill:#{SkinA};stroke:#{Line};\"/><path fill=\"#{Hair}\"/><path style=\"fill:white;\"/>");
            var info = new SymbolColorInfoProvider(new SvgSymbolPeopleAnalyzer(new PCSColorPalette())).GetSymbolColorInfo(7, svg);

            var replacements = new Dictionary<SymbolColor, SymbolColor>();
            // Maps the person's skin to e8b48f and hair to 020201. The nulls leave the interior
            // line and the other colours out of the map at this step.
            ColorReplacementHelper.AddReplacementColors(info.People[0], new SymbolPersonColors(Color(0xe8b48f), Color(0x020201), null, null, null), replacements);
            // Runs after the skin is mapped, because the line colour is derived from the replaced
            // skin: a shift of -0.4 turns a67c52 into 826550, as asserted below.
            ColorReplacementHelper.AddReplacementInteriorLineColors(info.People, replacements, -0.4f);
            var result = new SvgSymbolColorReplacer().ReplaceColors(svg, replacements);

            Assert.Equal("<svg><path style=\"fill:#e8b48f;stroke:#826550;\"/><path fill=\"#020201\"/><path style=\"fill:white;\"/></svg>", Text(result));
        }

        [Theory]
        [InlineData("fill:#abc;", new uint[] { 0xaabbcc })]
        [InlineData("#a1b2c3", new uint[] { 0xa1b2c3 })]
        [InlineData("stroke:rgb(10, 20, 30)", new uint[] { 0x0a141e })]
        [InlineData("rgb(100%, 50%, 0%)", new uint[] { 0xff8000 })]
        [InlineData("fill:nosuchcolour;#zzz", new uint[0])]
        // Found by notation, hex first, not by position.
        [InlineData("fill:red;stroke:#00f;", new uint[] { 0x0000ff, 0xff0000 })]
        public void SvgColoursAreFoundInEveryNotation(string text, uint[] expected)
        {
            // unique: false keeps every match, so the assertion sees both the count and the order
            // of the found colours.
            var colors = new SvgColorFinder().FindColors(Encoding.UTF8.GetBytes(text), unique: false);

            Assert.Equal(expected, colors.Select(c => c.Color.Rgb));
        }

        [Fact]
        public void SvgReplacementWritesHexWhateverTheNotationAndKeepsUnmappedColours()
        {
            // Blue appears in three notations: #00f, rgb(0,0,255) and uppercase #0000FF. All three
            // must hit the single 0000ff key, while #010203 has no entry in the map.
            var svg = Svg("<p style=\"fill:red;stroke:#00f;\"/><p fill=\"rgb(0,0,255)\"/><p fill=\"#0000FF\"/><p fill=\"#010203\"/>");
            var map = new Dictionary<SymbolColor, SymbolColor> { [Color(0x0000ff)] = Color(0xabcdef), [Color(0xff0000)] = Color(0x123456) };

            var result = new SvgSymbolColorReplacer().ReplaceColors(svg, map);

            // Each replaced colour is written as lowercase six-digit hex, even where the input was
            // a name or rgb(). The unmapped colour keeps its original text.
            Assert.Equal("<svg><p style=\"fill:#123456;stroke:#abcdef;\"/><p fill=\"#abcdef\"/><p fill=\"#abcdef\"/><p fill=\"#010203\"/></svg>", Text(result));
        }

        [Fact]
        public void EachSecondColourOfARoleMakesAnotherPerson()
        {
            var finder = new SvgSymbolPeopleAnalyzer(new PCSColorPalette());

            // Two distinct skin colours give two people. The single hair colour and the single
            // line colour go to the first person only.
            var people = finder.GetPeopleForSymbol(1, Svg($"<path fill=\"#{SkinA}\"/><path fill=\"#{SkinB}\"/><path style=\"fill:#{Hair};stroke:#{Line};\"/>"));

            Assert.Equal(2, people.Count);
            var first = people[0].Colors.Single();
            Assert.Equal(new SymbolColor?[] { Color(0xf7d1a8), Color(0x613717), Color(0xa67c52) }, new[] { first.SkinColor, first.HairColor, first.InteriorLineColor });
            var second = people[1].Colors.Single();
            Assert.Equal(new SymbolColor?[] { Color(0xce976d), null, null }, new[] { second.SkinColor, second.HairColor, second.InteriorLineColor });
            // With no people colours, the analyzer returns null rather than an empty list.
            Assert.Null(finder.GetPeopleForSymbol(1, Svg("<path style=\"fill:white;\"/>")));
        }

        [Fact]
        public void SharedInteriorLineFollowsTheDarkestReplacedSkin()
        {
            var people = new[]
            {
                new SymbolPerson(null, true, new[] { new SymbolPersonColors(Color(0xf7d1a8), null, Color(0xa67c52), null, null) }),
                new SymbolPerson("second", false, new[] { new SymbolPersonColors(Color(0xce976d), null, Color(0xa67c52), null, null) })
            };
            // Both skins are replaced, the second with the darker bb7750. The shared line colour
            // a67c52 is not yet in the map.
            var replacements = new Dictionary<SymbolColor, SymbolColor> { [Color(0xf7d1a8)] = Color(0xf5d1b1), [Color(0xce976d)] = Color(0xbb7750) };

            // No shift is passed, so the default applies, and the shared line maps to 553624.
            ColorReplacementHelper.AddReplacementInteriorLineColors(people, replacements);

            Assert.Equal(Color(0x553624), replacements[Color(0xa67c52)]);
            // A shift of 1.5 is rejected, while the -0.4 used earlier is accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => ColorReplacementHelper.AddReplacementInteriorLineColors(people, replacements, 1.5f));
        }

        [Fact]
        public void HotColoursMarkEachPersonAndASymbolWithoutPeopleIsReturnedAsIs()
        {
            var replacer = NewSvgReplacer();

            var result = replacer.ReplaceWithHotColors(1, Svg($"<path fill=\"#{SkinA}\"/><path fill=\"#{SkinB}\"/><path fill=\"#{Hair}\"/>"));

            // Each role gets a fixed marker colour: the first skin becomes 00ff00, the second skin
            // ccff00 and the hair ff00ff.
            Assert.Equal("<svg><path fill=\"#00ff00\"/><path fill=\"#ccff00\"/><path fill=\"#ff00ff\"/></svg>", Text(result));
            var noPeople = Svg("<path fill=\"#ffffff\"/>");
            // Assert.Same checks that, with no people, the input array itself comes back rather
            // than a copy.
            Assert.Same(noPeople, replacer.ReplaceWithHotColors(1, noPeople));
        }

        [Fact]
        public void AutoDiverseColoursComeFromTheSymbolId()
        {
            var result = NewSvgReplacer().ReplaceWithAutoDiverseColors(0, Svg($"<path style=\"fill:#{SkinA};stroke:#{Line};\"/><path fill=\"#{Hair}\"/>"));

            // Id 0: first skin of the table, hair from the first slot of its row (red), lines darkened.
            Assert.Equal("<svg><path style=\"fill:#f5d1b1;stroke:#8f7a67;\"/><path fill=\"#971f28\"/></svg>", Text(result));
        }

        [Theory]
        // Marker skin and hair: skin is id % 6, hair drawn from that skin's row.
        [InlineData(14u, 0xFE79FEL, 0xFE79FEL, 0xd39e7cL, 0x573f34L)]
        // A chosen skin is kept and picks the hair row of the nearest table skin.
        [InlineData(14u, 0x7a4320L, 0xFE79FEL, 0x7a4320L, 0x020201L)]
        // Without the marker the seeds pass through.
        [InlineData(14u, 0x123456L, -1L, 0x123456L, -1L)]
        public void AutoDiversityPicksSkinAndHairOnlyForTheMarker(uint symbolId, long skinSeed, long hairSeed, long skin, long hair)
        {
            // InlineData cannot hold a SymbolColor?, so colours are passed as long values, and any
            // negative value means no colour.
            SymbolColor? ColorOrNull(long rgb) => rgb < 0 ? null : Color((uint)rgb);

            // For the marker row, symbol 14 gives 14 % 6 = 2, so the skin becomes the table skin
            // at index 2 (d39e7c), and the hair 573f34 comes from that skin's row.
            var colors = AutoDiversity.GetSymbolColorsForSymbolId(symbolId, ColorOrNull(skinSeed), ColorOrNull(hairSeed));

            Assert.Equal(ColorOrNull(skin), colors.SkinColor);
            Assert.Equal(ColorOrNull(hair), colors.HairColor);
        }
    }
}
