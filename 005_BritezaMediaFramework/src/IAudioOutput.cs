/*
 * Base output contract: volume, mute and disposal, plus a settable identifier.
 */
using System;

namespace Briteza.MediaFramework
{
    public interface IAudioOutput : IAudioVolumeController, IDisposable
    {
        string Identifier { get; set; }
    }
}
