/*
 * Adapts the GibbonGaze device library, whose calls are synchronous, to the Task-based
 * ISnapGibbonGazeAsync interface. Each method calls the library directly on the calling thread and
 * returns an already completed task that carries the result. All methods share one library
 * instance, created by whichever method runs first. Calling UninitializeAsync or any getter before
 * InitializeAsync therefore still creates it.
 */
using System.Threading.Tasks;
using Snap.Core.Services;
using Briteza.CommonAccessories;
using Briteza.GibbonGazeAccessories;
using Briteza.GibbonGazeAccessories.Net;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiGibbonGaze : ISnapGibbonGazeAsync
{
    private global::Briteza.GibbonGazeAccessories.Net.GibbonGaze _gibbonGaze;

    private global::Briteza.GibbonGazeAccessories.Net.GibbonGaze GibbonGaze
    {
        // Created lazily with ??=, so no library object exists until a member is first used.
        get { return _gibbonGaze ??= new global::Briteza.GibbonGazeAccessories.Net.GibbonGaze(); }
    }

    public Task<bool> InitializeAsync()
    {
        // This method is not async, so an exception from Initialize reaches the caller directly
        // instead of being stored in the returned task.
        return Task.FromResult(this.GibbonGaze.Initialize());
    }

    public Task UninitializeAsync()
    {
        this.GibbonGaze.Uninitialize();

        return Task.CompletedTask;
    }

    public Task<bool> IsButtonEnabledAsync(GibbonGazeButton button)
    {
        return Task.FromResult(this.GibbonGaze.IsButtonEnabled(button));
    }

    public Task SetButtonEnabledAsync(GibbonGazeButton button, bool enabled)
    {
        // The setters follow the same pattern: the library call finishes before the completed task
        // is returned.
        this.GibbonGaze.SetButtonEnabled(button, enabled);

        return Task.CompletedTask;
    }

    public Task<bool> IsTriggerEnabledAsync(GibbonGazeTrigger trigger)
    {
        return Task.FromResult(this.GibbonGaze.IsTriggerEnabled(trigger));
    }

    public Task SetTriggerEnabledAsync(GibbonGazeTrigger trigger, bool enabled)
    {
        this.GibbonGaze.SetTriggerEnabled(trigger, enabled);

        return Task.CompletedTask;
    }

    public Task<float> GetLedIntensityAsync(GibbonGazeLed led)
    {
        return Task.FromResult(this.GibbonGaze.GetLedIntensity(led));
    }

    public Task SetLedIntensityAsync(GibbonGazeLed led, float intensity)
    {
        this.GibbonGaze.SetLedIntensity(led, intensity);

        return Task.CompletedTask;
    }

    public Task AnimateLedIntensityAsync(GibbonGazeLed led, float fromIntensity, float toIntensity, int durationMs)
    {
        // The returned task is already complete when this call returns, so awaiting it waits no
        // longer than the synchronous call itself.
        this.GibbonGaze.AnimateLedIntensity(led, fromIntensity, toIntensity, durationMs);

        return Task.CompletedTask;
    }

    public Task<bool> IsEyeTrackerPoweredAsync()
    {
        return Task.FromResult(this.GibbonGaze.IsEyeTrackerPowered());
    }

    public Task SetEyeTrackerPoweredAsync(bool powered)
    {
        this.GibbonGaze.SetEyeTrackerPowered(powered);

        return Task.CompletedTask;
    }

    public Task<bool> IsSecondaryDisplayPoweredAsync()
    {
        return Task.FromResult(this.GibbonGaze.IsSecondaryDisplayPowered());
    }

    public Task SetSecondaryDisplayPoweredAsync(bool powered)
    {
        this.GibbonGaze.SetSecondaryDisplayPowered(powered);

        return Task.CompletedTask;
    }

    public Task<float> GetCpuTemperatureAsync(GibbonGazeTemperatureUnit unit)
    {
        return Task.FromResult(this.GibbonGaze.GetCpuTemperature(unit));
    }

    /// <summary>
    /// The short is whatever the library reports for the requested battery field, passed through
    /// unchanged.
    /// </summary>
    public Task<short> GetBatteryInfoAsync(GibbonGazeBatteryInfo info)
    {
        return Task.FromResult(this.GibbonGaze.GetBatteryInfo(info));
    }

    public Task<bool> IsAudioJackDeviceAsync(string deviceName)
    {
        return Task.FromResult(this.GibbonGaze.IsAudioJackDevice(deviceName));
    }

    public Task<AudioJackState> GetAudioJackStateAsync()
    {
        return Task.FromResult(this.GibbonGaze.GetAudioJackState());
    }
}
