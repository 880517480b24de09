/*
 * Receives a BritezaAtlasMousePointer value through OnMousePointerChanged.
 */
namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasMousePointerService
	{
		void OnMousePointerChanged(BritezaAtlasMousePointer mousePointer);
	}
}
