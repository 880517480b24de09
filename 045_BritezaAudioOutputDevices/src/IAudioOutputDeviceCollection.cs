namespace Briteza.AudioOutputDevices
{
    using System.Threading.Tasks;

    // Interface to attempt to get an output device from a specific identifier
    public interface IAudioOutputDeviceCollection
    {
        /// <summary>
        /// A null result means no device matched the identifier; the empty collection always
        /// returns null.
        /// </summary>
        Task<IAudioOutputDevice> TryGetDevice(string identifier);

        // Creates a listener hinged onto subscribing to events if and when an audio
        // output device is connected/disconnected.

        // Each call returns a new instance for which you can subscribe to
        // events.  
        IAudioOutputDeviceListener GetDeviceListener(); 
    }
}
