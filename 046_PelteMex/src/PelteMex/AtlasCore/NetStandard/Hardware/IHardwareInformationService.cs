using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.NetStandard.Hardware
{
	/// <summary>
	/// What the host device reports about itself: its OS (settings are kept per OS) and the keys
	/// its two built-in switches send.
	/// </summary>
	public interface IHardwareInformationService
	{
		string CurrentOS { get; }
		Keys Switch1Hotkey { get; }
		Keys Switch2Hotkey { get; }
	}
}
