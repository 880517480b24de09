/*
 * Routes speech and audio playback requests to named sequencers. Each sequencer owns a FIFO queue
 * that plays one item at a time, plus a pool of threads for mixed items that play alongside that
 * queue. SpeechAudioService keeps the sequencers in a concurrent dictionary, creates one on first
 * use of an identifier, and combines their state, halting and disposal. A PlaybackSequencer
 * invokes a PlaybackQuery to get a context, may halt existing playback, then either enqueues the
 * item for its queue-processor thread or hands it to a free PlaybackThread. Both kinds of thread
 * poll their current item, starting it while Waiting and ending it once its engine reports
 * playback finished. Engines are pooled and reused per sequencer, each ContextItem changes state
 * only under its own upgradeable lock, and callbacks go through the main thread dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Briteza.Sas
{
    /// <summary>
    /// A high level means of accessing and utilizing OS facilities for speech and audio playback.
    /// </summary>
    public sealed partial class SpeechAudioService : IDisposable
    {
        /// <summary>
        /// Identifier used whenever a caller passes a null or empty sequencer id, so Play(query)
        /// and Play(null, query) share one sequencer.
        /// </summary>
        private static readonly string SasDefaultSequencerId = "d9916a52-88d2-44a9-acf5-6c09c21cff7a";
        private readonly ISasVoiceFactory _voiceFactory;
        private readonly ISasAudioPlayerFactory _audioPlayerFactory;
        private readonly ISasThreadFactory _threadFactory;
        private readonly ISasMainThreadDispatcher _mainThreadDispatcher;
        /// <summary>
        /// Sequencers keyed by identifier; GetOrCreateSequencer adds entries and DetachSequencer
        /// removes them when a sequencer is disposed.
        /// </summary>
        private readonly ConcurrentDictionary<string, IPlaybackSequencer> _sequencers;

        public SpeechAudioService(ISasVoiceFactory voiceFactory, ISasAudioPlayerFactory audioPlayerFactory, ISasThreadFactory threadFactory, ISasMainThreadDispatcher mainThreadDispatcher)
        {
            // Every dependency is required and a null one throws before any state is built; the
            // same factories and dispatcher are later handed to each sequencer this service
            // creates.
            _voiceFactory = voiceFactory ?? throw new ArgumentNullException(nameof(voiceFactory));
            _audioPlayerFactory = audioPlayerFactory ?? throw new ArgumentNullException(nameof(audioPlayerFactory));
            _threadFactory = threadFactory ?? throw new ArgumentNullException(nameof(threadFactory));
            _mainThreadDispatcher = mainThreadDispatcher ?? throw new ArgumentNullException(nameof(mainThreadDispatcher));
            _sequencers = new ConcurrentDictionary<string, IPlaybackSequencer>();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) disposes each registered sequencer, and each of them removes itself
            // from _sequencers as it goes.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Retreives or creates a playback queue identified by the specified identifier.
        /// </summary>
        public IPlaybackSequencer GetOrCreateSequencer(string identifier)
        {
            // Null and empty ids both map to the shared default sequencer.
            if (string.IsNullOrEmpty(identifier))
            {
                identifier = SasDefaultSequencerId;
            }
            // Lookup and store are separate steps: when nothing is found a sequencer is built, and
            // AddOrUpdate stores it with an update delegate that makes this newly built instance
            // win even if another was stored under the key in between. The method returns the
            // sequencer this call found or built.
            if (!_sequencers.TryGetValue(identifier, out var sequencer))
            {
                sequencer = new PlaybackSequencer(this, identifier,
                    _voiceFactory, _audioPlayerFactory, _threadFactory, _mainThreadDispatcher);
                _sequencers.AddOrUpdate(identifier, sequencer, (key, value) => sequencer);
            }
            return sequencer;
        }

        /// <summary>
        /// Retreives state regarding whether there is any audio playing or queued for play.
        /// Playable items made of type <see cref="AudioToken"/> that could not be played or queued will not be included in this state.
        /// </summary>
        public PlaybackState GetCurrentState()
        {
            // With no sequencers nothing has ever been played, so every flag is false and the
            // token list is null rather than empty.
            if (_sequencers.Count == 0)
            {
                return new PlaybackState(false, false, false, null);
            }
            // Flags are OR-combined across sequencers and tokens are concatenated. For example,
            // sequencer A playing [t1] from its queue and sequencer B playing [t2] as a mixed item
            // give playing true, mixed true and tokens [t1, t2].
            bool isPlaying = false, hasQueued = false, hasMixed = false;
            var playingTokens = new List<ISasToken>();
            foreach (var sequencer in _sequencers.Values)
            {
                var state = sequencer.GetCurrentState();
                isPlaying |= state.IsCurrentlyPlaying;
                hasQueued |= state.HasQueuedItems;
                hasMixed |= state.HasMixedItems;
                playingTokens.AddRange(state.PlayingTokens);
            }
            return new PlaybackState(isPlaying, hasQueued, hasMixed, playingTokens);
        }

        /// <summary>
        /// Play the given <see cref="PlaybackQuery"/>.
        /// Alias for <see cref="Play(string, PlaybackQuery)"/>
        /// using the default identifier.
        /// </summary>
        public ISasCancellationToken Play(PlaybackQuery query)
        {
            // Passing null makes GetOrCreateSequencer pick the default sequencer.
            return Play(null, query);
        }

        /// <summary>
        /// Play the given <see cref="PlaybackQuery"/> using the PlaybackSequencer identified by sequencerId.
        /// </summary>
        public ISasCancellationToken Play(string sequencerId, PlaybackQuery query)
        {
            // A null query returns null without creating a sequencer. Otherwise the sequencer is
            // created on demand and its token is returned, which is also null when the query
            // yields no context or no token.
            if (query == null)
            {
                return null;
            }
            var playbackSequencer = GetOrCreateSequencer(sequencerId);
            return playbackSequencer.Play(query);
        }

        /// <summary>
        /// Halts queued playback and currently playing speech and audio.
        /// </summary>
        public void HaltAll()
        {
            // Halts both the primary queue and the mixed threads of each sequencer; the sequencers
            // themselves stay registered and usable.
            foreach (var sequencer in _sequencers.Values)
            {
                sequencer.HaltAll();
            }
        }

        /// <summary>
        /// Asks each PlaybackSequencer to destroy its inactive speech engines that use voiceInfo;
        /// OfType skips any other IPlaybackSequencer implementation.
        /// </summary>
        public void ReleaseVoice(ISasVoiceInfo voiceInfo)
        {
            foreach (var sequencer in _sequencers.Values.OfType<PlaybackSequencer>())
            {
                sequencer.ReleaseVoice(voiceInfo);
            }
        }

        /// <summary>
        /// Release all current resources and halt all playback.
        /// Note that calling <see cref="Reset"/> will not return this <see cref="SpeechAudioService"/> instance
        /// into a usable state, meaning that calling <see cref="Play(PlaybackQuery)"/> is unsafe
        /// after this method is called.
        /// </summary>
        public void Reset()
        {
            // Halting comes first, so queued and mixed items get their cancellation scheduled
            // before the sequencers, their threads and their engines are disposed.
            HaltAll();
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // ToList takes a snapshot because each sequencer's Dispose calls DetachSequencer,
                // which removes it from _sequencers while this loop runs.
                foreach (var sequencer in _sequencers.Values.ToList())
                {
                    sequencer.Dispose();
                }
            }
        }

        private void DetachSequencer(IPlaybackSequencer sequencer)
        {
            // Removal is by key, so whatever sequencer is stored under this identifier is removed.
            _sequencers.TryRemove(sequencer.Identifier, out var _);
        }

        private sealed partial class PlaybackSequencer : IPlaybackSequencer
        {
            /// <summary>
            /// Idle timeout given to the queue processor and to a busy PlaybackThread while they
            /// have work; -1 (Timeout.Infinite) replaces it when they sleep.
            /// </summary>
            private static readonly int PollTimeoutValue = 100;
            /// <summary>
            /// Compared against differences of Environment.TickCount, so finished mixed threads are
            /// pruned at most once every 60000 ms.
            /// </summary>
            private static readonly int ClearThreshold = 60000;
            private static readonly int CachedThreadsClearThreshold = ClearThreshold;
            /// <summary>
            /// OnQueueProcessorTimeout disposes inactive engines whose DeactivatedTime is at least
            /// this old.
            /// </summary>
            private static readonly TimeSpan DestroyDeactivatedEngineThreshold = TimeSpan.FromMinutes(5);

            private readonly SpeechAudioService _owner;
            private readonly ISasVoiceFactory _voiceFactory;
            private readonly ISasAudioPlayerFactory _audioPlayerFactory;
            private readonly ISasThreadFactory _threadFactory;
            private readonly ISasMainThreadDispatcher _mainThreadDispatcher;

            /// <summary>
            /// The head of this FIFO is the item currently being played and the rest wait behind
            /// it. An item leaves only when it finishes at the head or when HaltPlayback drains the
            /// whole queue.
            /// </summary>
            private readonly ConcurrentQueue<QueuedContextItem> _primaryQueue;
            /// <summary>
            /// Pool of speech and audio engines shared by queued and mixed items, lent to one item
            /// at a time through SetActive. ConcurrentBag cannot remove a chosen element, so
            /// pruning drains the bag and refills it while holding _playbackEnginesSyncLock.
            /// </summary>
            private readonly ConcurrentBag<PlaybackEngine> _playbackEngines;
            /// <summary>
            /// Threads for Mix items; the next mixed Play reuses a Finished thread before it
            /// creates a new one.
            /// </summary>
            private readonly ConcurrentBag<PlaybackThread> _playbackThreads;
            /// <summary>
            /// Polls the primary queue through OnQueueProcessorTimeout and also runs queued
            /// cancellations.
            /// </summary>
            private readonly ISasThread _queueProcessor;
            private readonly object _playbackEnginesSyncLock;

            /// <summary>
            /// Makes the check and the change of the processor's idle timeout one atomic step in
            /// both MaybeGoToSleep and MaybeWakeUp.
            /// </summary>
            private readonly object _sleepLock;
            /// <summary>
            /// Environment.TickCount value at the last thread pruning; it starts at 0.
            /// </summary>
            private int _clearThreadsTick;

            public PlaybackSequencer(SpeechAudioService owner, string identifier,
                ISasVoiceFactory voiceFactory, ISasAudioPlayerFactory audioPlayerFactory, ISasThreadFactory threadFactory,
                ISasMainThreadDispatcher mainThreadDispatcher)
            {
                _owner = owner;
                _voiceFactory = voiceFactory;
                _audioPlayerFactory = audioPlayerFactory;
                _threadFactory = threadFactory;
                _mainThreadDispatcher = mainThreadDispatcher;
                _primaryQueue = new ConcurrentQueue<QueuedContextItem>();
                _playbackEngines = new ConcurrentBag<PlaybackEngine>();
                _playbackThreads = new ConcurrentBag<PlaybackThread>();
                // OnQueueProcessorTimeout is this thread's idle callback; MaybeWakeUp and
                // MaybeGoToSleep later switch its IdleTimeout between PollTimeoutValue and -1.
                _queueProcessor = _threadFactory.FactoryThread(nameof(SpeechAudioService), null, null, OnQueueProcessorTimeout);
                _playbackEnginesSyncLock = new object();
                _sleepLock = new object();
                Identifier = identifier;
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The unique identifier for this playback queue.
            /// </summary>
            public string Identifier { get; }

            /// <summary>
            /// The query sees the current state with halting items hidden and returns a context
            /// that says what to halt, what to play and how. The returned token cancels only this
            /// item.
            /// </summary>
            public ISasCancellationToken Play(PlaybackQuery query)
            {
                if (query == null)
                {
                    return null;
                }
                // State is read before any halting, so the IsCurrentlyPlaying check below reflects
                // what was playing when Play was called.
                var currentState = GetCurrentStateInternal(false);
                var context = query.Invoke(currentState);
                if (context == null)
                {
                    return null;
                }

                // HaltMode is a flags value, so Queue and Mix can be requested together.
                var queueHalt = context.HaltMode.HasFlag(HaltMode.Queue);
                var mixedHalt = context.HaltMode.HasFlag(HaltMode.Mix);
                if (queueHalt | mixedHalt)
                {
                    HaltPlayback(queueHalt, mixedHalt);
                    // When both kinds of playback were halted and something was playing, the new
                    // item is switched to Mix. It then starts on a playback thread instead of
                    // entering the primary queue.
                    if (currentState.IsCurrentlyPlaying && queueHalt && mixedHalt)
                    {
                        context.PlaybackMode = PlaybackMode.Mix;
                    }
                }

                // A context without a token only halts: the halt above has already run and no
                // token is returned.
                if (context.Token == null)
                {
                    return null;
                }

                ISasCancellationToken cancellationToken;
                var item = new ContextItem(this, context.Token, context.PlaybackDelegate, context.Tag, context.Repeat);
                // The first Finished thread in the pool is reused, and a new PlaybackThread is
                // created and pooled only when none is idle. PlaybackThread.Play throws if it is
                // given a thread that has not finished.
                if (context.PlaybackMode == PlaybackMode.Mix)
                {
                    PlaybackThread playbackThread = null;
                    foreach (var thread in _playbackThreads)
                    {
                        if (thread.Finished)
                        {
                            playbackThread = thread;
                            break;
                        }
                    }
                    if (playbackThread == null)
                    {
                        playbackThread = new PlaybackThread(this);
                        _playbackThreads.Add(playbackThread);
                    }
                    playbackThread.Play(item);
                    // A token bound to both the playback thread and this item serves as the
                    // cancellation token for mixed items.
                    cancellationToken = new MixedItemToken(playbackThread, item);
                }
                else
                {
                    // The item waits behind the current head, and the QueuedContextItem itself
                    // serves as the cancellation token.
                    var queuedItem = new QueuedContextItem(this, item);
                    _primaryQueue.Enqueue(queuedItem);
                    cancellationToken = queuedItem;
                }
                // MaybeWakeUp counts both queued and mixed items as work, so a sleeping queue
                // processor resumes polling either way.
                MaybeWakeUp();
                return cancellationToken;
            }

            public void HaltAll()
            {
                HaltPlayback(true, true);
            }

            public PlaybackState GetCurrentState()
            {
                // The public view hides items that are already Halting.
                return GetCurrentStateInternal(false);
            }

            public void ReleaseVoice(ISasVoiceInfo voiceInfo)
            {
                lock (_playbackEnginesSyncLock)
                {
                    // Every engine is drained into a list and put back afterwards. Matching speech
                    // engines that are inactive are destroyed but stay in the pool, while active
                    // engines are left alone even if they use voiceInfo.
                    var tempBag = new List<PlaybackEngine>();
                    while (_playbackEngines.TryTake(out var engine))
                    {
                        tempBag.Add(engine);
                        if (engine is SpeechEngine speechEngine && speechEngine.IsEqualVoice(voiceInfo) && !speechEngine.IsActive())
                        {
                            speechEngine.DestroyEngine();
                        }
                    }
                    foreach (var engine in tempBag)
                    {
                        _playbackEngines.Add(engine);
                    }
                }
            }

            /// <summary>
            /// Mixed threads and engines are disposed before the queue processor, and the sequencer
            /// detaches from its owner whether or not disposing is true.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    while (_playbackThreads.TryTake(out var playbackThread))
                    {
                        playbackThread.Dispose();
                    }
                    while (_playbackEngines.TryTake(out var playbackEngine))
                    {
                        playbackEngine.Dispose();
                    }
                    _queueProcessor.Dispose();
                }
                _owner.DetachSequencer(this);
            }

            /// <summary>
            /// includeHaltingItems is true for the sleep and wake checks, so items still being
            /// cancelled keep the processor awake. It is false for callers, who should not see
            /// items that are being halted.
            /// </summary>
            private PlaybackState GetCurrentStateInternal(bool includeHaltingItems)
            {
                List<ISasToken> playingTokens = null;
                // Finished items are never reported as playing; the list is created on first use
                // and stays null when nothing qualifies.
                void TryAdd(ContextItem item)
                {
                    if (item.ReadState() != ContextState.Finished)
                    {
                        if (playingTokens == null)
                        {
                            playingTokens = new List<ISasToken>();
                        }
                        playingTokens.Add(item.Token);
                    }
                }

                // The queue head is the playing item, so one entry means playing and two or more
                // mean there are queued items. For example, a count of 3 gives isPlaying and
                // hasQueued true, and only the head's token is added.
                var count = _primaryQueue.Count;
                var isPlaying = count > 0;
                var hasQueued = count > 1;
                var hasMixed = false;
                if (isPlaying && _primaryQueue.TryPeek(out var queuedItem))
                {
                    TryAdd(queuedItem.Item);
                }
                // Each unfinished mixed thread marks the sequencer as playing mixed items and adds
                // its current item's token.
                foreach (var playbackThread in _playbackThreads)
                {
                    if (!playbackThread.Finished)
                    {
                        isPlaying = true;
                        hasMixed = true;
                        TryAdd(playbackThread.Item);
                    }
                }
                // Hides halting items. Tokens of Halting mixed items are removed, and hasMixed
                // becomes true only if some pooled thread's item is not Halting. A Halting queue
                // head is removed in the same way.
                if (!includeHaltingItems)
                {
                    if (hasMixed)
                    {
                        hasMixed = false;
                        foreach (var playbackThread in _playbackThreads)
                        {
                            if (playbackThread.Item.ReadState() == ContextState.Halting)
                            {
                                playingTokens.Remove(playbackThread.Item.Token);
                            }
                            else
                            {
                                hasMixed = true;
                            }
                        }
                    }
                    if (isPlaying && _primaryQueue.TryPeek(out queuedItem) && queuedItem.Item.ReadState() == ContextState.Halting)
                    {
                        playingTokens.Remove(queuedItem.Item.Token);
                    }
                }
                // isPlaying is derived from the token list alone. For example, with a Halting head
                // and one Running mixed item, and halting items hidden, the tokens are [mixed] and
                // isPlaying is true.
                isPlaying = playingTokens?.Count > 0;
                return new PlaybackState(isPlaying, hasQueued, hasMixed, playingTokens);
            }

            /// <summary>
            /// The queue is emptied at once, so items enqueued after this call are untouched. The
            /// drained items are cancelled through _queueProcessor.Run, where each is marked
            /// Halting and then stopped and ended with PlaybackAborted.
            /// </summary>
            private void HaltPlayback(bool queue, bool mixed)
            {
                if (queue)
                {
                    var tempCopy = new List<QueuedContextItem>();
                    while (_primaryQueue.TryDequeue(out var queuedItem))
                    {
                        tempCopy.Add(queuedItem);
                    }
                    if (tempCopy.Count > 0)
                    {
                        _queueProcessor.Run(() =>
                        {
                            foreach (var copiedItem in tempCopy)
                            {
                                copiedItem.Cancel();
                            }
                        });
                    }
                }
                if (mixed)
                {
                    // PlaybackThread.Cancel returns immediately for a finished thread, or for an
                    // item that is already halting or finished.
                    foreach (var playbackThread in _playbackThreads)
                    {
                        playbackThread.Cancel();
                    }
                }
            }

            /// <summary>
            /// Idle callback of the queue processor. It advances the queue head, prunes idle
            /// engines, periodically prunes finished threads, and may put the processor to sleep.
            /// </summary>
            private void OnQueueProcessorTimeout()
            {
                if (_primaryQueue.TryPeek(out var queuedItem))
                {
                    // A Waiting head is started. A head whose engine has finished, or that has no
                    // engine, is ended. EndItemPlayback returns Repeating for a repeating item,
                    // which has then already been restarted and stays at the head.
                    if (queuedItem.Item.ReadState() == ContextState.Waiting)
                    {
                        BeginItemPlayback(queuedItem.Item);
                    }
                    else if (queuedItem.Item.IsPlaybackFinished() &&
                        EndItemPlayback(queuedItem.Item, PlaybackTrigger.PlaybackEnded) == ContextState.Finished)
                    {
                        // Dequeues only if the head is still the same item, because HaltPlayback
                        // may have drained and refilled the queue since the peek. A head cancelled
                        // through its token is already Finished and has no engine, so it is
                        // removed here on the next poll.
                        if (_primaryQueue.TryPeek(out var itemToDeq) && itemToDeq == queuedItem)
                        {
                            _primaryQueue.TryDequeue(out itemToDeq);
                        }
                    }
                }

                // Active engines are kept. An inactive engine is disposed once its DeactivatedTime
                // is five minutes old: deactivated 4 minutes ago it stays, at 5 minutes it goes. A
                // null DeactivatedTime counts as now, so that engine is kept.
                lock (_playbackEnginesSyncLock)
                {
                    var tempBuffer = new List<PlaybackEngine>();
                    while (_playbackEngines.TryTake(out var playbackEngine))
                    {
                        if (playbackEngine.IsActive())
                        {
                            tempBuffer.Add(playbackEngine);
                            continue;
                        }
                        var deactivatedTime = playbackEngine.DeactivatedTime ?? DateTime.Now;
                        if ((DateTime.Now - deactivatedTime) >= DestroyDeactivatedEngineThreshold)
                        {
                            playbackEngine.Dispose();
                        }
                        else
                        {
                            tempBuffer.Add(playbackEngine);
                        }
                    }
                    foreach (var existingPlaybackEngine in tempBuffer)
                    {
                        _playbackEngines.Add(existingPlaybackEngine);
                    }
                }

                // With unchecked int arithmetic the difference stays correct when TickCount wraps.
                // The first comparison is against 0; after that, Finished threads are disposed at
                // most once per 60000 ms and busy ones are put back.
                var timeout = Environment.TickCount;
                if ((timeout - _clearThreadsTick) >= CachedThreadsClearThreshold)
                {
                    var tempBuffer = new List<PlaybackThread>();
                    while (_playbackThreads.TryTake(out var playbackThread))
                    {
                        if (playbackThread.Finished)
                        {
                            playbackThread.Dispose();
                        }
                        else
                        {
                            tempBuffer.Add(playbackThread);
                        }
                    }
                    foreach (var existingPlaybackThread in tempBuffer)
                    {
                        _playbackThreads.Add(existingPlaybackThread);
                    }
                    _clearThreadsTick = timeout;
                }
    
                // Runs last, so the state it checks already reflects any dequeue or pruning above.
                MaybeGoToSleep();
            }

            private void MaybeGoToSleep()
            {
                lock (_sleepLock)
                {
                    // Sleep means IdleTimeout -1. It is set only when nothing is playing, queued
                    // or mixed, with halting items counted, so pending cancellations are still
                    // polled. Sharing _sleepLock with MaybeWakeUp means an item just enqueued by
                    // Play is seen either here or by the wake-up that follows it.
                    if (_queueProcessor.IdleTimeout == -1)
                    {
                        return;
                    }
                    var state = GetCurrentStateInternal(true);
                    if (state.IsCurrentlyPlaying || state.HasQueuedItems || state.HasMixedItems)
                    {
                        return;
                    }
                    _queueProcessor.IdleTimeout = -1;
                }
            }

            private void MaybeWakeUp()
            {
                lock (_sleepLock)
                {
                    // Acts only while asleep, and restores PollTimeoutValue when any work exists,
                    // halting items included.
                    if (_queueProcessor.IdleTimeout != -1)
                    {
                        return;
                    }
                    var state = GetCurrentStateInternal(true);
                    if (state.IsCurrentlyPlaying || state.HasQueuedItems || state.HasMixedItems)
                    {
                        _queueProcessor.IdleTimeout = PollTimeoutValue;
                    }
                }
            }

            /// <summary>
            /// Starts or restarts an item while holding its state lock. The item's lock supports
            /// recursion and lock is reentrant, so the nested EndItemPlayback calls below can take
            /// both again. A Running item is left as it is; Waiting and Repeating items go on.
            /// </summary>
            private void BeginItemPlayback(ContextItem item)
            {
                using (item.LockState())
                {
                    if (item.State == ContextState.Running)
                    {
                        return;
                    }
                    lock (_playbackEnginesSyncLock)
                    {
                        // Audio engines are interchangeable: the first inactive one is reused,
                        // otherwise the audio player factory makes a new one that joins the pool.
                        // Marking it active while holding the engine lock keeps any other item
                        // from claiming it.
                        var engineType = item.EngineType;
                        if (engineType == PlaybackEngineType.Audio)
                        {
                            AudioEngine audioEngine = null;
                            foreach (var playbackEngine in _playbackEngines)
                            {
                                if (playbackEngine.EngineType == engineType &&
                                    !playbackEngine.IsActive())
                                {
                                    audioEngine = (AudioEngine) playbackEngine;
                                    break;
                                }
                            }
                            if (audioEngine == null)
                            {
                                audioEngine = new AudioEngine(_threadFactory);
                                audioEngine.CreateEngine(_audioPlayerFactory);
                                _playbackEngines.Add(audioEngine);
                            }
                            audioEngine.SetActive(true);
                            item.PlaybackEngine = audioEngine;
                        }
                        else
                        {
                            // EngineType is Speech only for a SpeechToken, so this cast matches.
                            // An inactive engine is reusable when it has no voice or already uses
                            // this voice; otherwise a new one is built from the voice factory and
                            // the voice.
                            var itemSpeechToken = (SpeechToken)item.Token;
                            var voice = itemSpeechToken.Voice;
                            var createDelegateArgs = Tuple.Create(_voiceFactory, voice);
                            SpeechEngine speechEngine = null;
                            foreach (var playbackEngine in _playbackEngines)
                            {
                                if (playbackEngine.EngineType == engineType &&
                                    !playbackEngine.IsActive())
                                {
                                    var se = (SpeechEngine) playbackEngine;
                                    if (!se.HasVoice() || se.IsEqualVoice(voice))
                                    {
                                        speechEngine = se;
                                        break;
                                    }
                                }
                            }
                            if (speechEngine == null)
                            {
                                speechEngine = new SpeechEngine(_threadFactory);
                                speechEngine.CreateEngine(createDelegateArgs);
                                _playbackEngines.Add(speechEngine);
                            }
                            speechEngine.SetActive(true);
                            item.PlaybackEngine = speechEngine;
                            // Playback engines can shift back from locked to unlocked states,
                            // but we need to stop playback if their locked state doesn't match our target voice name.
                            if (!speechEngine.HasVoice())
                            {
                                // The engine is rebuilt once. If it still has no voice, the item
                                // ends with PlaybackAborted, which releases the engine and marks
                                // the item Finished.
                                speechEngine.DestroyEngine();
                                speechEngine.CreateEngine(createDelegateArgs);
                                if (!speechEngine.HasVoice())
                                {
                                    EndItemPlayback(item, PlaybackTrigger.PlaybackAborted);
                                    return;
                                }
                            }
                        }
                    }
                    
                    // A repeating item keeps its Repeating state. This selects WillRepeat instead
                    // of Began below.
                    if (item.State != ContextState.Repeating)
                    {
                        item.State = ContextState.Running;
                    }
                    // A first start reports PlaybackBegan, and a restart from EndItemPlayback
                    // reports PlaybackWillRepeat.
                    var trigger = item.State == ContextState.Repeating ? PlaybackTrigger.PlaybackWillRepeat : PlaybackTrigger.PlaybackBegan;

                    var token = item.Token;
                    if (token is SpeechToken speechToken)
                    {
                        // Rate and pitch default to 0 and volume to 1 when unset. A token with an
                        // AudioStreamer speaks into it, otherwise speech goes to PlaybackDeviceId.
                        // The item is passed as the tag so that InternalSpeechCallback can find
                        // its token.
                        item.PlaybackEngine.Play<ISasVoice>((voice) =>
                        {
                            voice.Rate = speechToken.Rate ?? 0;
                            voice.Pitch = speechToken.Pitch ?? 0;
                            voice.Volume = speechToken.Volume ?? 1;
                            if (speechToken.AudioStreamer != null)
                            {
                                voice.Speak(speechToken.Speakable, speechToken.AudioStreamer, InternalSpeechCallback, item);
                            }
                            else
                            {
                                voice.Speak(speechToken.Speakable, speechToken.PlaybackDeviceId, InternalSpeechCallback, item);
                            }
                        });
                    }
                    else if (token is AudioToken audioToken)
                    {
                        // Volume defaults to 1, and the token's subtype picks between file, raw
                        // data and a streaming delegate. Any other AudioToken subtype only has its
                        // volume set.
                        item.PlaybackEngine.Play<ISasAudioPlayer>((player) =>
                        {
                            player.Volume = audioToken.Volume ?? 1;
                            if (audioToken is AudioFileToken fileToken)
                            {
                                player.PlayAudioFile(fileToken.PlaybackDeviceId, fileToken.AudioFile);
                            }
                            else if (audioToken is AudioDataToken dataToken)
                            {
                                player.PlayAudioData(dataToken.PlaybackDeviceId, dataToken.AudioData);
                            }
                            else if (audioToken is AudioStreamToken streamToken)
                            {
                                player.StreamAudio(streamToken.PlaybackDeviceId, streamToken.Delegate);
                            }
                        });
                    }
                    else
                    {
                        // EngineType is Audio for any token that is not a SpeechToken, so this
                        // token still received an audio engine; ending with PlaybackAborted
                        // releases it.
                        EndItemPlayback(item, PlaybackTrigger.PlaybackAborted);
                        return;
                    }
                    // Sent through SafeNotify only after playback has been handed to the engine.
                    SafeNotify(trigger, item.Callback, item.Tag);
                }
            }

            /// <summary>
            /// Ends one run of an item and returns the state that results. A Finished item is
            /// returned unchanged, so polling and cancellation together send no second
            /// notification. The engine is released under the engine lock, which serialises the
            /// release with the pool search in BeginItemPlayback.
            /// </summary>
            private ContextState EndItemPlayback(ContextItem item, PlaybackTrigger trigger)
            {
                using (item.LockState())
                {
                    if (item.State == ContextState.Finished)
                    {
                        return item.State;
                    }
                    if (item.PlaybackEngine != null)
                    {
                        lock (_playbackEnginesSyncLock)
                        {
                            item.PlaybackEngine.SetActive(false);
                            item.PlaybackEngine = null;
                        }
                    }
                    // Repeat items restart unless the run was aborted. The first end only sets
                    // Repeating, and later ends also send PlaybackDidRepeat, so callbacks run
                    // Began, WillRepeat, DidRepeat, WillRepeat, and so on, until a cancel sends
                    // PlaybackAborted.
                    if (item.Repeat && trigger != PlaybackTrigger.PlaybackAborted)
                    {
                        if (item.State == ContextState.Repeating)
                        {
                            SafeNotify(PlaybackTrigger.PlaybackDidRepeat, item.Callback, item.Tag);
                        }
                        item.State = ContextState.Repeating;
                        BeginItemPlayback(item);
                    }
                    else
                    {
                        // Non-repeating items, and every aborted item, become Finished and report
                        // the trigger, either PlaybackEnded or PlaybackAborted.
                        item.State = ContextState.Finished;
                        SafeNotify(trigger, item.Callback, item.Tag);
                    }
                    return item.State;
                }
            }

            private void InternalSpeechCallback(ISasSpeakable speakable, ISasSpeechEvent readTextEvent, object tag)
            {
                // The tag is the ContextItem given to Speak. Events are forwarded with the
                // SpeechToken's own SpeechCallback and Tag, not the context's Callback and Tag.
                var item = (ContextItem)tag;
                var speechToken = (SpeechToken)item?.Token;
                if (speechToken != null)
                {
                    SafeNotify(speakable, readTextEvent, speechToken.SpeechCallback, speechToken.Tag);
                }
            }

            private void SafeNotify(PlaybackTrigger trigger, PlaybackDelegate callback, object tag)
            {
                // Callbacks always run through the main thread dispatcher, and a null callback is
                // skipped.
                if (callback != null)
                {
                    _mainThreadDispatcher.RunOnMainThread(() => callback.Invoke(trigger, tag));
                }
            }

            private void SafeNotify(ISasSpeakable speakable, ISasSpeechEvent readTextEvent, Action<ISasSpeakable, ISasSpeechEvent, object> callback, object tag)
            {
                if (callback != null)
                {
                    _mainThreadDispatcher.RunOnMainThread(() => callback?.Invoke(speakable, readTextEvent, tag));
                }
            }

            /// <summary>
            /// One play request: its token, callback, tag and repeat flag, the engine lent to it
            /// while playing, and its ContextState, which starts as Waiting because that is the
            /// enum's default.
            /// </summary>
            private class ContextItem : ISasCancellationToken
            {
                /// <summary>
                /// Recursion lets the thread that holds the upgradeable lock also take the read
                /// lock in ReadState and the write lock in the State setter, and re-enter LockState
                /// from nested BeginItemPlayback and EndItemPlayback calls.
                /// </summary>
                private readonly ReaderWriterLockSlim _syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

                private readonly PlaybackSequencer _owner;
                private ContextState _state;
                private PlaybackEngineType? _engineType;

                public ContextItem(PlaybackSequencer owner, ISasToken token, PlaybackDelegate callback, object tag, bool repeat)
                {
                    _owner = owner;
                    Token = token;
                    Callback = callback;
                    Tag = tag;
                    Repeat = repeat;
                }

                public ISasToken Token { get; }
                public PlaybackDelegate Callback { get; }
                public object Tag { get; }
                public bool Repeat { get; }
                public PlaybackEngine PlaybackEngine { get; set; }

                public ContextState State
                {
                    get
                    {
                        // Reading needs a read or upgradeable lock held by the current thread.
                        // Writing needs the upgradeable lock from LockState, raised to a write
                        // lock only for the assignment. Misuse throws InvalidOperationException.
                        if (!_syncLock.IsReadLockHeld && !_syncLock.IsUpgradeableReadLockHeld)
                        {
                            throw new InvalidOperationException("Can't manipulate (get) a context item's state without first acquiring a lock to it.");
                        }
                        return _state;
                    }
                    set
                    {
                        if (!_syncLock.IsUpgradeableReadLockHeld)
                        {
                            throw new InvalidOperationException("Can't manipulate (set) a context item's state without first acquiring a lock to it.");
                        }
                        _syncLock.EnterWriteLock();
                        try
                        {
                            _state = value;
                        }
                        finally
                        {
                            _syncLock.ExitWriteLock();
                        }
                    }
                }

                public PlaybackEngineType EngineType
                {
                    get
                    {
                        // Computed on first use and cached: Speech for a SpeechToken, Audio for
                        // any other token.
                        if (_engineType.HasValue)
                        {
                            return _engineType.Value;
                        }
                        var speechToken = (Token as SpeechToken);
                        _engineType = (speechToken != null) ? PlaybackEngineType.Speech : PlaybackEngineType.Audio;
                        return _engineType.Value;
                    }
                }

                public bool IsPlaybackFinished()
                {
                    // An item with no engine counts as finished, so a cancelled item can still be
                    // ended by the polling code.
                    return PlaybackEngine?.IsPlaybackFinished() ?? true;
                }

                public IStateLock LockState()
                {
                    return LockState(out ContextState _);
                }

                /// <summary>
                /// Takes the upgradeable lock, which only one thread can hold at a time, and reads
                /// the state while holding it. The caller must dispose the result to release the
                /// lock. Readers using ReadState are not blocked meanwhile.
                /// </summary>
                public IStateLock LockState(out ContextState state)
                {
                    var @lock = new StateLock(_syncLock);
                    state = State;
                    return @lock;
                }

                public ContextState ReadState()
                {
                    _syncLock.EnterReadLock();
                    try
                    {
                        return State;
                    }
                    finally
                    {
                        _syncLock.ExitReadLock();
                    }
                }

                public void Cancel()
                {
                    // Only Running, Repeating and Halting items can hold an engine to stop. Ending
                    // with PlaybackAborted skips any repeat and marks the item Finished, so a
                    // Waiting item simply finishes with an aborted notification.
                    var state = ReadState();
                    if (state == ContextState.Running ||
                        state == ContextState.Repeating ||
                        state == ContextState.Halting)
                    {
                        PlaybackEngine?.Stop();
                    }
                    _owner.EndItemPlayback(this, PlaybackTrigger.PlaybackAborted);
                }

                private class StateLock : IStateLock
                {
                    private readonly ReaderWriterLockSlim _syncLock;

                    public StateLock(ReaderWriterLockSlim syncLock)
                    {
                        _syncLock = syncLock;
                        // A zero-timeout attempt is retried with Thread.Yield until it succeeds,
                        // so the constructor returns only once the lock is held.
                        while (!_syncLock.TryEnterUpgradeableReadLock(0))
                        {
                            Thread.Yield();
                        }
                        if (!_syncLock.IsUpgradeableReadLockHeld)
                        {
                            throw new InvalidOperationException("Failed to acquire upgradeable read lock.");
                        }
                    }

                    public void Dispose()
                    {
                        // Must run on the thread that took the lock, as ReaderWriterLockSlim
                        // tracks ownership per thread.
                        _syncLock.ExitUpgradeableReadLock();
                    }
                }
            }

            /// <summary>
            /// Queue entry and cancellation token for an item in the primary queue.
            /// </summary>
            private class QueuedContextItem : ISasCancellationToken
            {
                private readonly PlaybackSequencer _owner;
                private readonly ContextItem _item;

                public ContextItem Item => _item;

                public QueuedContextItem(PlaybackSequencer owner, ContextItem item)
                {
                    _owner = owner;
                    _item = item;
                }

                public void Cancel()
                {
                    // Marking the item Halting while holding its lock hides it from public state;
                    // stopping and ending it is left to the queue processor. Items already halting
                    // or finished are ignored, so cancelling twice schedules only one
                    // cancellation.
                    using (_item.LockState(out var state))
                    {
                        if (state != ContextState.Halting && state != ContextState.Finished)
                        {
                            _item.State = ContextState.Halting;
                            _owner._queueProcessor.Run(_item.Cancel);
                        }
                    }
                }
            }

            /// <summary>
            /// Binds the cancellation to the item it was issued for, because the same
            /// PlaybackThread may later play other items.
            /// </summary>
            private class MixedItemToken : ISasCancellationToken
            {
                private readonly PlaybackThread _thread;
                private readonly ContextItem _item;

                public MixedItemToken(PlaybackThread thread, ContextItem item)
                {
                    _thread = thread;
                    _item = item;
                }

                public void Cancel()
                {
                    // Only the item this token was issued for is cancelled.
                    _thread.Cancel(_item);
                }
            }

            /// <summary>
            /// Reusable worker for one mixed item at a time; while not Finished it polls that item
            /// through OnThreadIdle.
            /// </summary>
            private class PlaybackThread : IDisposable, ISasCancellationToken
            {
                private readonly PlaybackSequencer _owner;
                private readonly ISasThread _thread;
                private ContextItem _item;
                /// <summary>
                /// Volatile so that Play and the early check in Cancel read the latest value
                /// without taking _syncLock.
                /// </summary>
                private volatile bool _finished;
                private readonly object _syncLock;

                public ContextItem Item => _item;

                public bool Finished
                {
                    get
                    {
                        return _finished;
                    }
                    private set
                    {
                        // We don't need to actually enter a lock here,
                        // but we need to guarantee that no other thread is in the middle
                        // of performing the following operations.
                        lock (_syncLock)
                        {
                            _finished = value;
                            // A finished thread gets an infinite idle timeout, and a busy one
                            // polls every PollTimeoutValue.
                            var timeout = _finished ? Timeout.Infinite : PollTimeoutValue;
                            _thread.IdleTimeout = timeout;
                        }
                    }
                }

                public PlaybackThread(PlaybackSequencer owner)
                {
                    _owner = owner;
                    // Starts as finished so the sequencer can hand it an item. The field is set
                    // directly, so the thread's idle timeout is left as the factory created it.
                    _finished = true;
                    _syncLock = new object();
                    _thread = owner._threadFactory.FactoryThread(nameof(PlaybackThread), null, null, OnThreadIdle);
                }

                /// <summary>
                /// The item is assigned before Finished is cleared, so the first poll already sees
                /// it.
                /// </summary>
                public void Play(ContextItem item)
                {
                    if (!_finished)
                    {
                        throw new NotSupportedException($"{nameof(PlaybackThread)} can't play a new item until the previous item has finished.");
                    }
                    _item = item;
                    Finished = false;
                }

                public void Dispose()
                {
                    _thread?.Dispose();
                    GC.SuppressFinalize(this);
                }

                public void Cancel()
                {
                    Cancel(_item);
                }

                /// <summary>
                /// Cancels item only while this thread still plays it. Play can hand the thread a new
                /// item before the work below runs, so the playback thread checks the item first.
                /// </summary>
                public void Cancel(ContextItem item)
                {
                    // Fast checks before any work is scheduled: nothing happens for an idle thread
                    // or for an item that is already halting or finished.
                    if (_finished)
                    {
                        return;
                    }
                    var state = item.ReadState();
                    if (state == ContextState.Halting || state == ContextState.Finished)
                    {
                        return;
                    }
                    _thread.Run(() =>
                    {
                        if (_item != item)
                        {
                            return;
                        }
                        var doWork = false;
                        using (item.LockState(out var lockedState))
                        {
                            if (lockedState != ContextState.Halting && lockedState != ContextState.Finished)
                            {
                                item.State = ContextState.Halting;
                                doWork = true;
                            }
                        }
                        // item.Cancel takes the state lock itself, so it runs after the lock is
                        // released. Finished is set last so the thread sleeps and can be reused.
                        if (doWork)
                        {
                            item.Cancel();
                            Finished = true;
                        }
                    });
                    
                }

                /// <summary>
                /// Same cycle as the queue head: a Waiting item is started and one whose engine has
                /// finished is ended. A repeating item comes back Repeating and the thread keeps
                /// polling; only Finished frees the thread for reuse.
                /// </summary>
                private void OnThreadIdle()
                {
                    if (_item.ReadState() == ContextState.Waiting)
                    {
                        _owner.BeginItemPlayback(_item);
                    }
                    else if (_item.IsPlaybackFinished() &&
                        _owner.EndItemPlayback(_item, PlaybackTrigger.PlaybackEnded) == ContextState.Finished)
                    {
                        Finished = true;
                    }
                }
            }

            /// <summary>
            /// Waiting is the default and moves to Running. Repeating holds while a repeat item
            /// restarts, Halting marks a pending cancellation, and Finished is final.
            /// </summary>
            private enum ContextState
            {
                Waiting,
                Running,
                Repeating,
                Halting,
                Finished
            }
        }
    }
}
