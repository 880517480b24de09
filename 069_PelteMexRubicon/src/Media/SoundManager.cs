/*
 * Manages speech, audio cues and media-file playback, and wraps the recording service. Queued
 * items play one at a time: Enqueue inserts at index 0, and a 500 ms timer moves the oldest item,
 * at the end of the list, into _currentItem once the previous one has completed. Marked-up speech
 * text is parsed into a prompt builder, then split at sound-file entries into alternating TTS and
 * media-URL items, and the caller's finishing callback is attached to the last of them. Audio cues
 * give way to any queued speech and are cleared when new parsed speech arrives. Unqueued sounds
 * start at once alongside the queue.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;

using ProjectSys;
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.TTS;

using PelteMex.LWData;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Media
{
    public class SoundManager : ISoundManager
    {
        /// <summary>
        /// Supplies MediaHostServiceURL, the base used for every media-file URL built here.
        /// </summary>
        private IAppMngr _appMngr;

        /// <summary>
        /// Newest item at index 0 and oldest at the end. The timer always takes from the end, so
        /// items play in the order they were added.
        /// </summary>
        private List<SoundItem> _soundQueue;
        /// <summary>
        /// Items started immediately outside the queue. Completed ones are removed on each
        /// completion callback, and HaltAllSounds clears the whole list.
        /// </summary>
        private List<SoundItem> _unqueuedSounds;
        /// <summary>
        /// The item the timer last started. It stays set after that item completes until the next
        /// dequeue, and the private Speak sets it to null after halting a cue so the next tick
        /// dequeues at once.
        /// </summary>
        private SoundItem _currentItem;
        /// <summary>
        /// True only after Pause was called with a current item, until Resume or Halt. While true,
        /// IsPlaying reports false.
        /// </summary>
        private bool _isPaused;

        private System.Timers.Timer _soundQueueTimer;

        public IAudioPlaybackService PlaybackService { get; private set; }
        public IAudioRecordingService RecordingService { get; private set; }
        public ITextToSpeechService TextToSpeechService { get; private set; }

        public SoundManager(IAppMngr appMngr, IAudioPlaybackService playbackService, IAudioRecordingService recordingService, 
                            ITextToSpeechService textToSpeechService)
        {
            PlaybackService = playbackService;
            RecordingService = recordingService;
            TextToSpeechService = textToSpeechService;

            _appMngr = appMngr;

            _soundQueue = new List<SoundItem>();
            _unqueuedSounds = new List<SoundItem>();
            _currentItem = null;
            _isPaused = false;

            // The timer starts in the constructor, so the queue is polled from construction
            // onward. An item therefore waits up to one 500 ms interval before it starts.
            _soundQueueTimer = new System.Timers.Timer();
            _soundQueueTimer.Interval = 500;
            _soundQueueTimer.Elapsed += _soundQueueTimer_tick;
            // With SynchronizingObject set, System.Timers.Timer hands each Elapsed call to this
            // invoker instead of raising it directly on a thread-pool thread.
            _soundQueueTimer.SynchronizingObject = new CommonRefactor.Base.Threading.SynchronizationContextInvoke(_soundQueueTimer);
            _soundQueueTimer.Start();
            
        }

        #region Sound recording functions (for mic symbols) / Simply a wrapper for the Audio Recording Service currently

        /// <summary>
        /// Returns false when there is no recording service; otherwise returns the service's own
        /// result.
        /// </summary>
        public bool StartAudioRecording()
        {
            if (RecordingService == null)
                return false;

            return RecordingService.StartAudioRecording();
        }

        /// <summary>
        /// Returns null when there is no recording service; otherwise returns the recorded bytes
        /// from the service.
        /// </summary>
        public byte[] EndAudioRecording()
        {
            if (RecordingService == null)
                return null;

            return RecordingService.EndAudioRecording();
        }

        #endregion

        #region Sound playback functions (for speech symbols, audio cues, mp3 symbols)

        /// <summary>
        /// Always expands slots and never adds bookmarks, because the bookmark info is null.
        /// </summary>
        public void SpeakText(MpsMediaCacheManager mngr, string text)
        {
            ProcessAndSpeakText(mngr, text, true, null, null);
        }

        public void SpeakText(MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback)
        {
            ProcessAndSpeakText(mngr, text, true, null, finishedCallback);
        }

        public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots)
        {
            ProcessAndSpeakText(mngr, text, expandSlots, null, null);
        }

        /// <summary>
        /// Bookmarks are generated only when bookmarkInfo is non-null. For null or empty text
        /// nothing is queued and the callback runs synchronously.
        /// </summary>
        public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            //Speak the text
            if (!string.IsNullOrEmpty(text))
            {
                MyPromptBuilder prompt = SplitTextForSpeech(mngr, text, bookmarkInfo != null, expandSlots);
                Speak(prompt, bookmarkInfo, finishedCallback); // Use an event handler to trigger the symbol color change at the appropriate time
            }
            else
            {
                if (finishedCallback != null)
                    finishedCallback();
            }
        }

        /// <summary>
        /// Queues the text as one TTS item with no markup parsing. Halting a playing cue also
        /// clears every queued item, not only the cue. Queued cues are kept, and _currentItem is
        /// left for the timer to replace.
        /// </summary>
        public bool Speak(string text, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                ReturnError(finishedCallback);
                return false;
            }

            //If an audio cue is playing, stop the audio cue and play the speech
            if (IsPlayingAudioCue())
                Halt();

            //If the sound is paused, then properly resume it since it is voice playback
            if (IsPaused())
                Resume();

            TTSSoundItem speechItem = new TTSSoundItem(text, false, TextToSpeechService, bookmarkInfo, finishedCallback);
            Enqueue(speechItem);

            return true;
        }

        /// <summary>
        /// Handles parsed prompts. A playing cue is halted, which also clears the queue, and
        /// _currentItem is reset so the next tick starts the speech immediately. Cues still queued
        /// are then dropped so they cannot play after the new speech.
        /// </summary>
        private bool Speak(MyPromptBuilder pb, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if (pb == null || pb.Length == 0)
            {
                ReturnError(finishedCallback);
                return false;
            }

            //If an audio cue is playing, stop the audio cue and play the speech
            if (IsPlayingAudioCue())
            {
                Halt();
                _currentItem = null;
            }

            ClearAllAudioCues();

            //If the sound is paused, then properly resume it since it is voice playback
            if (IsPaused())
                Resume();

            // The empty-prompt case was handled above, so this only fails if the same check in
            // EnqueuePromptBuilder fails.
            if (!EnqueuePromptBuilder(pb, true, bookmarkInfo, finishedCallback))
                return false;

            return true;
        }

        public void SpeakAudioCue(string text)
        {
            SpeakAudioCue(text, null);
        }

        /// <summary>
        /// Drops the cue if speech is waiting, or if non-cue sound is playing or paused; the
        /// callback is not called in these cases. A playing cue is replaced, and because the speech
        /// check already passed, Halt only discards cues.
        /// </summary>
        public void SpeakAudioCue(string text, SoundFinishedCallback finishedCallback)
        {
            if (IsSpeechQueued()) // Don't interrupt speech that is waiting to play. Doesn't make sense to voice navigation alerts to screen readers.
                return;

            //If a sound is playing, but it is not an audio cue, then do not play the audio cue
            if (IsPlayingAudioCue())
                Halt();
            else if (IsPlaying() || IsPaused()) // Don't interrupt any non-TTS sound playback (e.g. voice recording).
            {
                return;
            }

            // The true flag marks the item as a cue, which IsPlayingAudioCue, IsSpeechQueued and
            // ClearAllAudioCues rely on.
            TTSSoundItem audioCueItem = new TTSSoundItem(text, true, TextToSpeechService, null, finishedCallback);
            Enqueue(audioCueItem);
        }

        /// <summary>
        /// IsPlaying returns false for a null _currentItem, so the short-circuit protects the
        /// dereference.
        /// </summary>
        public bool IsPlayingAudioCue()
        {
            return IsPlaying() && _currentItem.IsAudioCue;
        }

        /// <summary>
        /// Returns true if any queued item is not a cue.
        /// </summary>
        private bool IsSpeechQueued()
        {
            foreach (SoundItem item in _soundQueue)
            {
                if (!item.IsAudioCue)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Splits the prompt at each sound-file item. For items [t0, t1, snd2, t3]: the first
        /// search finds index 2, so TTS covering 0..1 is queued, then a media item for snd2, and
        /// lastEnqueueIdx becomes 3. The next search finds nothing, so TTS covering 3..3 is queued
        /// and receives the callback. Adjacent sound files produce no empty TTS item between them,
        /// because index equals lastEnqueueIdx.
        /// </summary>
        private bool EnqueuePromptBuilder(MyPromptBuilder pb, bool isAsync, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if (pb == null || pb.Length == 0)
                return false;

            int index;
            int lastEnqueueIdx = 0;
            SoundItem lastItem = null;

            while ((index = pb.FindItemOfType(lastEnqueueIdx, MyPromptItemType.SoundFile)) >= 0)
            {
                if (index > lastEnqueueIdx)
                {
                    // The range end is inclusive, as the tail below also shows by passing
                    // pb.Length - 1 as the end.
                    TTSSoundItem ttsItem = new TTSSoundItem(new MyPromptBuilder(pb, lastEnqueueIdx, index - 1), false, TextToSpeechService, bookmarkInfo, null);
                    lastItem = ttsItem;
                    Enqueue(ttsItem);
                }

                string fileName = pb[index].TextValue;

                // The escaped file name is appended straight after MediaHostServiceURL and
                // "mediaFile/", with no separator added.
                URIRequestSoundItem mediaItem = new URIRequestSoundItem(_appMngr.MediaHostServiceURL + "mediaFile/" + Uri.EscapeUriString(fileName), PlaybackService, null);
                Enqueue(mediaItem);
                lastItem = mediaItem;

                lastEnqueueIdx = index + 1;
            }

            if (lastEnqueueIdx < pb.Length)
            {
                MyPromptBuilder unprocessedPrompt;
                // When the prompt has no sound files, the original builder is used directly
                // instead of a copied range.
                if (lastEnqueueIdx == 0)
                    unprocessedPrompt = pb;
                else
                    unprocessedPrompt = new MyPromptBuilder(pb, lastEnqueueIdx, pb.Length - 1);

                TTSSoundItem ttsItem = new TTSSoundItem(unprocessedPrompt, false, TextToSpeechService, bookmarkInfo, null);
                Enqueue(ttsItem);
                lastItem = ttsItem;
            }

            // Only the final piece carries the callback, so it fires after the whole prompt has
            // played. Earlier pieces were created with a null callback.
            if (lastItem != null)
                lastItem.SetCallback(finishedCallback);

            return true;
        }

        /// <summary>
        /// Calls the callback synchronously so callers waiting on completion are not left hanging,
        /// then reports failure.
        /// </summary>
        private bool ReturnError(SoundFinishedCallback finishedCallback)
        {
            if (finishedCallback != null)
                finishedCallback();

            return false;
        }

        private void ClearAllAudioCues()
        {
            int i = 0;

            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // item into position i.
            while (i < _soundQueue.Count)
            {
                if (_soundQueue[i].IsAudioCue)
                    _soundQueue.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Builds the prompt by alternating between plain text and one parsed tag. ConsumeUpToTag
        /// and ParseOne advance text by reference, and the loop ends when text becomes null.
        /// Newlines are replaced with spaces first. Tags the switch does not list are ignored.
        /// </summary>
        private MyPromptBuilder SplitTextForSpeech(MpsMediaCacheManager mngr, string text, bool addBookmarks, bool expandSlots)
        {
            //Now find any HTML-like markup and process each inline
            MyPromptBuilder pb = new MyPromptBuilder();
			
			// '{embedslot}' tag introduced by "UTILITIES > Recently Viewed" formatting screen symbol. Very little text is likely when it is stored, but could contain new line chars.
			// It seems better to remove new line char when creates MyPromptBuilder to generate text content correctly for the log.
            text = text.Replace("\n", " ");
			
            // One counter is shared across plain text and tags, so bookmarks are numbered
            // highlight#0, highlight#1 and so on in order of appearance.
            int bmIdx = 0;
            do
            {
                string foundText = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.AutoDetect, true, ref text);
                if (foundText != null && foundText.Length > 0)
                    AddPlainTextToSpeech(pb, foundText, addBookmarks, ref bmIdx);

                if (text != null)
                {
                    // Each tag kind maps onto a single prompt item. Only the embed-slot,
                    // say-as-value and slot-value tags take a bookmark, because they are the ones
                    // that carry spoken content.
                    TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);
                    switch (tag.TagType)
                    {
                        case TextMarkupTagType.EmbedSlot:
                            if (addBookmarks)
                                bmIdx = AppendBookmark(pb, bmIdx);

                            string embedFile = tag.StringValue;
                            //We need to make sure the embedded file name is correct, since each platform saves embedded files differently
                            if (mngr != null)
                                embedFile = mngr.GetEmbeddedFileName(embedFile);

                            // This sound item is what EnqueuePromptBuilder later splits out into a
                            // separate media URL request.
                            pb.AppendSound(embedFile);
                            break;
                        case TextMarkupTagType.SayAsValue:
                            if (addBookmarks)
                                bmIdx = AppendBookmark(pb, bmIdx);
                            // Passing false keeps the whole say-as value under the single bookmark
                            // appended just above.
                            AddPlainTextToSpeech(pb, tag.StringValue, false, ref bmIdx);
                            break;
                        case TextMarkupTagType.SlotValue:
                            if (addBookmarks)
                                bmIdx = AppendBookmark(pb, bmIdx);
                            // The slot value is added as one text item, so it gets one bookmark
                            // however many words it contains.
                            pb.AppendText(tag.StringValue);
                            break;
                        case TextMarkupTagType.Silence:
                            pb.AppendSilence(tag.IntValue);
                            break;
                        case TextMarkupTagType.SpeechSayAs:
                            pb.AppendSpeechStyle(MyPromptItemType.SayAs, tag.StringValue);
                            break;
                        case TextMarkupTagType.SpeechOutputVolume:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechVolume, tag.IntValue);
                            break;
                        case TextMarkupTagType.SpeechRate:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechRate, tag.IntValue);
                            break;
                        case TextMarkupTagType.SpeechPitch:
                            pb.AppendSpeechStyle(MyPromptItemType.SpeechPitch, tag.IntValue);
                            break;
                        case TextMarkupTagType.SpeechPitchEffect:
                            pb.AppendSpeechStyle(tag.BoolValue ? MyPromptItemType.SpeechPitchEffectOn : MyPromptItemType.SpeechPitchEffectOff, 0);
                            break;
                        case TextMarkupTagType.SpeechSuppressDialogue:
                            pb.AppendSpeechStyle(tag.BoolValue ? MyPromptItemType.SuppressDialog : MyPromptItemType.EnableDialog, 0);
                            break;
                        case TextMarkupTagType.SpeechContext:
                            pb.AppendSpeechContext(tag.MPIContextValue);
                            break;
                        case TextMarkupTagType.SpeechParagraph:
                            pb.AppendSpeechStyle(MyPromptItemType.Paragraph, 0);
                            break;
                        case TextMarkupTagType.SpeechSentence:
                            pb.AppendSpeechStyle(MyPromptItemType.Sentence, 0);
                            break;
                        case TextMarkupTagType.SpeechPhoneme:
                            pb.AppendSpeechStyle(MyPromptItemType.MarkPoint, 0);
                            break;
                        case TextMarkupTagType.SpeechEmphasis:
                            pb.AppendSpeechStyle(MyPromptItemType.Emphasis, 0);
                            break;
                        case TextMarkupTagType.SpeechEmphasisReduced:
                            pb.AppendSpeechStyle(MyPromptItemType.EmphasisReduced, 0);
                            break;
                        case TextMarkupTagType.SpeechEffect:
                            pb.AppendSpeechEffect(tag.StringValue);
                            break;
                        default:
                            break;
                    }
                }
            } while (text != null);

            return pb;
        }

        /// <summary>
        /// Places a bookmark before each word and keeps non-word characters with the preceding
        /// text. For "Hi, you" starting at 0, the result is highlight#0, "Hi, ", highlight#1,
        /// "you". markIdx is passed by reference so the caller's numbering continues.
        /// </summary>
        private void AddPlainTextToSpeech(MyPromptBuilder pb, string text, bool addBookmarks, ref int markIdx)
        {
            //We need to parse the text char by char - this ensures that added bookmarks occur when
            //the corresponding text for that bookmark happens first
            bool isWord = false;
            string partialStr = "";
            for (int i = 0; i < text.Length; i++)
            {
                // Whether a character counts as part of a word is decided by LWDataManager, not by
                // char classification.
                if (LWDataManager.IsWordCharacter(text[i]))
                {
                    if (isWord) //This is part of a word
                    {
                        partialStr += text[i];
                    }
                    else //This is the beginning of a word
                    {
                        // Pending text is flushed before the bookmark, so the bookmark lands right
                        // before the word it marks.
                        if (partialStr.Length > 0)
                        {
                            pb.AppendText(partialStr);
                        }
                        if (addBookmarks)
                            markIdx = AppendBookmark(pb, markIdx);
                        partialStr = text.Substring(i, 1);
                        isWord = true;
                    }
                }
                else
                {
                    isWord = false;
                    partialStr += text[i];
                }
            }

            // Flushes whatever is left at the end of the text, whether it is a word or trailing
            // punctuation.
            if (partialStr.Length > 0)
            {
                pb.AppendText(partialStr);
            }
        }

        /// <summary>
        /// Returns the next free index so callers can keep numbering consistent.
        /// </summary>
        private int AppendBookmark(MyPromptBuilder pb, int idx)
        {
            pb.AppendBookmark("highlight#" + idx.ToString());
            return idx + 1;
        }

        public bool PlaySound(MpsMediaCacheManager mngr, string soundId)
        {
            return PlaySound(mngr, soundId, true, null);
        }

        /// <summary>
        /// The embedded-name lookup runs first, so a name the manager maps to null or empty fails
        /// here. In that case the callback runs synchronously and false is returned.
        /// </summary>
        public bool PlaySound(MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback)
        {
            if (mngr != null)
                soundId = mngr.GetEmbeddedFileName(soundId);

            if (string.IsNullOrEmpty(soundId))
            {
                if (finishedCallback != null)
                    finishedCallback();
                return false;
            }

            return PlaySound(soundId, queue, finishedCallback);
        }

        public bool PlaySound(byte[] buffer)
        {
            return true;
        }

        private bool PlaySound(string fileName)
        {
            return PlaySound(fileName, true, null);
        }

        /// <summary>
        /// Always returns true. Whether the sound plays is decided later by the queue or by the
        /// item itself.
        /// </summary>
        private bool PlaySound(string fileName, bool queue, SoundFinishedCallback finishedCallback)
        {
            SoundItem mediaItem = new URIRequestSoundItem(_appMngr.MediaHostServiceURL + "mediaFile/" + Uri.EscapeUriString(fileName), PlaybackService, finishedCallback);
            PlayOrQueueSoundItem(mediaItem, queue, finishedCallback);

            return true;
        }

        /// <summary>
        /// Stops the current item and every queued item and clears the pause flag. Unqueued sounds
        /// keep playing.
        /// </summary>
        public void Halt()
        {
            if (_currentItem != null)
                _currentItem.Halt();

            ClearQueue();

            _isPaused = false;
        }

        /// <summary>
        /// Asks the playback service to halt everything, forgets the unqueued sounds, then halts
        /// the queue as well.
        /// </summary>
        public void HaltAllSounds()
        {
            HaltAllAudioPlaybackRequest request = new HaltAllAudioPlaybackRequest();
            PlaybackService.ProcessAudioPlaybackRequest(request);

            _unqueuedSounds.Clear();

            Halt();
        }

        /// <summary>
        /// Does nothing when no item has been started, so the pause flag is only set when there is
        /// an item to resume.
        /// </summary>
        public void Pause()
        {
            if (_currentItem != null)
            {
                _currentItem.Pause();
                _isPaused = true;
            }
        }

        public void Resume()
        {
            if (_currentItem != null && _isPaused)
            {
                _currentItem.Resume();
                _isPaused = false;
            }
        }

        /// <summary>
        /// A paused item counts as not playing, so IsPlayingAudioCue and the cue checks in
        /// SpeakAudioCue treat a pause as idle playback.
        /// </summary>
        public bool IsPlaying()
        {
            if (_isPaused)
                return false;

            return _currentItem != null && !_currentItem.IsItemCompleted;
        }

        public bool IsPaused()
        {
            return _isPaused;
        }


        /// <summary>
        /// These properties pass straight through to the TTS service. Speech and audio cues have
        /// separate voice, rate and volume settings there.
        /// </summary>
        public string TTSVoice
        {
            get { return TextToSpeechService.TextToSpeechVoice; }
            set { TextToSpeechService.TextToSpeechVoice = value; }
        }

        public int TTSRate
        {
            get { return TextToSpeechService.TextToSpeechRate; }
            set { TextToSpeechService.TextToSpeechRate = value; }
        }

        public int TTSVolume
        {
            get { return TextToSpeechService.TextToSpeechVolume; }
            set { TextToSpeechService.TextToSpeechVolume = value; }
        }

        public string AudioCueVoice
        {
            get { return TextToSpeechService.AudioCueVoice; }
            set { TextToSpeechService.AudioCueVoice = value; }
        }

        public int AudioCueRate
        {
            get { return TextToSpeechService.AudioCueRate; }
            set { TextToSpeechService.AudioCueRate = value; }
        }

        public int AudioCueVolume
        {
            get { return TextToSpeechService.AudioCueVolume; }
            set { TextToSpeechService.AudioCueVolume = value; }
        }

        /// <summary>
        /// When queue is true, a playing cue is halted, which clears the queue, and a paused item
        /// is resumed before the new item is added. When queue is false, the item starts
        /// immediately and ignores the pause and cue state.
        /// </summary>
        private bool PlayOrQueueSoundItem(SoundItem item, bool queue, SoundFinishedCallback finishedCallback)
        {
            if (queue && IsPlayingAudioCue())
                Halt();

            if (queue && IsPaused())
                Resume();

            if (queue)
            {                
                Enqueue(item);
            }
            else
            {
                _unqueuedSounds.Add(item);
                // The completion hook is used to remove finished items from the unqueued list.
                item.SetCallback(UnqueuedItemComplete);
                item.PlayNow();
            }

            return true;
        }

        /// <summary>
        /// Removes every completed unqueued item, not just the one whose completion triggered the
        /// call.
        /// </summary>
        private void UnqueuedItemComplete()
        {
            _unqueuedSounds.RemoveAll(item => item.IsItemCompleted);
        }

        private async void ExecuteCallback(SoundFinishedCallback finishedCallback)
        {
            if (finishedCallback != null)
            {
                await Task.Delay(300);
                finishedCallback();
            }
        }

        /// <summary>
        /// Inserting at the front keeps the oldest item at the end, where DequeueToCurrent reads
        /// it.
        /// </summary>
        private void Enqueue(SoundItem item)
        {
            _soundQueue.Insert(0, item);
        }

        /// <summary>
        /// Takes the oldest item and makes it current. Returns null and leaves _currentItem
        /// unchanged when the queue is empty.
        /// </summary>
        private SoundItem DequeueToCurrent()
        {
            if (_soundQueue.Count == 0)
                return null;

            SoundItem item = _soundQueue[_soundQueue.Count - 1];
            _soundQueue.Remove(item);

            _currentItem = item;

            return item;
        }

        /// <summary>
        /// Every queued item is halted before being discarded, including items that have not
        /// started yet.
        /// </summary>
        private void ClearQueue()
        {
            foreach (SoundItem item in _soundQueue)
                item.Halt();

            _soundQueue.Clear();
        }

        private bool IsQueueClear()
        {
            return _soundQueue.Count == 0;
        }

        #endregion

        // This is an artificial 'queue' that simply prevents the sounds from playing simultaneously.
        // Each queued item is started only once the current item has completed.
        private void _soundQueueTimer_tick(object sender, ElapsedEventArgs e)
        {
            // At most one item starts per tick. For example, if an item finishes just after a
            // tick, the next one starts up to about 500 ms later.
            if (_currentItem == null || _currentItem.IsItemCompleted)
            {
                SoundItem item = DequeueToCurrent();

                if (item != null)
                    item.PlayNow();
            }
        }
    }
}
