/*
 * Raises Added and Removed as output devices appear or disappear between StartListening and
 * StopListening.
 */
using System;

namespace Briteza.MediaFramework
{
    public interface IBritezaMediaFrameworkAudioOutputDeviceListener : IDisposable
    {
        event EventHandler<IBritezaMediaFrameworkAudioOutputDevice> Added;
        event EventHandler<IBritezaMediaFrameworkAudioOutputDevice> Removed;

        void StartListening();
        void StopListening();
    }
}
