// Win2D stand-in (renderer not rebuilt): TableTransfer3DEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class TableTransfer3DEffect
    {
        private TableTransfer3DEffect()
        {
        }
    }
}
