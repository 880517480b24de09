/*
 * Plays audio feedback for access methods on the SAS feedback sequencer: a selection sound,
 * boundary sounds when entering or leaving an item, and descriptive cues spoken from text or
 * played from a recording. Each Play call passes a factory that receives the current user and
 * returns a PlaybackContext. The factory returns null, so nothing plays, when the user disallows
 * mixed feedback and the default sequencer is busy. Boundary sound paths are built once in the
 * constructor, while the SAS helper and the selection sound are resolved on first use. Only the
 * descriptive cue's token is kept, so stopping affects just that cue.
 */
using Snap.Core.LanguageModel;
using Snap.Core.Storage;
using Snap.Core.Tts;

namespace Snap.Core
{
    public class SnapAccessibilityCueService : Briteza.Access.IBritezaAccessibilityCueService, IAccessibilityCueService
    {
        private readonly Snap.Core.ProductManagement.Snap.ISnapProductManager _snapProductManager;
        /// <summary>
        /// Filled in the constructor with one path per AccessBoundaryFeedback value, so the indexer
        /// in PlayBoundaryFeedback always finds its key.
        /// </summary>
        private System.Collections.Generic.Dictionary<AccessBoundaryFeedback, string> _accessBoundaryFeedbackLookup;
        private Snap.Core.Common.IBritezaSound _accessSelectionSound;
        /// <summary>
        /// Holds the token of the latest descriptive cue only. Selection and boundary playback are
        /// not tracked and cannot be cancelled here.
        /// </summary>
        private Briteza.Sas.ISasCancellationToken _audioCueToken;
        private Snap.Core.Tts.ISnapSas _sasHelper;

        public SnapAccessibilityCueService()
        {
            this._snapProductManager = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.ProductManagement.Snap.ISnapProductManager>();
            this.CreateAccessBoundaryFeedbackLookup();
        }

        private Snap.Core.Tts.ISnapSas SasHelper => this._sasHelper ?? (this._sasHelper = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Tts.ISnapSas>());

        /// <summary>
        /// Loads access_feedback.wav from the resource service once and reuses its data for every
        /// selection sound.
        /// </summary>
        private Snap.Core.Common.IBritezaSound AccessSelectionSound => this._accessSelectionSound ?? (this._accessSelectionSound = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Services.IResourceService>().GetSound("access_feedback.wav"));

        public void PlayAccessibilitySelectionSound()
        {
            // Any pending descriptive cue is cancelled before the selection sound is mixed in.
            this.StopAccessibilityCues();
            this.SasHelper.Play(
                Snap.Core.Tts.SnapSas.FeedbackSequencer, (state, user) =>
                {
                    // When mixing is off and the default sequencer is playing, returning null
                    // drops the sound so it does not overlap that playback.
                    if (!CanMixAudioFeedback(user) && this.SasHelper.DefaultSequencerState.IsCurrentlyPlaying)
                        return null;
                    // Unlike boundary and descriptive cues, this sound goes to the speech output
                    // device at the non-feedback volume.
                    return new Briteza.Sas.PlaybackContext()
                    {
                        PlaybackMode = Briteza.Sas.PlaybackMode.Mix,
                        Token = new Briteza.Sas.AudioDataToken()
                        {
                            AudioData = this.AccessSelectionSound.Data,
                            PlaybackDeviceId = user.Settings.SpeechOutputDeviceId,
                            Volume = user.GetVolume(audioFeedback: false)
                        }
                    };
                });
        }

        /// <summary>
        /// Each flag is handled on its own, so EntranceBoundary | Descriptive mixes the entry sound
        /// and also queues the descriptive cue. isNavigationItem is called only when
        /// EntranceBoundary is set, and it picks the nav or plain entry sound.
        /// </summary>
        public void PlayAccessibilityCue(
            Briteza.Access.AccessibilityCueOptions options,
            System.Func<bool> isNavigationItem,
            string audioCue,
            Snap.Core.Common.IBritezaData audioCueRecording,
            string audioCueLanguage,
            System.Action finished)
        {
            // Without Descriptive, finished runs right after the boundary sounds are requested,
            // not when they end.
            bool finishHere = true;
            if (options.HasFlag(Briteza.Access.AccessibilityCueOptions.EntranceBoundary))
                this.PlayBoundaryFeedback(isNavigationItem.Invoke() ? AccessBoundaryFeedback.EntryNav : AccessBoundaryFeedback.EntryNoNav);
            if (options.HasFlag(Briteza.Access.AccessibilityCueOptions.ExitBoundary))
                this.PlayBoundaryFeedback(AccessBoundaryFeedback.Exit);
            if (options.HasFlag(Briteza.Access.AccessibilityCueOptions.Descriptive))
            {
                this.PlayAccessibilityCue(audioCue, audioCueRecording, audioCueLanguage, finished);
                // The descriptive overload now owns finished, so it is not called a second time
                // here.
                finishHere = false;
            }
            if (!finishHere)
                return;
            if (finished == null)
                return;
            finished();
        }

