using System.Globalization;

namespace Briteza.Atlas.Interfaces
{
	/// <summary>
	/// Turns string keys such as BritezaAtlasStringKeys values into display text.
	/// </summary>
	public interface IBritezaAtlasTranslationService
	{
		string Translate(string key);

		CultureInfo GetCultureInfo();
	}
}
