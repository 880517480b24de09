/*
 * Callbacks for redrawing a rectangle now or later, reporting screen-model changes and selections,
 * suspending or rebuilding input methods, and creating bitmaps from bytes.
 */
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasPlayerDelegate
	{
		void InvalidateDrawing(bool drawNow, BritezaAtlasRect rect);

		void ScreenModelChanged();

		void SuspendInputMethod(bool suspend, bool rebuild);

		void ItemSelected();

		IBritezaAtlasImage FactoryBitmap(byte[] data);
	}
}