        public void StopAccessibilityCues()
        {
            this.StopAccessibilityCue();
        }

        private void PlayBoundaryFeedback(AccessBoundaryFeedback boundaryFeedbackType)
        {
            this.SasHelper.Play(
                Snap.Core.Tts.SnapSas.FeedbackSequencer, (state, user) =>
                {
                    if (!CanMixAudioFeedback(user) && this.SasHelper.DefaultSequencerState.IsCurrentlyPlaying)
                        return null;
                    // Mix mode with HaltMode.None lets boundary sounds overlap whatever is
                    // playing. They use the audio feedback device and volume.
                    return new Briteza.Sas.PlaybackContext()
                    {
                        PlaybackMode = Briteza.Sas.PlaybackMode.Mix,
                        HaltMode = Briteza.Sas.HaltMode.None,
                        Token = new Briteza.Sas.AudioFileToken()
                        {
                            AudioFile = this._accessBoundaryFeedbackLookup[boundaryFeedbackType],
                            PlaybackDeviceId = user.Settings.GetAudioFeedbackDeviceId(),
                            Volume = user.GetVolume(audioFeedback: true)
                        }
                    };
                });
        }

        /// <summary>
        /// finished is invoked in each path: nothing to play, product refused, feedback suppressed,
        /// or playback ended or aborted.
        /// </summary>
        public void PlayAccessibilityCue(
            string audioCue,
            Snap.Core.Common.IBritezaData audioCueRecording,
            string audioCueLanguage,
            System.Action finished)
        {
            // With nothing to say or play, finished runs at once and no product use is attempted.
            if (string.IsNullOrEmpty(audioCue) && audioCueRecording == null)
            {
                if (finished != null)
                    finished();
            }
            else
            {
                // Playback is set up inside the action passed to TryUseProduct. When TryUseProduct
                // returns false, the cue is skipped and finished runs below.
                if (this._snapProductManager.TryUseProduct(Snap.Core.ProductManagement.Snap.SnapProduct.Speaking, (System.Action)(() =>
            {
                System.Func<Snap.Core.Services.IUser, Briteza.Sas.ISasToken> tokenFunc;
                // A recording takes precedence over text when both are given. Its token gets a
                // device at playback time, the same as the speech token.
                if (audioCueRecording != null)
                    tokenFunc = (u) => new Briteza.Sas.AudioDataToken()
                    {
                        AudioData = audioCueRecording.Data,
                        Volume = u.GetVolume(audioFeedback: true)
                    };
                else
                    tokenFunc = u =>
                    {
                        // The voice is looked up by the cue language in the user's audio feedback
                        // voices, and that voice's language tags the spoken text.
                        Snap.Core.EntityModel.Voice voice = u.AudioFeedbackVoices[audioCueLanguage];
                        string localeString = audioCueLanguage;
                        // The cue text passes through the language model for that locale, which
                        // replaces each word with the voice's standard pronunciation before it is
                        // spoken.
                        var pronunciationReplacementContext = voice.CreatePronunciationReplacementContext(Snap.Core.EntityModel.PronunciationExceptions.Replacement.PronunciationReplacementOrigination.Standard);
                        System.Func<Snap.Core.LanguageModel.IWordReplacerContext, string> convertWord = pronunciationReplacementContext.GetPronunciationForWord;
                        return new Briteza.Sas.SpeechToken()
                        {
                            Speakable = new SpeakableFeedbackText(u.GetLanguageModel(localeString).ReplaceWords(audioCue, convertWord), voice.Info.Language).ToSasSpeakable(),
                            Voice = voice.Info.ToSasVoiceInfo(),
                            Rate = voice.Rate,
                            Pitch = voice.Pitch,
                            Volume = u.GetVolume(audioFeedback: true, language: audioCueLanguage)
                        };
                    };
                // Kept so StopAccessibilityCue can cancel it. Each new cue replaces the stored
                // token.
                this._audioCueToken = this.SasHelper.Play(
                   Snap.Core.Tts.SnapSas.FeedbackSequencer, (state, user) =>
                   {
                       if (!CanMixAudioFeedback(user) && this.SasHelper.DefaultSequencerState.IsCurrentlyPlaying)
                       {
                           // Suppressed feedback still reports completion, because no
                           // PlaybackDelegate will run for a null context.
                           finished?.Invoke();
                           return null;
                       }
                       var acc = tokenFunc.Invoke(user);
                       acc.PlaybackDeviceId = user.Settings.GetAudioFeedbackDeviceId();
                       // The Queue modes keep descriptive cues in order instead of mixing them. A
                       // fresh FeedbackTokenState for each playback makes sure the delegate calls
                       // finished only once.
                       return new Briteza.Sas.PlaybackContext()
                       {
                           Token = acc,
                           PlaybackMode = Briteza.Sas.PlaybackMode.Queue,
                           HaltMode = Briteza.Sas.HaltMode.Queue,
                           Tag = new FeedbackTokenState(),
                           PlaybackDelegate = (trigger, tag) =>
                           {
                               // Tags of any other type are ignored, so only this cue's own state
                               // can finish it.
                               if (!(tag is FeedbackTokenState tag1))
                                   return;
                               tag1.TryFinish(trigger, () =>
                           {
                               finished?.Invoke();
                           });
                           }
                       };
                   });
            })))
                    return;
                finished?.Invoke();
            }
        }


