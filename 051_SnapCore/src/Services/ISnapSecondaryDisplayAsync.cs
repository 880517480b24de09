/*
 * Controls a secondary display asynchronously: connect, disconnect, power state, display info,
 * brightness, clearing to an RGB color that defaults to black, and drawing an image stream into a
 * rectangle.
 */
using System.IO;
using System.Threading.Tasks;
using Briteza.SecondaryDisplay;

namespace Snap.Core.Services
{
    public interface ISnapSecondaryDisplayAsync
    {
        Task<bool> IsPoweredAsync();
        Task ConnectAsync();
        Task DisconnectAsync();
        Task PowerOnAsync();
        Task PowerOffAsync();
        Task<DisplayInfo> GetDisplayInfoAsync();
        Task ClearAsync(float r = 0f, float g = 0f, float b = 0f);
        Task<float> GetBrightnessAsync();
        Task SetBrightnessAsync(float brightness);
        Task SetImageAsync(Stream img, int x, int y, int w, int h);
    }
}
