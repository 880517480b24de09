/*
 * Exposes a highlighted button path as a length and button ids by index.
 */
namespace Snap.Core.DataModel.SearchEngine
{
    public interface IButtonHighlightSet
    {
        int GetPathLength();

        int GetButtonIdAt(int index);
    }
}
