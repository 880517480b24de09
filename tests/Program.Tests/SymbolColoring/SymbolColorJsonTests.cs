/*
 * Tests the JSON form that AddSymbolColorConverters gives symbol colours. A colour set is stored
 * as an object keyed by role number, with unset roles left out; old property names are still read.
 * A person nests its colour sets as one JSON string, and a plain colour list is stored as bare
 * numbers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Interfaces;
using Briteza.SymbolColoring.Json;
using Xunit;

namespace Program.Tests.SymbolColoring
{
    /// <summary>
    /// The stored form of symbol colours, through the options Page, SymbolColorData and the symbol
    /// database build with AddSymbolColorConverters.
    /// </summary>
    public class SymbolColorJsonTests
    {
        /// <summary>
        /// Shared by every test, so each serializes and reads back with the same converters.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions().AddSymbolColorConverters();

        private static SymbolColor Color(uint rgb) => new SymbolColor(rgb);

        /// <summary>
        /// Lists the roles in key order 0 to 4 (skin, hair, interior line, eye, eye highlight), as
        /// decimal RGB or "-" when unset.
        /// </summary>
        private static string Roles(ISymbolPersonColors c) =>
            string.Join(",", new[] { c.SkinColor, c.HairColor, c.InteriorLineColor, c.EyeColor, c.EyeHighlightColor }.Select(x => x?.Rgb.ToString() ?? "-"));

        [Fact]
        public void PageSymbolColours_RoundTripUnderNumberKeys_LeavingUnsetColoursOut()
        {
            ISymbolPersonColors colors = new SymbolPersonColors(Color(0xf7d1a8), Color(0x613717), null, Color(0x101010), null);

            // Written as Page writes it (through the interface), read back as Page reads it.
            var json = JsonSerializer.Serialize(colors, Options);
            var read = JsonSerializer.Deserialize<SymbolPersonColors>(json, Options);

            // Keys follow the roles: skin 0xf7d1a8 is 16241064 under "0", hair 0x613717 is 6371095
            // under "1", and eye 0x101010 is 1052688 under "3"; the two nulls have no key.
            Assert.Equal("{\"0\":16241064,\"1\":6371095,\"3\":1052688}", json);
            Assert.True(read.Equals(colors));
        }

        [Theory]
        [InlineData("{\"SkinColor\":1,\"HairColor\":2,\"InteriorLineColor\":3,\"EyeColor\":4,\"EyeHighlightColor\":5}", "1,2,3,4,5")]
        [InlineData("{\"1\":-5,\"2\":4294967296,\"3\":7,\"9\":8}", "-,-,-,7,-")]
        [InlineData("{\"0\":1,\"SkinColor\":2}", "2,-,-,-,-")]
        [InlineData("{}", "-,-,-,-,-")]
        public void ColourSet_ReadsOldNames_AndSkipsValuesThatAreNotColours(string json, string roles)
        {
            Assert.Equal(roles, Roles(JsonSerializer.Deserialize<SymbolPersonColors>(json, Options)));
        }

        [Fact]
        public void Person_RoundTripsWithItsColourSetsNestedAsText()
        {
            var person = new SymbolPerson("adult", true, new[] { new SymbolPersonColors(Color(1), null, null, null, Color(2)) });

            var json = JsonSerializer.Serialize<ISymbolPerson>(person, Options);

            Assert.Equal("{\"Identifier\":\"adult\",\"Primary\":true,\"Colors\":\"[{\\u00220\\u0022:1,\\u00224\\u0022:2}]\"}", json);
            var read = JsonSerializer.Deserialize<SymbolPerson>(json, Options);
            Assert.Equal(("adult", true, "1,-,-,-,2"), (read.Identifier, read.Primary, Roles(read.Colors.Single())));
        }

        [Theory]
        [InlineData("{\"Name\":\"child\",\"IsPrimaryPerson\":true,\"Colors\":\"[{\\\"1\\\":9},{},{\\\"2\\\":-1}]\"}", "child", true, "-,9,-,-,-")]
        [InlineData("{\"Identifier\":\"child\"}", "child", false, "")]
        public void Person_ReadsOldNames_DropsColourSetsWithoutAColour_AndDefaultsMissingKeys(string json, string identifier, bool primary, string roles)
        {
            var person = JsonSerializer.Deserialize<SymbolPerson>(json, Options);

            Assert.Equal((identifier, primary), (person.Identifier, person.Primary));
            Assert.Equal(roles, string.Join(";", person.Colors.Select(Roles)));
        }

        [Fact]
        public void ColourList_RoundTripsAsNumbers_AndRejectsAnythingElse()
        {
            var colors = new List<SymbolColor> { Color(0xff0000), Color(0x0000ff) };

            var json = JsonSerializer.Serialize(colors, Options);

            // 0xff0000 is 16711680 and 0x0000ff is 255; a hex string is not accepted.
            Assert.Equal("[16711680,255]", json);
            Assert.Equal(colors, JsonSerializer.Deserialize<List<SymbolColor>>(json, Options));
            Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<List<SymbolColor>>("[\"#ff0000\"]", Options));
        }
    }
}
