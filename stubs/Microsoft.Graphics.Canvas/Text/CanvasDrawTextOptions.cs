// Win2D stand-in (renderer not rebuilt): text drawing options.
using System;
namespace Microsoft.Graphics.Canvas.Text
{
    [Flags]
    public enum CanvasDrawTextOptions
    {
        Default = 0,
        NoPixelSnap = 1,
        Clip = 2,
        EnableColorFont = 4
    }
}
