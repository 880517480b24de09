/*
 * Lookup record for a brand, holding its numeric id and its name.
 */
namespace Briteza.IrAbstractionComponent.SignalLookup
{
    public interface IDeviceBrand
    {
        int BrandId { get; set; }

        string Brand { get; set; }
    }
}
