// Win2D stand-in (renderer not rebuilt): how an effect treats the area past an image's edges.
namespace Microsoft.Graphics.Canvas.Effects
{
    public enum EffectBorderMode
    {
        Soft,
        Hard
    }
}
