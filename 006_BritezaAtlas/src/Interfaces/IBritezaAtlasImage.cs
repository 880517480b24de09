/*
 * Disposable image exposing validity, a vector flag, pixel size, settable opacity and a per-pixel
 * alpha lookup that may return null.
 */
using System;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasImage : IDisposable
	{
		bool IsValid { get; }

		bool IsVector { get; }

		int Height { get; }

		int Width { get; }

		int Opacity { get; set; }

		int? GetPixelAlpha(int x, int y);
	}
}
