/*
 * Holds one process-wide hardware information service, replaced by each Register call.
 */
namespace PelteMex.AtlasCore.NetStandard.Hardware
{
	public class HardwareInformation
	{
		public static IHardwareInformationService Service { get; private set; }
		public static void Register(IHardwareInformationService service)
		{
			Service = service;
		}
	}
}
