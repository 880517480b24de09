/*
 * Immutable integer width and height pair.
 */
namespace Briteza.Atlas.Types
{
    public struct BritezaAtlasSize
    {
        public BritezaAtlasSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
