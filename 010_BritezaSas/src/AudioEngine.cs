/*
 * Adapts a platform audio player to the PlaybackEngine lifecycle: creating the engine builds the
 * player from a factory passed as data, playback hands that player to the caller's action, and
 * stop, finish checks and destruction act on it.
 */
using System;

namespace Briteza.Sas
{
    internal class AudioEngine : PlaybackEngine
    {
        private ISasAudioPlayer _player;

        public override PlaybackEngineType EngineType { get { return PlaybackEngineType.Audio; } }

        public AudioEngine(ISasThreadFactory threadFactory) 
            : base(threadFactory)
        {
        }
        
        protected override void OnCreateEngine(object data)
        {
            // Any other data, including null, leaves the player null, so finish checks report
            // true.
            var factory = data as ISasAudioPlayerFactory;
            _player = factory?.FactoryAudioPlayer();
        }

        protected override void OnDestroyEngine()
        {
            _player?.Dispose();
            _player = null;
        }

        protected override void OnStartPlayback<T>(Action<T> startPlaybackAction)
        {
            // The cast through object lets any T compile, but fails at runtime if T does not match
            // the player.
            startPlaybackAction?.Invoke((T)(object)_player);
        }

        protected override bool OnIsPlaybackFinished()
        {
            if (_player == null)
                return true;

            return !_player.IsPlaying;
        }

        protected override void OnStop()
        {
            _player?.Stop();
        }
    }
}
