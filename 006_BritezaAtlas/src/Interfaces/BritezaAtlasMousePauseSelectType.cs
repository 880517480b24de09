/*
 * Mouse pause selection choices, Pause (0) or ExternalSwitch, held by MousePauseSelectionType in
 * settings.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasMousePauseSelectType
	{
		Pause = 0,
		ExternalSwitch
	}
}
