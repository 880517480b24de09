/*
 * Mixer contract: creates players and streamers, controls volume, enumerates its outputs and finds
 * one by identifier and type.
 */
using System;
using System.Collections.Generic;

namespace Briteza.MediaFramework
{
    public interface IAudioMixer : IAudioStreamerFactory, IAudioPlayerFactory,
        IAudioVolumeController, IReadOnlyCollection<IAudioOutput>, IDisposable
    {
        void Halt();
        void Reset();
        bool TryGet<T>(string identifier, out T instance) where T : class, IAudioOutput;
    }
}
