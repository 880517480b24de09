/*
 * Builds a comparer for a culture, sorts the expected list after reversing it, and checks that the
 * original order comes back, so the order follows the culture's collation. For example, Swedish
 * puts "ärta" and "öga" after "zebra", while German sorts "ärger" and "öl" before "zebra".
 */
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.Core;
using Xunit;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// Word lists are sorted by the language's own collation, not by code values.
    /// </summary>
    public class LanguageStringComparerTests
    {
        [Theory]
        [InlineData("sv-SE", CompareOptions.None, "zebra|ärta|öga")]
        [InlineData("de-DE", CompareOptions.None, "ärger|öl|zebra")]
        [InlineData("en-US", CompareOptions.IgnoreCase, "apple|Banana|cherry")]
        public void SortsByTheCulturesCollation(string culture, CompareOptions options, string expected)
        {
            var comparer = new LanguageUtilities.LanguageStringComparer(new CultureInfo(culture), options);

            // Reversing first means the list reaches OrderBy out of order.
            var sorted = expected.Split('|').Reverse().OrderBy(w => w, comparer);

            Assert.Equal(expected, string.Join("|", sorted));
        }
    }
}
