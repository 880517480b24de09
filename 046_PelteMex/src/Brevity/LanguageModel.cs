using System.Collections.Generic;

namespace Brevity
{
    /// <summary>
    /// The engine's symbols and senses, one entry for each symbol and sense the Charity bosses
    /// hold, found by ID.
    /// </summary>
    public class LanguageModel
    {
        private readonly Dictionary<int, Symbol> _symbols = new Dictionary<int, Symbol>();
        private readonly Dictionary<int, Sense> _senses = new Dictionary<int, Sense>();

        public IEnumerable<Symbol> Symbols { get { return _symbols.Values; } }
        public IEnumerable<Sense> Senses { get { return _senses.Values; } }

        public LanguageModel(Charity.SymbolBoss symbolBoss, Charity.SenseBoss senseBoss)
        {
            if (symbolBoss != null)
            {
                foreach (Charity.Symbol symbol in symbolBoss)
                {
                    _symbols[symbol.ID] = new Symbol(symbol);
                }
            }
            if (senseBoss != null)
            {
                foreach (Charity.Sense sense in senseBoss)
                {
                    _senses[sense.ID] = new Sense(sense);
                }
            }
        }

        /// <summary>
        /// Null when the model has no symbol of that ID.
        /// </summary>
        public Symbol GetSymbol(int symbolID)
        {
            Symbol symbol;
            return _symbols.TryGetValue(symbolID, out symbol) ? symbol : null;
        }

        /// <summary>
        /// Null when the model has no sense of that ID.
        /// </summary>
        public Sense GetSense(int senseID)
        {
            Sense sense;
            return _senses.TryGetValue(senseID, out sense) ? sense : null;
        }
    }
}
