/*
 * A plain row of the Brands table, also attached to models.
 */
namespace Briteza.IrAbstractionComponent.SignalLookup
{
    internal class DeviceBrand : IDeviceBrand
    {
        public int BrandId { get; set; }
        public string Brand { get; set; }
    }
}
