namespace Briteza.AudioOutputDevices
{
    using System;

    /// <summary>
    /// Represents an interface to listening to audio devices.
    /// After subscribing to the events, call <see cref="StartListening"/>.
    /// </summary>
    public interface IAudioOutputDeviceListener : IDisposable
    {
        /// <summary>
        /// Each event passes the plugged-in or removed device as its argument.
        /// </summary>
        event EventHandler<IAudioOutputDevice> Added;
        event EventHandler<IAudioOutputDevice> Removed;

        void StartListening();
        void StopListening();
    }
}
