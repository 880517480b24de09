namespace ATUtility
{
    /// <summary>
    /// One inflected form of a word; SymbolBoss.VerifyInflectionRoot looks its MorphedWord up in
    /// the symbol search dictionary.
    /// </summary>
    public class Inflection
    {
        public string MorphedWord { get; set; }
    }
}
