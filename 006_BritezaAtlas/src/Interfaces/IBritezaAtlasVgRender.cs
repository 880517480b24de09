/*
 * Detects vg data, reads its native size, and renders it into a pixel buffer of given width,
 * height and row byte count.
 */
namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasVgRender
	{
		bool IsVgData(byte[] data);

		bool GetNativeSize(byte[] vgData, out int nativeWidth, out int nativeHeight);

		byte[] RenderPixels(byte[] vgData, int width, int height, int rowBytes);
	}
}
