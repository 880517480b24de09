/*
 * Immutable integer point.
 */
namespace Briteza.Atlas.Types
{
    public struct BritezaAtlasPoint
    {
        public BritezaAtlasPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
    }
}
