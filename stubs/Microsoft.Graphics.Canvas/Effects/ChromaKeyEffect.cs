// Win2D stand-in (renderer not rebuilt): ChromaKeyEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ChromaKeyEffect
    {
        private ChromaKeyEffect()
        {
        }
    }
}
