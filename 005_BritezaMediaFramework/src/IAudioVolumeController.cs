/*
 * Volume level and mute flag shared by mixers, outputs and stream receivers.
 */
namespace Briteza.MediaFramework
{
    public interface IAudioVolumeController
    {
        float Volume { get; set; }
        bool Mute { get; set; }
    }
}
