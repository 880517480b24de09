/*
 * Carries the canvas and DPI scale that the Skia renderer's Draw requires; the caller sets both.
 */
using SkiaSharp;
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Skia
{
    public class BritezaAtlasSkiaDC : IBritezaAtlasDC
    {
        public BritezaAtlasSkiaDC()
        {
            
        }

        public SKCanvas Canvas { get; set; }

        public float Dpi { get; set; }
    }
}
