/*
 * Combines several contraction models into one model that asks each in turn, in the order they
 * were given, and returns the first non-null answer. It also exposes the inner models as a
 * read-only indexed list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core.Impl
{
    public class ContractionModelCollection : IReadOnlyList<IContractionModel>, IContractionModel
    {
        private readonly List<IContractionModel> _contractionModels;

        public ContractionModelCollection( params IEnumerable<IContractionModel> contractionModels )
        {
            // ToList copies the sequence once, so later changes to the caller's collection do not
            // change the lookup order.
            _contractionModels = contractionModels.ToList();
        }

        public string GetContraction( string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate )
        {
            // The first model that returns a non-null contraction wins, along with its usage and
            // resymbolate values, so earlier models take priority.
            foreach( var contractioModel in _contractionModels )
            {
                var contraction = contractioModel.GetContraction( firstWord, secondWord, out usage, out resymbolate );
                if( contraction != null )
                    return contraction;
            }

            // Reached when no model matches or the list is empty. The out values are reset so
            // callers get defaults alongside null.
            usage = ContractionUsage.Mandatory;
            resymbolate = false;

            return null;
        }

        public IEnumerable<string> GetMorphemes( string contraction )
        {
            // Same first-non-null rule as GetContraction; null means no model split the
            // contraction.
            foreach( var contractioModel in _contractionModels )
            {
                var morphemes = contractioModel.GetMorphemes( contraction );
                if( morphemes != null )
                    return morphemes;
            }

            return null;
        }

        public IEnumerator<IContractionModel> GetEnumerator()
        {
            return _contractionModels.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => _contractionModels.Count;

        public IContractionModel this[ int index ] => _contractionModels[ index ];
    }
}
