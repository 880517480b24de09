/*
 * Named pen colours, all opaque because SKColor's three-argument constructor sets alpha to 255,
 * and five stroke widths rising from 10 to 50 in steps of 10, held as static readonly fields on
 * empty structs.
 */
using SkiaSharp;

namespace Snap.Core.Common
{
    public struct PenColors
    {
        public static readonly SKColor Red = new SKColor(193, 68, 79);
        public static readonly SKColor Yellow = new SKColor(249, 186, 66);
        public static readonly SKColor Blue = new SKColor(59, 125, 189);
        public static readonly SKColor Green = new SKColor(96, 185, 86);
        public static readonly SKColor White = new SKColor(255, 255, 255);
        public static readonly SKColor Black = new SKColor(20, 20, 20);
    }

    public struct PenWidths
    {
        public static readonly float PenWidthThinnest = 10;
        public static readonly float PenWidthThin = 20;
        public static readonly float PenWidthMedium = 30;
        public static readonly float PenWidthThick = 40;
        public static readonly float PenWidthThickest = 50;
    }
}
