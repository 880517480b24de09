using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core
{
    /// <summary>
    /// An inflector that contains an ordered collection of inflectors. When the TryInflect method is called, the
    /// composite inflector walks its list of child inflectors, calling their TryInflect methods. As soon as one
    /// inflector returns an inflected WordToken, the loop terminates, and the inflected WordToken is returned to
    /// the caller.
    /// <para />
    /// Composite inflectors can be nested.
    /// </summary>
    /// <seealso cref="IInflector" />
    public class CompositeInflector : IInflector
    {
        /// <summary>
        /// Union of every child's PosClassNames, built on first read; null means stale, so Add and
        /// Remove reset it and the next read rebuilds it.
        /// </summary>
        private HashSet<string> _cachedPosClassNames;

        private readonly List<IInflector> _inflectors = new List<IInflector>();

        public CompositeInflector(ILanguageModel languageModel, string name = null, string description = null)
        {
            LanguageModel = languageModel;
            Name = name ?? LanguageModel.Name + ":Composite";
            Description = description ?? LanguageModel.Name + ":Composite Inflector";
        }

        public ILanguageModel LanguageModel { get; }

        public string Name { get; }
        public string Description { get; }

        public HashSet<string> PosClassNames => _cachedPosClassNames ?? (_cachedPosClassNames = new HashSet<string>(_inflectors.SelectMany(inf => inf.PosClassNames)));

        public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
        {
            // Select is lazy, so inflectors after the first non-null result are never called; with
            // no children, or when all return null, the result is null.
            return _inflectors.Select(inflector => inflector.TryInflect(wordToken, noInPlace)).FirstOrDefault(result => result != null);
        }

        /// <summary>
        /// Add an inflector, but only if that inflector shares the same LanguageModel as this composite inflector.
        /// <para />
        /// If the optional <paramref name="posClassExclusive">posClassExclusive</paramref> bool is true, then the provided
        /// inflector will replace all preexisting inflectors in this composite which share at least one PosClass
        /// (Part of Speech Class) in common with the provided inflector. With the default value of posClassExclusive,
        /// if multiple inflectors see the same PosClass, they will be invoked in order of most recent addition first.
        /// </summary>
        public void Add(IInflector inflector, bool posClassExclusive)
        {
            // An inflector bound to a different language model is silently dropped; for interface
            // operands this is a reference comparison.
            if (inflector.LanguageModel != LanguageModel) return;

            if (posClassExclusive)
            {
                // With posClassExclusive, any child sharing even one PosClass name is removed,
                // including one whose other classes no longer get a handler.
                _inflectors.RemoveAll(inf => inf.PosClassNames.Overlaps(inflector.PosClassNames));
            }

            // Inserting at the front makes the newest inflector win over older ones for the same
            // input.
            _inflectors.Insert(0, inflector);
            _cachedPosClassNames = null;
        }

        public bool Remove(IInflector inflector)
        {
            if (!_inflectors.Remove(inflector)) return false;
            _cachedPosClassNames = null;
            return true;
        }
    }
}
