namespace Snap.Core.Services
{
    /// <summary>
    /// Interface to provide notifications for (the) deviceId to the IVolumeService implementation.
    /// </summary>
    public interface IVolumeChangedHandler
    {
        /// <summary>
        /// This method is invoked to notify subscribers that the volume has been changed via a physical system button.
        /// </summary>
        /// <param name="deviceId">The renderer/audio endpoint device id in string format.</param>
        void HandleVolumeChanged(string deviceId);
    }

    /// <summary>
    /// Interface to provide access to the underlying platform volume control service
    /// </summary>
    public interface IVolumeService
    {
        /// <summary>
        /// Registers to handle volume changed notifications.
        /// </summary>
        /// <param name="deviceId">The renderer/audio endpoint device id in string format.</param>
        /// <param name="volumeChangedHandler">handler that will handle volume changed notifications.</param>
        void RegisterForVolumeChangeNotifications(string deviceId, IVolumeChangedHandler volumeChangedHandler);

        /// <summary>
        /// Unregisters from handling volume changed notifications.
        /// </summary>
        /// <param name="deviceId">The renderer/audio endpoint device id in string format.</param>
        /// <param name="volumeChangedHandler">handler that handles volume changed notifications.</param>
        void UnregisterForVolumeChangeNotifications(string deviceId, IVolumeChangedHandler volumeChangedHandler);

        /// <summary>
        /// Returns the mute state of the device
        /// </summary>
        /// <param name="deviceId">The renderer/audio endpoint device id in string format.</param>
        /// <returns>Whether the device is muted or not.</returns>
        bool GetDeviceMute(string deviceId);

        /// <summary>
        /// Mutes or unmutes the device.
        /// </summary>
        /// <param name="deviceId">The renderer/audio endpoint device id in string format.</param>
        /// <param name="mute">Whether to mute or unmute the device.</param>
        void SetDeviceMute(string deviceId, bool mute);

        /// <summary>
        /// Gets a device's volume setting.
        /// </summary>
        /// <param name="deviceId">The renderer/audio endpoint device id in string format.</param>
        /// <returns>The current volume, floating point, from 0 to 100 representing 0% to 100%</returns>
        float GetDeviceVolume(string deviceId);

        /// <summary>
        /// Sets a device's volume setting.
        /// </summary>
        /// <param name="deviceId">The renderer/audio endpoint device id in string format.</param>
        /// <param name="volume">The volume to set in floating point from 0 to 100 representing 0% to 100%</param>
        void SetDeviceVolume(string deviceId, float volume);
    }
}
