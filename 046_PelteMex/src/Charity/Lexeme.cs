namespace Charity
{
    /// <summary>
    /// One word of a parteme in one of its meanings; it links to the senses it says.
    /// </summary>
    public class Lexeme : Token
    {
        public string Lemma { get; set; }

        public int Frequency { get; set; }

        public int Flags { get; set; }

        public Parteme ParentParteme { get; set; }

        public Sense[] Senses { get; set; }

        public int SenseCount => Senses == null ? 0 : Senses.Length;

        public Lexeme(int id) : base(id)
        {
        }

        public bool HasSenseByID(int senseID)
        {
            if (Senses != null)
                foreach (Sense sense in Senses)
                    if (sense.ID == senseID)
                        return true;
            return false;
        }

        /// <summary>
        /// Links the sense once. Unless noReciprocation is set, the sense links back to this lexeme.
        /// </summary>
        public void AddSense(Sense sense, bool noReciprocation)
        {
            if (!HasSenseByID(sense.ID))
                Senses = Symbol.Append(Senses, sense);
            if (!noReciprocation)
                sense.AddLexeme(this, true);
        }
    }
}
