namespace BrevitySearch
{
    /// <summary>
    /// The user's symbol preferences for the engine: the enabled libraries (LibraryInfo, names
    /// without "Library:"), the library families in order (StyleInfo) and the tertiary tag order
    /// (OrderInfo), each "|"-separated. IncludeExplicit and IncludeMature put the
    /// "Warning:Explicit" (symbols) and "Warning:Mature" (senses) tags into the filter, hiding
    /// what carries them.
    /// </summary>
    public class SymbolSearchPreferences
    {
        public string LibraryInfo { get; set; }
        public string StyleInfo { get; set; }
        public bool IncludeExplicit { get; set; }
        public bool IncludeMature { get; set; }
        public string OrderInfo { get; set; }
    }
}
