// Win2D stand-in (renderer not rebuilt): font properties.
namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasFontPropertyIdentifier
    {
        None,
        FamilyName
    }
}
