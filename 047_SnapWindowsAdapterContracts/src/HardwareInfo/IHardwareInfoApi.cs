/*
 * Hardware info contract: a hardware type value and a serial number string.
 */
namespace Snap.Windows.Adapter.Contracts.HardwareInfo
{
    public interface IHardwareInfoApi
    {
        AdapterHardwareType HardwareInfo_GetHardwareType();
        string HardwareInfo_GetSerialNumber();
    }
}
