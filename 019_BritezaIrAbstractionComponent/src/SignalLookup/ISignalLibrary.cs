/*
 * Read-only query contract over the signal library: device types and brands, each optionally
 * filtered by the other, models by type and brand, codes for one model, and the library version.
 */
using System.Collections.Generic;
using System;

namespace Briteza.IrAbstractionComponent.SignalLookup
{
    public interface ISignalLibrary
    {
        IEnumerable<IDeviceType> GetDeviceTypes();

        IEnumerable<IDeviceType> GetDeviceTypes(int brandId);

        IEnumerable<IDeviceBrand> GetDeviceBrands();

        IEnumerable<IDeviceBrand> GetDeviceBrands(int deviceTypeId);

        IEnumerable<IDeviceModel> GetDeviceModels(int deviceTypeId, int brandId);

        IEnumerable<IProntoCode> GetDeviceModelCodes(int modelId);

        Version GetLibraryVersion();
    }
}
