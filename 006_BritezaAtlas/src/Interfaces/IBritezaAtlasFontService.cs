/*
 * Extends ICultureFontService with a check that a font family is supported and a lookup of that
 * family's path.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasFontService : ICultureFontService
	{
		bool IsFontFamilySupported(string familyName);

		string GetFontFamilyPath(string familyName);
	}
}
