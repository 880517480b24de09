/*
 * Output device as the framework sees it: an identifier plus its connection state.
 */
namespace Briteza.MediaFramework
{
    public interface IBritezaMediaFrameworkAudioOutputDevice
    {
        string Identifier { get; }
        bool IsConnected { get; }
    }
}
