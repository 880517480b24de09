/*
 * Adapts a speech voice to the PlaybackEngine lifecycle. Creation receives a tuple of voice
 * factory and voice info, builds the voice, and keeps the info so IsEqualVoice can tell whether
 * the engine already holds the requested voice. Playback hands the voice to the caller's action,
 * stop halts it, and destroy disposes it and clears both fields.
 */
using System;

namespace Briteza.Sas
{
    internal class SpeechEngine : PlaybackEngine
    {
        private ISasVoice _voice;
        private ISasVoiceInfo _voiceInfo;

        public override PlaybackEngineType EngineType { get { return PlaybackEngineType.Speech; } }
        
        public SpeechEngine(ISasThreadFactory threadFactory)
            : base(threadFactory)
        {
        }

        public bool HasVoice()
        {
            return _voice != null;
        }

        public bool IsEqualVoice(ISasVoiceInfo voiceInfo)
        {
            // Two null infos count as equal, so an engine created without a voice matches a
            // request for no voice.
            if (_voiceInfo == null && voiceInfo == null)
                return true;
            if (_voiceInfo == null || voiceInfo == null)
                return false;

            return _voiceInfo.IsEquivalent(voiceInfo);
        }

        protected override void OnCreateEngine(object data)
        {
            // Other data, such as the null passed by SetActive, leaves no voice, so finish checks
            // report true.
            var tuple = data as Tuple<ISasVoiceFactory, ISasVoiceInfo>;
            if (tuple != null)
            {
                _voiceInfo = tuple.Item2;
                _voice = tuple.Item1.FactoryVoice(_voiceInfo);
            }
        }

        protected override void OnDestroyEngine()
        {
            _voice?.Dispose();
            _voice = null;
            _voiceInfo = null;
        }

        protected override void OnStartPlayback<T>(Action<T> startPlaybackAction)
        {
            startPlaybackAction?.Invoke((T)(object)_voice);
        }

        protected override bool OnIsPlaybackFinished()
        {
            if (_voice == null)
                return true;

            return !_voice.IsSpeaking;
        }

        protected override void OnStop()
        {
            _voice?.Halt();
        }
    }
}
