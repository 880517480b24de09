/*
 * Scan actions Up, Reset and Cancel; settings hold one as ScanningPostPassAction.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasScanAction
	{
		Up,
		Reset,
		Cancel
	}
}
