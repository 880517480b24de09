namespace Brevity
{
    /// <summary>
    /// The engine's entry for a Charity symbol, with the engine's own searchable mark.
    /// </summary>
    public class Symbol
    {
        public Charity.Symbol Token { get; }
        public int ID { get { return Token.ID; } }
        public bool IsSearchable { get; set; } = true;

        public Symbol(Charity.Symbol token)
        {
            Token = token;
        }
    }
}
