using System.Collections.Generic;
using System.Threading.Tasks;

namespace Snap.Core.MixPanel
{
    /// <summary>
    /// Sends usage events and profile properties to the analytics service; the Track* extension
    /// methods build the events. Each call returns false when nothing was sent.
    /// </summary>
    public interface IMixPanelService
    {
        Task<bool> UpdateProfileAsync(Dictionary<string, object> properties);

        Task<bool> TrackEventAsync(string eventName, Dictionary<string, object> properties = null);
    }
}
