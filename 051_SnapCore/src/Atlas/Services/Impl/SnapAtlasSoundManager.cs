using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Atlas.Interfaces;
using Briteza.LanguageModel.Core;
using Briteza.Sas;
using Briteza.Tts;
using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Storage;
using Snap.Core.Tts;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Speaks and plays what the player engine asks for through the app's speech and sound service,
    /// as the app's buttons do: only when the Speaking product can be used, queued on the default
    /// sequencer, text in the user's speech voice for the page's language, on the speech output
    /// device.
    /// </summary>
    public sealed class SnapAtlasSoundManager : IBritezaAtlasSoundManager
    {
        readonly ILanguageModel _languageModel;
        readonly ISnapSas _sas;
        readonly ISnapProductManager _productManager;

        /// <summary>
        /// What this manager has asked the sequencer to play and is not yet over.
        /// </summary>
        readonly List<Playback> _playbacks = new List<Playback>();

        public SnapAtlasSoundManager(ILanguageModel languageModel)
        {
            _languageModel = languageModel;
            _sas = CoreIoc.Provider.Resolve<ISnapSas>();
            _productManager = CoreIoc.Provider.Resolve<ISnapProductManager>();
        }

        public void HaltQueuedSounds() => Halt(playback => !playback.Began);

        public void HaltAllSounds() => Halt(playback => true);

        public bool IsPlaying()
        {
            lock (_playbacks)
            {
                return _playbacks.Any(playback => playback.Began);
            }
        }

        /// <summary>
        /// The player speaks no audio cues (its sound manager drops them).
        /// </summary>
        public bool IsPlayingAudioCue() => false;

        public bool PlaySound(string fileName, bool queue, Action finishedAction)
        {
            return Speak(new[] { new BritezaAtlasSoundItem(BritezaAtlasSoundItemType.SoundFile, fileName) }, queue, null, finishedAction);
        }

        public bool PlaySound(byte[] data)
        {
            return TryPlay(new List<Func<IUser, ISasToken>> { user => new AudioDataToken { AudioData = data } }, true, null, null);
        }

        /// <summary>
        /// The items are played one after the other; Start is reported when the first begins, End
        /// and finishedAction when the last is over. Where Speaking may not be used nothing is
        /// played and finishedAction runs at once.
        /// </summary>
        public bool Speak(Queue<BritezaAtlasSoundItem> soundItems, BritezaAtlasSpeechEvent speechCallback, Action finishedAction)
        {
            return Speak(soundItems, true, speechCallback, finishedAction);
        }

        /// <summary>
        /// Nothing in the player starts a recording, so none is made: there is nothing to end.
        /// </summary>
        public bool StartAudioRecording() => false;

        public byte[] EndAudioRecording() => null;

        bool Speak(IEnumerable<BritezaAtlasSoundItem> soundItems, bool queue, BritezaAtlasSpeechEvent speechCallback, Action finishedAction)
        {
            var tokens = soundItems.Select(item => item.Type == BritezaAtlasSoundItemType.Text
                ? (Func<IUser, ISasToken>)(user => FactorySpeechToken(user, item.Value))
                : user => new AudioFileToken { AudioFile = item.Value }).ToList();
            return TryPlay(tokens, queue, speechCallback, finishedAction);
        }

        bool TryPlay(List<Func<IUser, ISasToken>> tokens, bool queue, BritezaAtlasSpeechEvent speechCallback, Action finishedAction)
        {
            bool played = _productManager.TryUseProduct(SnapProduct.Speaking, () =>
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    Play(tokens[i], queue, i == 0 ? speechCallback : null, i == tokens.Count - 1 ? speechCallback : null, i == tokens.Count - 1 ? finishedAction : null);
                }
            });

            if (!played)
            {
                finishedAction?.Invoke();
            }

            return played;
        }

        void Play(Func<IUser, ISasToken> factoryToken, bool queue, BritezaAtlasSpeechEvent began, BritezaAtlasSpeechEvent ended, Action finishedAction)
        {
            var playback = new Playback();
            lock (_playbacks)
            {
                _playbacks.Add(playback);
            }

            playback.CancellationToken = _sas.Play(SnapSas.DefaultSequencer, (state, user) =>
            {
                ISasToken token = factoryToken(user);
                token.PlaybackDeviceId = user.Settings.SpeechOutputDeviceId;
                return new PlaybackContext
                {
                    PlaybackMode = queue ? PlaybackMode.Queue : PlaybackMode.Mix,
                    Token = token,
                    PlaybackDelegate = (trigger, tag) =>
                    {
                        if (trigger == PlaybackTrigger.PlaybackBegan)
                        {
                            playback.Began = true;
                            began?.Invoke(BritezaAtlasSpeechEventType.Start, string.Empty);
                        }
                        else if (trigger == PlaybackTrigger.PlaybackEnded || trigger == PlaybackTrigger.PlaybackAborted)
                        {
                            lock (_playbacks)
                            {
                                _playbacks.Remove(playback);
                            }

                            ended?.Invoke(BritezaAtlasSpeechEventType.End, string.Empty);
                            finishedAction?.Invoke();
                        }
                    }
                };
            });
        }

        SpeechToken FactorySpeechToken(IUser user, string text)
        {
            var voice = user.SpeechVoices[_languageModel.Name];
            var replacements = voice.CreatePronunciationReplacementContext(PronunciationReplacementOrigination.Standard);
            return new SpeechToken
            {
                Speakable = new SpeakableText(_languageModel.ReplaceWords(text, replacements.GetPronunciationForWord), voice.Info.Language).ToSasSpeakable(),
                Voice = voice.Info.ToSasVoiceInfo(),
                Rate = voice.Rate,
                Pitch = voice.Pitch,
                Volume = user.GetVolume(voice)
            };
        }

        void Halt(Func<Playback, bool> which)
        {
            List<Playback> halted;
            lock (_playbacks)
            {
                halted = _playbacks.Where(which).ToList();
            }

            foreach (Playback playback in halted)
            {
                playback.CancellationToken?.Cancel();
            }
        }

        sealed class Playback
        {
            public ISasCancellationToken CancellationToken { get; set; }

            public bool Began { get; set; }
        }
    }
}
