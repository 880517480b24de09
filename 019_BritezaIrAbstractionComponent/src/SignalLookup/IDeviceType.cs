/*
 * Lookup record for a device type, holding its numeric id and its text key.
 */
namespace Briteza.IrAbstractionComponent.SignalLookup
{
    public interface IDeviceType
    {
        int DeviceTypeId { get; set;  }

        string DeviceTypeKey { get; set; }
    }
}
