/*
 * Bridges the language model to ILanguageModelDelegate. Words map to numeric symbol ids, which are
 * wrapped as SYM references. Library symbol ids are parsed to numbers to fetch image bytes, and
 * those bytes are loaded into BritezaAtlasImageFactory.
 */
using System.Collections.Generic;

using PelteMex.Atom.Render;
using PelteMex.LWData;
using ProjectSys;

using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    internal sealed class BritezaAtlasLanguageModel : ILanguageModelDelegate
    {
        private readonly IBritezaAtlasLanguageModel _languageModel;

        public BritezaAtlasLanguageModel(IBritezaAtlasLanguageModel languageModel)
        {
            _languageModel = languageModel;
        }

        public SymbolReference GetBestSymbolRef(string word, MpsMediaCacheManager mediaCacheManager)
        {
            // Id 0, also used when there is no model, means no symbol; id 42 gives the reference
            // "SYM:42".
            var symbolId = _languageModel?.GetSymbolIdForWord(word) ?? 0;

            if (symbolId == 0)
            {
                return null;
            }

            return new SymbolReference("SYM:" + symbolId, 0, mediaCacheManager);
        }

        public SymbolReference GetBestSymbolRef(string word, SymbolateWordType wordsToSymbolate, List<string> wordList, MpsMediaCacheManager mediaCacheManager)
        {
            // The word type and word list are ignored.
            return GetBestSymbolRef(word, mediaCacheManager);
        }

        public List<SymbolReference> GetSymbolRefListForSymbolate(string word, SymbolReference additionalSymbolRef, MpsMediaCacheManager mediaCacheManager)
        {
            var symbolRefs = new List<SymbolReference>();

            var symbolRef = GetBestSymbolRef(word, mediaCacheManager);
            if (symbolRef != null)
            {
                symbolRefs.Add(symbolRef);
            }
            // The list ends with additionalSymbolRef, even if null, and then an empty reference,
            // so it has three entries when a symbol is found and two otherwise.
            symbolRefs.Add(additionalSymbolRef);
            symbolRefs.Add(new SymbolReference());

            return symbolRefs;
        }

        public IImage GetImage(string librarySymbolId, int index)
        {
            // "FnName::<id>"
            string[] arrayID = librarySymbolId.Split(new string[] { "::" }, System.StringSplitOptions.None);
            if (arrayID.Length == 2)
            {
                // Only a string with exactly one separator is stripped, so "Fn::42" becomes "42";
                // the index argument is not used.
                librarySymbolId = arrayID[1];
            }

            byte[] imageBytes = null;
            try
            {
                // Non-numeric ids and model errors are swallowed and treated as no image.
                imageBytes = _languageModel?.GetSymbolImage(int.Parse(librarySymbolId));
            }
            catch (System.Exception) { }

            if (imageBytes == null || imageBytes.Length == 0)
            {
                return null;
            }

            var image = new BritezaAtlasImageFactory();
            // The load result is not checked; the returned image's IsValid reflects whether
            // loading worked.
            image.LoadFromByteArray(imageBytes);
            return image;
        }

        public IImage[] GetImages(string librarySymbolId)
        {
            var image = GetImage(librarySymbolId, 0);
            return image == null ? null : new IImage[] { image };
        }

        public bool HasSymbolRecord(string librarySymbolId)
        {
            if (librarySymbolId.Contains("::"))
            {
                var parts = librarySymbolId.Split(new string[] { "::" }, System.StringSplitOptions.None);
                // Takes the text after the first separator; anything after a second separator is
                // dropped.
                librarySymbolId = parts.Length == 0 ? "0" : parts[1];
            }

            try
            {
                // True only when a model exists and reports the symbol; a parse failure returns
                // false.
                return _languageModel?.HasSymbol(int.Parse(librarySymbolId)) == true;
            }
            catch (System.Exception)
            {
            }

            return false;
        }
    }
}
