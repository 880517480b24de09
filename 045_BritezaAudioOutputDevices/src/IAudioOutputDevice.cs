/*
 * Describes an audio output device by its name, identifier, thumbnail bytes and connection state.
 */
namespace Briteza.AudioOutputDevices
{
    public interface IAudioOutputDevice
    {
        string DisplayName { get; }

        string Identifier { get; }

        byte[] Thumbnail { get; }

        bool IsConnected { get; }
    }
}
