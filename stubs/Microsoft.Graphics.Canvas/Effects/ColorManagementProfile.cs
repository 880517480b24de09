// Win2D stand-in (renderer not rebuilt): ColorManagementProfile.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ColorManagementProfile
    {
        private ColorManagementProfile()
        {
        }
    }
}
