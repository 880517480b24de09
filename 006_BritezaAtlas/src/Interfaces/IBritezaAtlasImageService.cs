/*
 * Internal contract that builds an image from a stream and renders an existing image into a bitmap
 * of a given width, height, flags and background fill.
 */
using System.IO;
using PelteMex.Core;

namespace Briteza.Atlas.Interfaces
{
	internal interface IBritezaAtlasImageService
	{
		IBritezaAtlasImage FactoryImage(Stream stream);

		IBritezaAtlasImage RenderBitmap(IBritezaAtlasImage fromImage,int width, int height, ImgSizeFlags flags, object backgroundFill);
	}
}
