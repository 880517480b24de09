using System.Collections.Generic;
using System.Threading.Tasks;
using Brevity;

namespace BrevitySearch
{
    /// <summary>
    /// The engine's sound searches: the symbols of words that rhyme with a word, of words that
    /// sound like a parteme, and the exact parteme string of a text in a language.
    /// </summary>
    public interface IBrevityService
    {
        Task<List<SearchResult>> SearchRhymesWith(string word, BrevitySearchOptions options);

        Task<List<SearchResult>> SearchSoundsLike(string parteme, BrevitySearchOptions options);

        Task<string> GetExactPartemeString(string text, PelteMex.LWData.LanguageID? languageId);
    }
}
