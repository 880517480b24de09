/*
 * Pointer shapes Arrow (0), IBeam and Hand, passed to
 * IBritezaAtlasMousePointerService.OnMousePointerChanged.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasMousePointer
	{
		Arrow = 0,
		IBeam,
		Hand
	}
}
