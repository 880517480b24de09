/*
 * Read-only lookup from a string key to a string value.
 */
namespace Briteza.LanguageModel.Core
{
	public interface IWordMap
	{
		string this[string key] { get; }
	}
}
