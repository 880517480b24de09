namespace Brevity
{
    /// <summary>
    /// The engine's entry for a Charity sense, with the engine's own searchable mark.
    /// </summary>
    public class Sense
    {
        public Charity.Sense Token { get; }
        public int ID { get { return Token.ID; } }
        public bool IsSearchable { get; set; } = true;

        public Sense(Charity.Sense token)
        {
            Token = token;
        }
    }
}
