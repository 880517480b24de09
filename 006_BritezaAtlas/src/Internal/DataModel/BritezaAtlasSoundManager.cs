using System;
using System.Collections.Generic;
using ProjectSys;
using DataManager;
using PelteMex.Core;
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    /// <summary>
    /// This class implements Atlas' sound manager on top of the platform sound manager.
    /// It adds bookmarks (for sentence and word highlight) as well as embedded sound support.
    /// </summary>
    internal sealed class BritezaAtlasSoundManager : PelteMex.Core.ISoundManager
    {
        #region Private Members

        /// <summary>
        /// Platform sound interface. Every use is null-checked, so with no platform manager, calls
        /// do nothing and report false or null.
        /// </summary>
        private readonly IBritezaAtlasSoundManager _soundManager;
        private readonly TextSpeaker _textSpeaker;
        /// <summary>
        /// Finished callbacks keyed by a fresh Guid per request. An entry is removed just before
        /// its callback runs, so each callback fires at most once, even if both
        /// HaltAndCallbackAllSounds and the engine's completion try to deliver it.
        /// </summary>
        private readonly Dictionary<Guid, SoundFinishedCallback> _finishedCallbacks;

        #endregion

        #region Constructor

        public BritezaAtlasSoundManager(IBritezaAtlasSoundManager soundManager, PelteMex.AppManager.IAppManagerUI appManagerUi)
        {
            _soundManager = soundManager;
            // Sound ids are resolved by reference name to a record and exported to a temporary
            // file. A null result makes PlaySound report false and fire the finished callback at
            // once.
            _textSpeaker = new TextSpeaker(this, appManagerUi, (mngr, soundId) =>
            {
                return CreateFileFromRecord(mngr.GetRecordByRefName(soundId, out string _));
            });
            _finishedCallbacks = new Dictionary<Guid, SoundFinishedCallback>();

        }

        #endregion

        #region Public Members
        
        ///<summary>
        /// Terminates all currently active sounds and invokes their respective finished callbacks
        ///</summary>
        public void HaltAndCallbackAllSounds()
        {
            // Invoke all callbacks before halting and clearing callback dictionary.
            foreach(SoundFinishedCallback callback in new List<SoundFinishedCallback>(_finishedCallbacks.Values))
            {
                // Iterating over a copy lets a callback start a new sound, which adds to the
                // dictionary, without breaking the enumeration.
                callback?.Invoke();
            }

            // Clear out callback dictionary.
            _finishedCallbacks.Clear();

            // Halt all sounds.
            _soundManager?.HaltAllSounds();
        }
        
        ///<summary>
        /// Starts recording audio
        ///</summary>
        public bool StartAudioRecording()
        {
            // Reports false when there is no platform manager.
            return _soundManager?.StartAudioRecording() ?? false;
        }

        ///<summary>
        /// Completes the recording and returns the byte buffer of the recorded
        /// audio.  The buffer is suitable for use with MPS's MediaDataRecord's
        /// MediaData property.
        ///</summary>
        public byte[] EndAudioRecording()
        {
            // Null when there is no platform manager, so callers must handle a null buffer.
            return _soundManager?.EndAudioRecording();
        }

        /// <summary>
        /// Sends text to the speech engine. 
        /// Applies S&R and slot expansion is specified.
        /// There are no sentence or word highlight callbacks.
        /// </summary>
        public void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text)
        {
            _textSpeaker.SpeakText(mngr, text);
        }

        public void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, PelteMex.Core.SoundFinishedCallback finishedCallback)
        {
            Guid callbackId = Guid.NewGuid();

            // A null callback is stored as well and is skipped when invoked.
            _finishedCallbacks.Add(callbackId, finishedCallback);

            // The callback may run before this method returns, because empty text or a failed
            // Speak invokes it synchronously.
            _textSpeaker.SpeakText(mngr, text, () =>
            {
                ProcessFinishedCallback(callbackId);
            });
        }

        /// <summary>
        /// Sends text to the speech engine. 
        /// Applies S&R and slot expansion is specified.
        /// There are no sentence or word highlight callbacks.
        /// </summary>
        /// <param name="mngr"></param>
        /// <param name="text"></param>
        /// <param name="expandSlots"></param>
        public void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots)
        {
            _textSpeaker.ProcessAndSpeakText(mngr, text, expandSlots);
        }

        /// <summary>
        /// Sends text to the speech engine. 
        /// Applies S&R and slot expansion is specified.
        /// Sentence and word highlight callbacks are made through the bookmark info, if given.
        /// </summary>
        /// <param name="mngr"></param>
        /// <param name="text"></param>
        /// <param name="expandSlots"></param>
        /// <param name="bookmarkInfo"></param>
        public void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, PelteMex.Core.SoundFinishedCallback finishedCallback)
        {
            Guid callbackId = Guid.NewGuid();

            _finishedCallbacks.Add(callbackId, finishedCallback);

            // As with SpeakText, the entry may already be removed when this returns if nothing
            // could be spoken.
            _textSpeaker.ProcessAndSpeakText(mngr, text, expandSlots, bookmarkInfo, () =>
            {
                ProcessFinishedCallback(callbackId);
            });
        }

        /// <summary>
        /// Audio cues are not supported; this does nothing.
        /// </summary>
        /// <param name="text"></param>
        public void SpeakAudioCue(string text)
        {
            
        }
        /// <summary>
        /// Audio cues are not supported; this does nothing and makes no callback.
        /// </summary>
        /// <param name="text"></param>
        public void SpeakAudioCue(string text, PelteMex.Core.SoundFinishedCallback finishedCallback)
        {
            
        }

        /// <summary>
        /// Plays the audio file.  The file should be in the cache folder and referenced with the media cache manager.
        /// Multiple sounds will be queued.  To halt all sounds, call HaltAllSounds.
        /// No callback is done when the file has finished playing.
        /// </summary>
        /// <param name="mngr">The manager that contains the sound file</param>
        /// <param name="soundId">The audio file (referenced by reference name) to play.</param>
        public bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId)
        {
            // Queues the sound with no finished callback.
            return _textSpeaker.PlaySound(mngr, soundId);
        }

        /// <summary>
        /// Plays the audio file.  The file should be in the cache folder and referenced with the media cache manager.
        /// Multiple sounds will be queued if specified.  To halt all sounds, call HaltAllSounds.
        /// A callback is done when the file has finished playing.
        /// </summary>
        /// <param name="mngr">The manager that contains the sound file</param>
        /// <param name="soundId">The audio file (referenced by reference name) to play.</param>
        /// <param name="queue">Queues the sound if true</param>
        /// <param name="finishedCallback">The callback to invoke when sound has finished playing</param>
        public bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback)
        {
            Guid callbackId = Guid.NewGuid();

            _finishedCallbacks.Add(callbackId, finishedCallback);

            // An id that cannot be resolved fires the callback and removes the entry before this
            // returns false.
            return _textSpeaker.PlaySound(mngr, soundId, queue, () =>
            {
                ProcessFinishedCallback(callbackId);
            });
        }

        /// <summary>
        /// Plays the audio (wav) file in the buffer.  To halt all sounds, call HaltAllSounds.
        /// There is no callback when the file has finished playing.
        /// </summary>
        /// <param name="buffer">Audio (wav) file to play.</param>
        public bool PlaySound(byte[] buffer)
        {
            // No callback entry is made, so HaltAndCallbackAllSounds has nothing to invoke for
            // this sound.
            return _soundManager?.PlaySound(buffer) ?? false;
        }

        ///<summary>
        ///Halts all queued sounds from playing, but the sound that is
        ///currently playing will continue to play until completion.
        ///</summary>
        public void Halt()
        {
            _soundManager?.HaltQueuedSounds();
        }

        ///<summary>
        ///Halts all sounds
        ///</summary>
        public void HaltAllSounds()
        {
            // Unlike HaltAndCallbackAllSounds, this does not invoke or clear the stored finished
            // callbacks.
            _soundManager?.HaltAllSounds();
        }

        /// <summary>
        /// Gets whether or not sound is playing through the tts engine.
        /// </summary>
        /// <returns></returns>
        public bool IsPlaying()
        {
            return _soundManager?.IsPlaying() ?? false;
        }

        /// <summary>
        /// Gets whether or not the audio queue is playing an audio cue.
        /// </summary>
        /// <returns></returns>
        public bool IsPlayingAudioCue()
        {
            return _soundManager?.IsPlayingAudioCue() ?? false;
        }
        
        ///<summary>
        /// Gets or sets the tts voice.
        ///</summary>
        public string TTSVoice { get; set; }

        ///<summary>
        /// Gets or sets the tts rate for speaking.
        ///</summary>
        public int TTSRate { get; set; }

        ///<summary>
        /// Gets or sets the tts volume for speaking.
        ///</summary>
        public int TTSVolume { get; set; }
        
        ///<summary>
        /// Gets or sets the voice for SpeakAudioCue.
        ///</summary>
        public string AudioCueVoice { get; set; }

        ///<summary>
        /// Gets or sets the rate for SpeakAudioCue.
        ///</summary>
        public int AudioCueRate { get; set; }
        
        ///<summary>
        /// Gets or sets the volume for SpeakAudioCue.
        ///</summary>
        public int AudioCueVolume { get; set; }
        

        #endregion

        #region Private Speech Methods
        
        /// <summary>
        /// Sends text to the speech engine, but doesn't parse out slots or apply R&S.
        /// </summary>
        private bool Speak(string text)
        {
            return Speak(text, null, null);
        }

        /// <summary>
        /// Sends text to the speech engine, but doesn't parse out slots or apply R&S.
        /// The finishedCallback is invoked after the speech has completed.
        /// </summary>
        private bool Speak(string text, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            MyPromptBuilder pb = new MyPromptBuilder();
            pb.AppendText(text);
            return Speak(pb, null, finishedCallback);
        }

        /// <summary>
        /// A simple prompt builder with ssml markup subset.  Only its text and sound items are spoken.
        /// No text pre-processing, S&R, or slot expansions are done.
        /// An optional callback to handle highlight events.
        /// </summary>
        private bool Speak(MyPromptBuilder pb, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            // False means nothing was queued; TextSpeaker then fires the finished callback itself.
            if (pb == null || pb.Length == 0)
            {
                return false;
            }

            // Convert prompt builder to queue of sound items.
            Queue<BritezaAtlasSoundItem> soundItems = new Queue<BritezaAtlasSoundItem>();

            // Only SoundFile and Text items reach the platform manager; every other item type in
            // the builder is dropped here.
            for (int i = 0; i < pb.Length; i++)
            {
                MyPromptItem mpi = pb[i];
                
                if (mpi.ItemType == MyPromptItemType.SoundFile)
                {
                    soundItems.Enqueue(new BritezaAtlasSoundItem(BritezaAtlasSoundItemType.SoundFile, mpi.TextValue));
                }
                else if(mpi.ItemType == MyPromptItemType.Text)
                {
                    soundItems.Enqueue(new BritezaAtlasSoundItem(BritezaAtlasSoundItemType.Text, mpi.TextValue));
                }
            }

            // A builder holding only non-speakable items, such as styles, also yields false.
            if (soundItems.Count == 0)
            {
                return false;
            }

            // Also false when there is no platform manager.
            return _soundManager?.Speak(soundItems, (type, bookmarkName) =>
            {
                OnSpeechEvent(bookmarkInfo, type, bookmarkName);
            }, () =>
            {
                finishedCallback?.Invoke();
            }) ?? false;
        }

        #endregion

        #region Private Sound Methods

        /// <summary>
        /// Plays the audio file.  The file should be in the cache folder and referenced with the media cache manager.
        /// Multiple sounds will be queued.  To halt all sounds, call HaltAllSounds.
        /// No callback is done when the file has finished playing.
        /// </summary>
        /// <param name="fileName"></param>
        private bool PlaySound(string fileName)
        {
            // Queued, with no finished callback.
            return _soundManager?.PlaySound(fileName, true, null) ?? false;
        }

        /// <summary>
        /// Plays the audio file.  The file should be in the cache folder and referenced with the media cache manager.
        /// Multiple sounds will be queued if specified.  To halt all sounds, call HaltAllSounds.
        /// A callback is done when the file has finished playing.
        /// </summary>
        private bool PlaySound(string fileName, bool queue, SoundFinishedCallback finishedCallback)
        {
            // The wrapping lambda means a null finishedCallback is never invoked.
            return _soundManager?.PlaySound(fileName, queue, () =>
            {
                finishedCallback?.Invoke();
            }) ?? false;
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Fires off bookmarkInfo callbacks for word and sentence highlighting.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="bookmarkName"></param>
        private void OnSpeechEvent(TTSBookmarkInfo bookmarkInfo, BritezaAtlasSpeechEventType type, string bookmarkName)
        {
            // Nothing happens unless both bookmarkInfo and its Callback are set; the same
            // bookmarkInfo is handed back to the callback.
            bookmarkInfo?.Callback?.Invoke(BritezaAtlasSpeechEventToTTSBookmarkCallback(type), bookmarkName, bookmarkInfo);
        }

        /// <summary>
        /// Bookmark and Mark both map to BookmarkCallback; any event type not listed is reported as
        /// EndCallback.
        /// </summary>
        private static TTSBookmarkCallbackType BritezaAtlasSpeechEventToTTSBookmarkCallback(BritezaAtlasSpeechEventType type)
        {
            switch (type)
            {
                case BritezaAtlasSpeechEventType.Start:
                    return TTSBookmarkCallbackType.StartCallback;
                case BritezaAtlasSpeechEventType.Bookmark:
                case BritezaAtlasSpeechEventType.Mark:
                    return TTSBookmarkCallbackType.BookmarkCallback;
                case BritezaAtlasSpeechEventType.End:
                    return TTSBookmarkCallbackType.EndCallback;
                default:
                    return TTSBookmarkCallbackType.EndCallback;
            }
        }

        private string CreateFileFromRecord(MediaDataRecord audioRecord)
        {
            // With a null result, TextSpeaker.PlaySound reports false and fires the callback.
            if (audioRecord == null || audioRecord.AltStreams.Count == 0)
            {
                //the wave file will already be in the cache, so fileName == null is acceptable 
                return null;
            }

            //use the extension of the media name, or a wav extension if it has none.
            string ext = ".wav";
            // Path.GetExtension can throw on names with invalid path characters; any failure keeps
            // ".wav".
            try
            {
                string uofExt = System.IO.Path.GetExtension(audioRecord.MediaName);
                if (!string.IsNullOrEmpty(uofExt)) { ext = uofExt; }
            }
            catch { }
            // Only the first alternate stream is exported.
            DataRecord.AltStream mediaStream = audioRecord.GetAltStream(0);
            //Create a unique file name to avoid  file access conflicts
            string fName = $"media_{mediaStream.RecordID}_{mediaStream.DataLocation}_{mediaStream.DataLength}{ext}";
            // Example: record 12, location 4096, length 880, media name "x.mp3" gives
            // "media_12_4096_880.mp3" in the temp folder. The same stream always maps to the same
            // name, so an existing file is reused instead of exported again.
            string waveFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fName);

            if (!System.IO.File.Exists(waveFile))
            {
                // A failed export yields null.
                if (!mediaStream.Export(waveFile))
                {
                    return null;
                }
            }
            return waveFile;
        }

        private void ProcessFinishedCallback(Guid callbackId)
        {
            // Unknown ids are ignored, either because they were already delivered or cleared by
            // HaltAndCallbackAllSounds.
            if (_finishedCallbacks.TryGetValue(callbackId, out SoundFinishedCallback finishedCallback))
            {
                bool removeSuccess = _finishedCallbacks.Remove(callbackId);
            }
            else
            {
                return;
            }

            // The entry is removed before invoking, so a re-entrant call with the same id does
            // nothing.
            finishedCallback?.Invoke();
        }

        #endregion

        /// <summary>
        /// Maps a sound id to a playable file path; may return null.
        /// </summary>
        private delegate string AudioSourceFromSoundIdDelegate(MpsMediaCacheManager mngr, string soundId);

        #region Subclasses

        /// <summary>
        /// This nested class creates prompt builders from mpi script text.
        /// </summary>
        class TextSpeaker
        {
            #region Public Methods

            /// <summary>
            /// When given, the delegate replaces GetEmbeddedFileName for resolving sound ids, both
            /// in PlaySound and in Sound tags.
            /// </summary>
            public TextSpeaker(BritezaAtlasSoundManager soundManager, PelteMex.AppManager.IAppManagerUI appUi, AudioSourceFromSoundIdDelegate audioSourceFromSoundIdDelegate = null)
            {
                _soundManager = soundManager;
                _appUI = appUi;
                _audioSourceFromSoundIdDelegate = audioSourceFromSoundIdDelegate;
            }

            /// <summary>
            /// Leaves _appUI and the delegate null. CodeEmbed tags then add no text, and sound ids
            /// go through GetEmbeddedFileName.
            /// </summary>
            public TextSpeaker(BritezaAtlasSoundManager soundManager)
            {
                _soundManager = soundManager;
            }


            /// <summary>
            /// Always expands slots and never adds bookmarks.
            /// </summary>
            public void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text)
            {
                ProcessAndSpeakText(mngr, text, true, null, null);
            }
            public void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback)
            {
                ProcessAndSpeakText(mngr, text, true, null, finishedCallback);
            }

            public void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots)
            {
                ProcessAndSpeakText(mngr, text, expandSlots, null, null);
            }
            public void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
            {
                // Null or empty text, or a prompt with nothing speakable, still invokes
                // finishedCallback, synchronously.
                if (!string.IsNullOrEmpty(text))
                {
                    // Bookmarks are added only when bookmarkInfo exists.
                    MyPromptBuilder prompt = SplitTextForSpeech(mngr, text, bookmarkInfo != null, expandSlots);
                    if (!_soundManager.Speak(prompt, bookmarkInfo, finishedCallback))
                    {
                        finishedCallback?.Invoke();
                    }
                }
                else
                {
                    finishedCallback?.Invoke();
                }
            }

            public bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId)
            {
                return PlaySound(mngr, soundId, true, null);
            }
            public bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback)
            {
                // With a null mngr the soundId is used unchanged as a file name.
                if (mngr != null)
                {
                    if (_audioSourceFromSoundIdDelegate != null)
                    {
                        //we might be given the actual media cache manager that is used to play sounds only
                        soundId = _audioSourceFromSoundIdDelegate(mngr, soundId);
                    }
                    else
                    {
                        //possibly a vocab file so we need the full path.
                        soundId = mngr.GetEmbeddedFileName(soundId);
                    }
                }
                // An unresolved id fires the callback now and returns false, so the outer Guid
                // entry is removed.
                if (string.IsNullOrEmpty(soundId))
                {
                    finishedCallback?.Invoke();
                    return false;
                }
                return _soundManager.PlaySound(soundId, queue, finishedCallback);
            }
            #endregion

            #region Private Methods

            /// <summary>
            /// Divide the text into chunks.  Chunks contain: plain text, sound file names that are embedded in the vocab cache (must have the sound elemment as the first part of the chunk), bookmarks and mpi interpreter items that inserts plainText.
            /// </summary>
            /// <param name="text"></param>
            /// <param name="mngr"></param>
            /// <param name="addBookmarks">Currently only directly adds highlight bookmarks</param>
            /// <returns></returns>
            private MyPromptBuilder SplitTextForSpeech(ProjectSys.MpsMediaCacheManager mngr, string text, bool addBookmarks, bool expandSlots)
            {
                // Line breaks reach the engine as ordinary spaces.
                text = text.Replace("\n", " ");
                // The counter is shared by all chunks, so highlight numbers run across the whole
                // text: highlight#0, highlight#1, and so on.
                int markIdx = 0;

                MyPromptBuilder pb = new MyPromptBuilder();

                // ConsumeUpToTag and ParseOne advance text by ref; the loop ends once text becomes
                // null.
                do
                {
                    //Chunk up the text processing tags
                    string plainText = PelteMex.Atom.TextMarkupTag.ConsumeUpToTag(PelteMex.Atom.TextMarkupTagType.Invalid, true, ref text);

                    //Text before the tag
                    if (plainText != null && plainText.Length > 0)
                    {
                        AddPlainTextToSpeech(pb, plainText, addBookmarks, ref markIdx);
                    }


                    if (text != null)
                    {
                        // Grab the tag and text up to ending tag or the end.
                        PelteMex.Atom.TextMarkupTag tag = PelteMex.Atom.TextMarkupTag.ParseOne(ref text);
                        switch (tag.TagType)
                        {
                            case PelteMex.Atom.TextMarkupTagType.Sound:
                                {
                                    // Sound, SlotEmbed and AudioText each get one bookmark before
                                    // them, so each counts as a single highlight unit.
                                    if (addBookmarks)
                                    {
                                        markIdx = AppendBookmark(pb, markIdx);
                                    }
                                    string soundId = tag.StringValue;
                                    if (mngr != null)
                                    {
                                        if (_audioSourceFromSoundIdDelegate != null)
                                        {
                                            //we might be given the actual media cache manager that is used to play sounds only
                                            soundId = _audioSourceFromSoundIdDelegate(mngr, soundId);
                                        }
                                        else
                                        {
                                            //possibly a vocab file so we need the full path.
                                            soundId = mngr.GetEmbeddedFileName(soundId);
                                        }
                                    }
                                    pb.AppendSound(soundId);
                                    break;
                                }
                            case PelteMex.Atom.TextMarkupTagType.SlotEmbed:
                                {
                                    if (addBookmarks)
                                    {
                                        markIdx = AppendBookmark(pb, markIdx);
                                    }
                                    // Slot text gets no per-word bookmarks, for the same reason.
                                    AddPlainTextToSpeech(pb, tag.StringValue, false, ref markIdx);
                                    break;
                                }
                            case PelteMex.Atom.TextMarkupTagType.AudioText:
                                //old style embedded audio text from the previous versions of the toolbox.
                                if (addBookmarks)
                                {
                                    markIdx = AppendBookmark(pb, markIdx);
                                }
                                pb.AppendText((tag.StringValue));
                                break;
                            case PelteMex.Atom.TextMarkupTagType.CodeEmbed:
                                string evalText = null;

                                // Any failure here, including a null window chain, adds nothing
                                // and lets the rest of the text continue.
                                try
                                {
                                    if (_appUI.CurrentWindow != null)
                                    {
                                        evalText = _appUI.CurrentWindow.MainWindow.EvaluateExpression(tag.CodeValue, null)?.ToString();

                                        if (evalText != null && evalText.Length > 0)
                                        {
                                            // Code results get no bookmark at all, so markIdx is
                                            // not advanced for them.
                                            AddPlainTextToSpeech(pb, evalText, false, ref markIdx);
                                        }
                                    }
                                }
                                catch
                                {
                                    evalText = null;
                                }
                                break;

                            case PelteMex.Atom.TextMarkupTagType.Pause:
                                pb.AppendSilence(tag.IntValue);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechEmphasis:
                                pb.AppendSpeechStyle(MyPromptItemType.StyleEmphasis, (tag.StringValue));
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechPitch:
                                pb.AppendSpeechStyle(MyPromptItemType.StylePitch, tag.IntValue);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechRate:
                                pb.AppendSpeechStyle(MyPromptItemType.StyleRate, (tag.IntValue));
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechVolume:
                                pb.AppendSpeechStyle(MyPromptItemType.StyleVolume, tag.IntValue);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechNormal:
                                // BoolValue selects the start or stop item.
                                pb.AppendSpeechStyle(tag.BoolValue ? MyPromptItemType.StyleBoldMode : MyPromptItemType.StyleBoldModeStop, 0);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechItalic:
                                pb.AppendSpeechStyle(tag.BoolValue ? MyPromptItemType.StyleItalicMode : MyPromptItemType.StyleItalicModeStop, 0);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechLanguage:
                                pb.AppendSpeechContext(tag.MPIContextValue);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechSpell:
                                pb.AppendSpeechStyle(MyPromptItemType.StyleSpell, 0);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechUnderline:
                                pb.AppendSpeechStyle(MyPromptItemType.StyleUnderline, 0);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechStrikeOut:
                                pb.AppendSpeechStyle(MyPromptItemType.StyleStrikethrough, 0);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechSubscript:
                                pb.AppendSpeechStyle(MyPromptItemType.StyleSubscript, 0);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechSuperscript:
                                pb.AppendSpeechStyle(MyPromptItemType.StyleSuperscript, 0);
                                break;
                            case PelteMex.Atom.TextMarkupTagType.SpeechEffect:
                                pb.AppendSpeechEffect(tag.StringValue);
                                break;
                            default:
                                // Unknown tags are logged and dropped; parsing continues with the
                                // remaining text.
                                Common.NetStandard.Logging.LogWarn("Unhandled Tag: {0}", tag.TextValue);
                                break;
                        }
                    }

                } while (text != null);

                return pb;
            }

            /// <summary>
            /// Splits at each word start. Each word plus the non-word characters after it becomes
            /// one Text item, with a bookmark before the word when addBookmarks is set. Example
            /// with markIdx 0: "Hi, you" gives highlight#0, "Hi, ", highlight#1, "you", leaving
            /// markIdx at 2. Leading non-word characters form their own item with no bookmark.
            /// </summary>
            private void AddPlainTextToSpeech(MyPromptBuilder pb, string text, bool addBookmarks, ref int markIdx)
            {
                bool collectWord = false;
                string currText = "";
                for (int i = 0; i < text.Length; i++)
                {
                    if (PelteMex.LWData.LWDataManager.IsWordCharacter(text[i]))
                    {
                        if (collectWord)
                        {
                            currText += text[i].ToString();
                        }
                        else
                        {
                            if (currText.Length > 0)
                            {
                                pb.AppendText(currText);
                            }
                            if (addBookmarks)
                            {
                                markIdx = AppendBookmark(pb, markIdx);
                            }
                            // Starts the new word; the previous text was flushed above.
                            currText = text.Substring(i, 1);
                            collectWord = true;
                        }
                    }
                    else
                    {
                        collectWord = false;
                        currText += text[i].ToString();
                    }
                }
                if (currText.Length > 0)
                {
                    pb.AppendText(currText);
                }
            }

            /// <summary>
            /// Returns the next index; callers must keep it so names stay unique.
            /// </summary>
            private int AppendBookmark(MyPromptBuilder pb, int idx)
            {
                pb.AppendBookmark("highlight#" + idx.ToString());
                return idx + 1;
            }

            #endregion

            #region Private Fields

            private readonly AudioSourceFromSoundIdDelegate _audioSourceFromSoundIdDelegate;
            private readonly BritezaAtlasSoundManager _soundManager;
            private readonly PelteMex.AppManager.IAppManagerUI _appUI;

            #endregion
        }
        #endregion
    }
}
