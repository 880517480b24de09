/*
 * Maps words to symbol ids, and by id returns symbol image bytes or whether the symbol exists.
 */
namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasLanguageModel
	{
		int GetSymbolIdForWord(string word);

		byte[] GetSymbolImage(int librarySymbolId);

		bool HasSymbol(int librarySymbolId);
	}
}
