/*
 * Pairs a color read from a metafile with the stream offset of its first byte, so those bytes can
 * be found again.
 */
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Emf
{
    public readonly struct EmfWmfColorRecord : ISymbolColorData
    {
        public EmfWmfColorRecord(SymbolColor color, long streamPosition)
        {
            Color = color;
            StreamPosition = streamPosition;
        }
        public SymbolColor Color { get; }

        public long StreamPosition { get; }
    }
}
