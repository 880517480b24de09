/*
 * Immutable text metrics: height, width, ascent and descent, all as floats.
 */
namespace Briteza.Atlas.Types
{
    public struct BritezaAtlasTextMeasurement
    {
        public BritezaAtlasTextMeasurement(float height, float width, float ascent, float descent)
        {
            Height = height;
            Width = width;
            Ascent = ascent;
            Descent = descent;
        }

        public float Height { get; }
        public float Width { get; }
        public float Ascent { get; }
        public float Descent { get; }
    }
}
