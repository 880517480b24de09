/*
 * A plain row of the DeviceTypes table, also attached to models.
 */
namespace Briteza.IrAbstractionComponent.SignalLookup
{
    internal class DeviceType : IDeviceType
    {
        public int DeviceTypeId { get; set; }
        public string DeviceTypeKey { get; set; }
    }
}
