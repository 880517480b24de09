// Win2D stand-in (renderer not rebuilt): the size of one laid-out character cluster.
namespace Microsoft.Graphics.Canvas.Text
{
    public struct CanvasClusterMetrics
    {
        public int CharacterCount;
        public float Width;
    }
}
