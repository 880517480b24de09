using System.Threading.Tasks;
using Snap.Core.Common;

namespace Snap.Core.Services
{
    /// <summary>
    /// Tells the country the device is in (for stores and regional content).
    /// </summary>
    public interface ICountryInfoProvider
    {
        Task<CountryInfo> GetCurrentCountryInfoAsync();
    }
}
