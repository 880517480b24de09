/*
 * Stands in for a real device collection that never finds a device. Lookups finish at once with
 * null, and each listener it hands out raises no events and does nothing on start, stop or
 * dispose.
 */
namespace Briteza.AudioOutputDevices
{
    using System;
    using System.Threading.Tasks;

    public class EmptyAudioOutputDeviceCollection : IAudioOutputDeviceCollection
    {
        /// <summary>
        /// Each call builds a fresh listener, so callers never share subscriptions.
        /// </summary>
        public IAudioOutputDeviceListener GetDeviceListener() =>
            new EmptyAudioOutputDeviceListener();

        /// <summary>
        /// Completes synchronously with null for every identifier, null included.
        /// </summary>
        public Task<IAudioOutputDevice> TryGetDevice(string identifier) =>
            Task.FromResult<IAudioOutputDevice>(result: null);

        private class EmptyAudioOutputDeviceListener : IAudioOutputDeviceListener
        {
            public EmptyAudioOutputDeviceListener()
            {
                this.Added?.Invoke(sender: null, e: null);
                this.Removed?.Invoke(sender: null, e: null);
            }

            public event EventHandler<IAudioOutputDevice> Added;
            public event EventHandler<IAudioOutputDevice> Removed;

            public void Dispose()
            {
            }

            public void StartListening()
            {
            }

            public void StopListening()
            {
            }
        }
    }
}
