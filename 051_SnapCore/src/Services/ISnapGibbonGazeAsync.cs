/*
 * Declares async control of a GibbonGaze device: initialize and uninitialize, button and trigger
 * enabled flags, LED intensity get, set and timed animation, eye tracker and secondary display
 * power, CPU temperature in a chosen unit, battery info as a short, and audio jack detection and
 * state. Every member returns a Task, so callers await each hardware call.
 */
using System.Threading.Tasks;
using Briteza.CommonAccessories;
using Briteza.GibbonGazeAccessories;

namespace Snap.Core.Services
{
    public interface ISnapGibbonGazeAsync
    {
        Task<bool> InitializeAsync();
        Task UninitializeAsync();
        Task<bool> IsButtonEnabledAsync(GibbonGazeButton button);
        Task SetButtonEnabledAsync(GibbonGazeButton button, bool enabled);
        Task<bool> IsTriggerEnabledAsync(GibbonGazeTrigger trigger);
        Task SetTriggerEnabledAsync(GibbonGazeTrigger trigger, bool enabled);
        Task<float> GetLedIntensityAsync(GibbonGazeLed led);
        Task SetLedIntensityAsync(GibbonGazeLed led, float intensity);
        Task AnimateLedIntensityAsync(GibbonGazeLed led, float fromIntensity, float toIntensity, int durationMs);

        Task<bool> IsEyeTrackerPoweredAsync();
        Task SetEyeTrackerPoweredAsync(bool powered);
        Task<bool> IsSecondaryDisplayPoweredAsync();
        Task SetSecondaryDisplayPoweredAsync(bool powered);

        Task<float> GetCpuTemperatureAsync(GibbonGazeTemperatureUnit unit);
        Task<short> GetBatteryInfoAsync(GibbonGazeBatteryInfo info);
        Task<bool> IsAudioJackDeviceAsync(string deviceName);                       //< Returns the raw value that Gibbon returns
        Task<AudioJackState> GetAudioJackStateAsync();
    }
}
