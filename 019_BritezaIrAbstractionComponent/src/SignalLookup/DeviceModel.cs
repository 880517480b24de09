/*
 * A row of the Models table. The id columns come from the query, while Brand, DeviceType and Codes
 * are filled afterward by IrSqliteNetSignalLibrary through separate lookups on those ids.
 */
using System.Collections.Generic;

namespace Briteza.IrAbstractionComponent.SignalLookup
{
    internal class DeviceModel : IDeviceModel
    {
        public int ModelId { get; set; }
        public int DeviceTypeId { get; set; }
        public IDeviceType DeviceType { get; set; }
        public int BrandId { get; set; }
        public IDeviceBrand Brand { get; set; }
        public string Model { get; set; }
        public IEnumerable<IProntoCode> Codes { get; set; }
    }
}
