// Win2D stand-in (renderer not rebuilt): TableTransferEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class TableTransferEffect
    {
        private TableTransferEffect()
        {
        }
    }
}
