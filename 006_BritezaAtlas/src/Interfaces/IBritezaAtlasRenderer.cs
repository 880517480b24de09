/*
 * Rendering contract: Draw paints a list of accessibility items into a device context and also
 * receives the window host, the video player service and the text caret service. MeasureText sizes
 * a string in an AtomFont, RenderBitmap resizes an image with flags and a background fill, and
 * GetScreenshot returns the host window's image bytes at a given dpi.
 */
using PelteMex.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Core;
using System.Collections.Generic;
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasRenderer
	{
		IBritezaAtlasVgRender VgRender { get; }

		void Draw(IBritezaAtlasDC dc, IMainWindowHost mainWindowHost, List<BritezaAtlasAccessibilityItem> screenModel, IBritezaAtlasVideoPlayerService videoPlayerService, IBritezaAtlasTextCaretService textCaretService);

		BritezaAtlasTextMeasurement MeasureText(string text, AtomFont font);

		IBritezaAtlasImage RenderBitmap(IBritezaAtlasImage fromImage, int width, int height, ImgSizeFlags flags, object backgroundFill);

		byte[] GetScreenshot(IMainWindowHost mainWindowHost, float dpi);
	}
}
