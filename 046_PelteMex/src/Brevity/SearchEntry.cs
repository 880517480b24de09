using System.Text.RegularExpressions;

namespace Brevity
{
    /// <summary>
    /// What the engine searches for: the term as matched and as typed, how to match it, and a
    /// pattern when the term is one. Internal, so that the parts that import Brevity beside
    /// PelteMex.LWData see only LWData's SearchEntry.
    /// </summary>
    internal class SearchEntry
    {
        public string SearchTerm { get; set; }
        public string LiteralSearchTerm { get; set; }
        public SearchTypeEnum SearchType { get; set; }
        public Regex SearchRegex { get; set; }
    }
}
