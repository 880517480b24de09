/*
 * Lookup record for a device model. It carries the foreign key ids together with navigation
 * objects for type and brand, plus the model name and its Pronto codes.
 */
using System.Collections.Generic;

namespace Briteza.IrAbstractionComponent.SignalLookup
{
    public interface IDeviceModel
    {
        int ModelId { get; set; }

        int DeviceTypeId { get; set; }

        IDeviceType DeviceType { get; set; }

        int BrandId { get; set; }

        IDeviceBrand Brand { get; set; }

        string Model { get; set; }

        IEnumerable<IProntoCode> Codes { get; set; }
    }
}
