/*
 * Scan menu layouts None (0), Up, Reset or Both, held by ScanningMenuLayout in settings.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasScanMenuLayout
	{
		None = 0,
		Up,
		Reset,
		Both
	}
}
