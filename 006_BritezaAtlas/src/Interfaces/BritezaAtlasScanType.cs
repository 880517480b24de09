/*
 * Scan modes Autoscan (0) and TwoSwitch, held by ScanningScanType in settings.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasScanType
	{
		Autoscan = 0,
		TwoSwitch
	}
}