        public void StopAccessibilityCue()
        {
            // Cancels and forgets the descriptive cue. With no cue pending, this does nothing.
            this._audioCueToken?.Cancel();
            this._audioCueToken = null;
        }

        private void CreateAccessBoundaryFeedbackLookup()
        {
            var appPaths = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Services.IAppPaths>();
            this._accessBoundaryFeedbackLookup = new System.Collections.Generic.Dictionary<AccessBoundaryFeedback, string>();
            // Paths resolve under ReadonlyAppDataDir/Sounds; for example, EntryNav maps to
            // ReadonlyAppDataDir/Sounds/access_enter_nav.wav. The files are not checked here.
            this._accessBoundaryFeedbackLookup[AccessBoundaryFeedback.EntryNav] = System.IO.Path.Combine(appPaths.ReadonlyAppDataDir, "Sounds", "access_enter_nav.wav");
            this._accessBoundaryFeedbackLookup[AccessBoundaryFeedback.EntryNoNav] = System.IO.Path.Combine(appPaths.ReadonlyAppDataDir, "Sounds", "access_enter.wav");
            this._accessBoundaryFeedbackLookup[AccessBoundaryFeedback.Exit] = System.IO.Path.Combine(appPaths.ReadonlyAppDataDir, "Sounds", "access_exit.wav");
        }

        private static bool CanMixAudioFeedback(Snap.Core.Services.IUser user)
        {
            // The setting is read on every playback, so a settings change applies to the next cue.
            return user.Settings.GetMixAudioFeedback();
        }


        /// <summary>
        /// These are the keys of the boundary sound lookup. On entry, EntryNav and EntryNoNav tell
        /// navigation items apart from other items.
        /// </summary>
        private enum AccessBoundaryFeedback
        {
            EntryNav,
            EntryNoNav,
            Exit,
        }

        /// <summary>
        /// Guards finished: only the PlaybackEnded or PlaybackAborted triggers fire it, and only the
        /// first such trigger.
        /// </summary>
        private class FeedbackTokenState
        {
            /// <summary>
            /// Set before finished is called, so a trigger raised from inside finished cannot run
            /// it again.
            /// </summary>
            private bool _hasFinished;

            public void TryFinish(Briteza.Sas.PlaybackTrigger trigger, System.Action finished)
            {
                // For example, PlaybackEnded followed by PlaybackAborted runs finished once, on
                // the first of the two. Other triggers never run it.
                if (this._hasFinished || trigger != Briteza.Sas.PlaybackTrigger.PlaybackEnded && trigger != Briteza.Sas.PlaybackTrigger.PlaybackAborted)
                    return;
                this._hasFinished = true;
                finished.Invoke();
            }
        }
    }
}
