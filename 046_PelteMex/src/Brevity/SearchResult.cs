namespace Brevity
{
    /// <summary>
    /// One hit of the engine: a symbol with the sense it stands for, or a tag; the text it is shown
    /// by and how well it matched.
    /// </summary>
    public class SearchResult
    {
        public Symbol Symbol { get; set; }
        public Sense Sense { get; set; }
        public Charity.Tag Tag { get; set; }
        public string BestString { get; set; }
        public float DegreeOfMatch { get; set; }
        public ResultOriginEnum ResultOrigin { get; set; }
    }
}
