namespace Charity
{
    /// <summary>
    /// One hit of a SearchBoss search or browse: a tag (for folder and tag hits) or a symbol with
    /// the sense and lexeme it was found through.
    /// </summary>
    public class SearchResult
    {
        public Tag LocalTag { get; set; }
        public Symbol LocalSymbol { get; set; }
        public Sense LocalSense { get; set; }
        public Lexeme LocalLexeme { get; set; }
        public string BestString { get; set; }
        public int MatchScore { get; set; }
        public ResultOriginEnum ResultOrigin { get; set; }
    }
}
