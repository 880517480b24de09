// Win2D stand-in (renderer not rebuilt): fill rules.
namespace Microsoft.Graphics.Canvas.Geometry
{
    public enum CanvasFilledRegionDetermination
    {
        Alternate,
        Winding
    }
}
