/*
 * Maps code point indices, singly with a side choice or as a range, to CharacterRegion values.
 */
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public interface ICharacterRegionDelegate
    {
        CharacterRegion GetCharacterRegion(int codePointIndex, bool trailingSideOfCharacter);

        CharacterRegion[] GetCharacterRegions(BritezaRange<int> codePointRange);
    }
}
