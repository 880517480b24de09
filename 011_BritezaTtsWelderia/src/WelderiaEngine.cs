/*
 * Lists, installs and removes Welderia voices through the SDK, and speaks with them by pulling
 * synthesized audio into a streamer. The engine runs voice listing, installation and removal one
 * at a time through a single semaphore, and reports a new install by comparing the voice list
 * before and after a zip is extracted. Each voice serializes its speak and halt requests through
 * its own semaphore. Synthesized chunks pass through a sample queue to the streamer, and SDK word
 * markers become streamer timeline markers. Start, word and end events then reach the caller in
 * order on one background thread, and an End event is what returns a voice to idle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Briteza.Tts.Manifest;

namespace Briteza.Tts.Welderia
{
    /// <summary>
    /// Runs an operation while holding a SemaphoreSlim and turns cancellation into a default result
    /// instead of an exception.
    /// </summary>
    internal static class SemaphoreSlimExtensionMethods
    {
        /// <summary>
        /// Adapts a result-less operation to the generic overload by returning a throwaway 0.
        /// </summary>
        public static Task DoLockedOperationAsync(this SemaphoreSlim llock, Func<CancellationToken, Task> op, CancellationToken cancellationToken)
        {
            return llock.DoLockedOperationAsync(async ct =>
            {
                await op(ct);
                return 0;
            }, cancellationToken);
        }

        /// <summary>
        /// Returns default(T) when cancelled while waiting or while the operation runs. Any other
        /// exception from the operation propagates, but only after the semaphore has been released.
        /// </summary>
        public static async Task<T> DoLockedOperationAsync<T>(this SemaphoreSlim llock, Func<CancellationToken, Task<T>> op, CancellationToken cancellationToken)
        {
            var result = default(T);
            var release = true;

            try
            {
                try
                {
                    await llock.WaitAsync(cancellationToken);
                }
                catch(OperationCanceledException)
                {
                    // The wait did not acquire the semaphore, so it must not be released.
                    // Releasing a SemaphoreSlim(1, 1) that is already at its maximum throws
                    // SemaphoreFullException.
                    release = false;
                    return result;
                }

                try
                {
                    result = await op(cancellationToken);
                }
                catch(OperationCanceledException)
                {
                    // This return runs the finally block, so an operation that was cancelled after
                    // the lock was acquired still gives the lock back.
                    return result;
                }
            }
            finally
            {
                if (release)
                {
                    llock.Release();
                }
            }

            return result;
        }
    }

    internal static class TaskExtensions
    {
        /// <summary>
        /// Declared async void so callers cannot await it. A faulted task is logged through the
        /// logger if one is given; with a null logger, which every call in this file passes, the
        /// exception is dropped.
        /// </summary>
        public static async void FireAndForget(this Task task, Action<string>? logger)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logger?.Invoke($"Exception thrown during FireAndForget.\n\t {e}");
            }
        }
    }

    /// <summary>
    /// Implements the engine over an IWelderiaSdkMethods instance, which is shared with every voice
    /// this engine creates.
    /// </summary>
    public class WelderiaEngine: IWelderiaEngine
    {
        /// <summary>
        /// Checks its dependencies, keeps a one-time snapshot of the voice paths, builds Info from
        /// the SDK version and then initializes the SDK with the license fields as given.
        /// </summary>
        public WelderiaEngine(ILogger logger, WelderiaLicense license, ITtsVoicePathProvider voicePathProvider, ITtsAudioStreamerFactory audioStreamerFactory, IWelderiaSdkMethods sdk, IVoicePackageManifestReader? manifestReader = null)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The path provider is only read here and is not stored, so no field is assigned.
            if (voicePathProvider is null)
            {
                throw new ArgumentNullException(nameof(voicePathProvider));
            }
            _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));
            _sdk = sdk ?? throw new ArgumentNullException(nameof(sdk));
            _manifestReader = manifestReader;
            _asyncLock = new SemaphoreSlim(1, 1);

            // ToList takes the paths once, so later changes in the provider are not seen by this
            // engine.
            _voicePaths = voicePathProvider.GetVoicePaths().ToList();

            Info = new TtsEngineInfo
            {
                DisplayName = "Welderia",
                Manufacturer = "BriteNia",
                Name = "DranoRix",
                Version = _sdk.Version,
                Uid = "2B5DF768-0BE9-4A08-8928-9AC4DF710C08"
            };

            _sdk.Initialize(license.UserId, license.Password, license.License);
        }

        public virtual TtsEngineInfo Info { get;  }

        /// <summary>
        /// If the token is cancelled before the lock is acquired, the task completes with null
        /// instead of throwing.
        /// </summary>
        public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
        {
            return _asyncLock.DoLockedOperationAsync(ct => GetVoicesAsyncLocked(ct), cancellationToken);
        }

        /// <summary>
        /// Returns null for a null info or for voices of another engine. Each call creates a new
        /// WelderiaVoice, which loads its own SDK voice.
        /// </summary>
        public ITtsVoice? FactoryVoice(TtsVoiceInfo info)
        {
            if (info is null || !info.EngineUid.Equals(Info.Uid, StringComparison.Ordinal))
            {
                return null;
            }
            return new WelderiaVoice(info, _audioStreamerFactory, _sdk);
        }

        /// <summary>
        /// Cancellation while waiting for the lock yields a null result, and the progress callback
        /// is not told anything in that case.
        /// </summary>
        public Task<TtsVoiceInfo?> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool>? progressCallback, CancellationToken cancellationToken)
        {
            return _asyncLock.DoLockedOperationAsync(ct => InstallVoiceAsyncLocked(ct, voiceDataLocation, zipFileService, progressCallback), cancellationToken);
        }

        /// <summary>
        /// A voice can be removed only if its data directory begins with the writable path,
        /// compared without regard to case. For example, writable path "D:\Voices" and data
        /// directory "D:\Voices\anna" gives true.
        /// </summary>
        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
        {
            if (!string.Equals(voiceInfo.EngineUid, Info.Uid, StringComparison.Ordinal))
            {
                return false;
            }
            // The key check comes after the engine check, so a foreign voice with no key returns
            // false instead of throwing.
            if (string.IsNullOrEmpty(voiceInfo.Key))
            {
                throw new ArgumentException("TtsVoiceInfo.Key cannot be null for Welderia.");
            }
            var writablePath = GetWritablePath();
            if (string.IsNullOrEmpty(writablePath))
            {
                return false;
            }
            var voiceFilePath = GetVoiceDataPath(voiceInfo);
            return voiceFilePath.StartsWith(writablePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Passes CancellationToken.None, so the call waits for the lock however long other engine
        /// operations take.
        /// </summary>
        public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
        {
            return _asyncLock.DoLockedOperationAsync(ct => UninstallVoiceAsyncLocked(ct, voiceInfo), CancellationToken.None);
        }

        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
        {
            return _sdk.GetVoicePreviewText(voiceInfo.Key!);
        }

        /// <summary>
        /// Takes the directory that holds the file the SDK reports. For example,
        /// "D:\Voices\anna\anna.dat" becomes "D:\Voices\anna".
        /// </summary>
        public string GetVoiceDataPath(TtsVoiceInfo voiceInfo)
        {
            return System.IO.Path.GetDirectoryName(_sdk.GetVoiceDataLocation(voiceInfo.Key!))!;
        }

        /// <summary>
        /// The first User path wins. Failing that, the first path that is not ReadOnly is
        /// used, and failing that, null. An empty list gives an empty string. Callers treat null
        /// and empty alike as having nowhere to install.
        /// </summary>
        protected virtual string? GetWritablePath()
        {
            if (_voicePaths.Count == 0)
            {
                return string.Empty;
            }
            var bestPath = default(string);
            // Example: with paths [ReadOnly A, other B, User C] the result is C. With [ReadOnly A,
            // other B] it is B, and with [ReadOnly A] it is null.
            foreach (var path in _voicePaths)
            {
                if (path.Type == VoicePathType.User)
                {
                    return path.Path;
                }
                if (bestPath == null && path.Type != VoicePathType.ReadOnly)
                {
                    bestPath = path.Path;
                }
            }
            return bestPath;
        }

        /// <summary>
        /// Builds the list synchronously and returns an already completed task. Both callers hold
        /// _asyncLock while it runs.
        /// </summary>
        private Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsyncLocked(CancellationToken ct)
        {
            var list = new List<TtsVoiceInfo>();
            var voiceKeys = new HashSet<string>();

            foreach (var path in _voicePaths)
            {
                foreach (var key in _sdk.EnumerateVoices(path.Path!))
                {
                    // Keys already seen are skipped, so when two paths hold the same voice, the
                    // one from the earlier path in _voicePaths is the one listed.
                    if (!voiceKeys.Contains(key))
                    {
                        var voiceInfo = new TtsVoiceInfo
                        {
                            EngineUid = Info.Uid,
                            Gender = _sdk.GetVoiceGender(key),
                            Language = _sdk.GetVoiceLanguage(key),
                            DisplayName = _sdk.GetVoiceFriendlyName(key),
                            Version = _sdk.GetVoiceVersion(key),
                            Age = _sdk.GetVoiceAge(key),
                            Quality = _sdk.GetVoiceQuality(key),
                            Key = key
                        };
                        // A failing manifest read is only logged. The voice is still listed with
                        // the values from the SDK.
                        try
                        {
                            var voicePath = GetVoiceDataPath(voiceInfo);
                            // Comparing with true covers both a missing manifest reader and a
                            // manifest that could not be read.
                            if (_manifestReader?.TryReadManifest(voicePath, out var manifest) == true)
                            {
                                voiceInfo.BritezaId = manifest.Id;
                                voiceInfo.BritezaVersion = manifest.Version;
                                // The manifest name replaces the SDK friendly name only when it is
                                // not empty.
                                if (!string.IsNullOrEmpty(manifest.VoiceName))
                                {
                                    voiceInfo.DisplayName = manifest.VoiceName!;
                                }
                                if (manifest.Variant!= null)
                                {
                                    voiceInfo.VariantName = manifest.Variant.Name;
                                    voiceInfo.VariantGeneration = manifest.Variant.Generation;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Could not read briteza.manifest file for Welderia voice '{VoiceKey}'", key);
                        }

                        list.Add(voiceInfo);
                        voiceKeys.Add(key);
                    }
                }
            }

            return Task.FromResult((IReadOnlyList<TtsVoiceInfo>)list);
        }

        /// <summary>
        /// Lists the voices, extracts the zip into the writable path, lists the voices again and
        /// returns the voice that is new. This runs while holding the engine lock for the whole
        /// extraction.
        /// </summary>
        private async Task<TtsVoiceInfo?> InstallVoiceAsyncLocked(CancellationToken ct, string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool>? progressCallback)
        {
            if (zipFileService is null)
            {
                throw new ArgumentNullException(nameof(zipFileService));
            }
            var writablePath = GetWritablePath();
            // With nowhere to install, the callback is told the operation ended, was not
            // cancelled, had no error and did not succeed.
            if (string.IsNullOrEmpty(writablePath))
            {
                progressCallback?.OnOperationCompleted(false, null, false);
                return null;
            }
            // This snapshot is taken before extraction so it can be compared with the list
            // afterwards.
            var preInstallVoices = await GetVoicesAsyncLocked(ct);

            ITtsOperationProgressCallback? callbackWrapper = null;
            // Wraps the caller's callback so that completion counts as success only when it was
            // neither cancelled nor failed.
            if (progressCallback != null)
            {
                void OnProgress(long received, long total) => progressCallback.OnProgressChanged(received, total);
                void OnDone(bool wasCancelled, Exception? error) => progressCallback.OnOperationCompleted(wasCancelled, error, !wasCancelled && error == null);
                callbackWrapper = new TtsConcreteProgressOperationCallback(progressCallback.ProgressFrequencyRatio, OnProgress, OnDone);
            }
            // Runs the extraction on the thread pool. The lock stays held because the locked
            // operation awaits this task.
            await Task.Run(() =>
            {

                zipFileService.ExtractZipFile(voiceDataLocation, writablePath, ct, callbackWrapper);
            });

            var postInstallVoices = await GetVoicesAsyncLocked(ct);

            // Equal counts return null, for example when the zip only overwrote a voice that was
            // already installed.
            if (preInstallVoices.Count == postInstallVoices.Count)
            {
                return null;
            }

            // Except uses the default equality of TtsVoiceInfo, and the first post-install voice
            // that matches no earlier voice is returned.
            return postInstallVoices.Except(preInstallVoices).FirstOrDefault();
        }

        /// <summary>
        /// Deletes the voice's whole data directory recursively. It does not call CanUninstallVoice
        /// itself, and any exception from the delete gives false.
        /// </summary>
        private Task<bool> UninstallVoiceAsyncLocked(CancellationToken ct, TtsVoiceInfo voiceInfo)
        {
            if (!string.Equals(voiceInfo.EngineUid, Info.Uid, StringComparison.Ordinal))
            {
                return Task.FromResult(false);
            }
            var path = GetVoiceDataPath(voiceInfo);
            try
            {
                System.IO.Directory.Delete(path, true);
            }
            catch(Exception)
            {
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Carried as the tag of a streamer timeline marker, so the word position reaches
        /// OnStreamerTimelineNotify.
        /// </summary>
        class WelderiaMarkData
        {
            public int TextOffset { get; set; }
            public int TextLength { get; set; }
        }

        /// <summary>
        /// Holds the audio chunks between the SDK pull in TryGetData and the streamer. The lock
        /// keeps the queue, its completion and the stop flag consistent with one another.
        /// </summary>
        class WelderiaSampleData: IDisposable
        {
            public WelderiaSampleData()
            {
                _lock = new object();
                Clear();
            }

            /// <summary>
            /// Starts a fresh queue for each utterance and clears the stop flag, so halting one
            /// utterance does not stop the next.
            /// </summary>
            public void Clear()
            {
                lock (_lock)
                {
                    _samples = new BlockingCollection<byte[]>();
                    _forceComplete = false;
                }
            }

            /// <summary>
            /// After Dispose the queue is null, so adding does nothing and taking reports Ended.
            /// </summary>
            public void Dispose()
            {
                _samples?.Dispose();
                _samples = null;
            }

            public bool IsAddingComplete
            {
                get
                {
                    lock (_lock)
                    {
                        if (_samples == null)
                        {
                            return true;
                        }
                        return _samples.IsAddingCompleted;
                    }
                }
            }

            /// <summary>
            /// Drops the chunk without error when the queue is disposed or adding has been
            /// completed.
            /// </summary>
            public void TryAdd(byte[] data)
            {
                lock (_lock)
                {
                    if (_samples == null)
                    {
                        return;
                    }
                    if (_samples.IsAddingCompleted)
                    {
                        return;
                    }
                    try
                    {
                        _samples.Add(data);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }

            /// <summary>
            /// Checked in this order: a disposed queue gives Ended, a forced stop gives Stopped,
            /// and a drained completed queue gives Ended. Otherwise the result is Ok, and data is
            /// null if no chunk is queued yet.
            /// </summary>
            public TtsAudioStreamStatus TryTake(out byte[] data, out bool lastFrame)
            {
                lock (_lock)
                {
                    data = null!;
                    lastFrame = false;
                    if (_samples == null)
                    {
                        return TtsAudioStreamStatus.Ended;
                    }
                    if (_forceComplete)
                    {
                        return TtsAudioStreamStatus.Stopped;
                    }
                    if (_samples.IsCompleted)
                    {
                        return TtsAudioStreamStatus.Ended;
                    }
                    _samples.TryTake(out data);
                    // lastFrame is true when this take removed the final chunk of a queue whose
                    // adding was completed. For example, one chunk left after Finish(true) gives
                    // that chunk with lastFrame set.
                    if (_samples.IsCompleted)
                    {
                        lastFrame = true;
                    }
                }
                return TtsAudioStreamStatus.Ok;
            }

            /// <summary>
            /// Finish(true) lets queued chunks drain before Ended is reported. Finish(false) makes
            /// the next TryTake return Stopped at once and discards the rest.
            /// </summary>
            public void Finish(bool processAllSamples)
            {
                lock (_lock)
                {
                    if (_samples == null)
                    {
                        return;
                    }
                    if (!processAllSamples)
                    {
                        _forceComplete = true;
                    }
                    _samples.CompleteAdding();
                }
            }

            private readonly object _lock;
            private BlockingCollection<byte[]>? _samples;
            private volatile bool _forceComplete;
        }

        /// <summary>
        /// Runs queued operations in order on one dedicated background thread until it is disposed.
        /// </summary>
        abstract class TtsThread<TOp>: IDisposable
        {
            protected TtsThread()
            {
                _ops = new BlockingCollection<Tuple<TOp, object>>();
                _joinEvent = new AutoResetEvent(false);
                // A background thread does not keep the process alive at exit.
                var thread = new Thread(ThreadProc!)
                {
                    IsBackground = true
                };
                _cts = new CancellationTokenSource();
                // The token goes in as the thread's start parameter, so ThreadProc never reads
                // _cts, which Dispose sets to null.
                thread.Start(_cts.Token);
            }

            public void Dispose()
            {
                Dispose(true);
            }

            protected abstract void PerformOp(TOp op, object param);

            /// <summary>
            /// Operations are dropped once Dispose has started cancelling.
            /// </summary>
            protected void TryOp(TOp op, object param)
            {
                if (_cts == null || _cts.IsCancellationRequested)
                {
                    return;
                }
                _ops.Add(new Tuple<TOp, object>(op, param));
            }

            /// <summary>
            /// Cancelling first wakes the blocking TryTake, and then Dispose waits until ThreadProc
            /// signals that it has exited. It must not be called from inside PerformOp, because it
            /// would wait on its own thread.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                    _cts = null;
                }
                if (_joinEvent != null)
                {
                    _joinEvent.WaitOne();
                    _joinEvent.Dispose();
                    _joinEvent = null;
                }
            }

            private void ThreadProc(object tag)
            {
                var ct = (CancellationToken)tag;
                try
                {
                    while (true)
                    {
                        // Waits with no timeout. Cancellation throws OperationCanceledException,
                        // which ends the loop.
                        if (_ops.TryTake(out var op, -1, ct))
                        {
                            PerformOp(op.Item1, op.Item2);
                            // Operations still queued after a cancellation are abandoned instead
                            // of performed.
                            ct.ThrowIfCancellationRequested();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    _joinEvent.Set();
                }
            }

            private BlockingCollection<Tuple<TOp, object>> _ops;
            private AutoResetEvent? _joinEvent;
            private CancellationTokenSource? _cts;
        }

        /// <summary>
        /// Delivers Start, Word and End events to one utterance's SpeechCallback on the worker
        /// thread. Completion of _finishedTcs marks the thread as idle.
        /// </summary>
        class WelderiaCallbackThread: TtsThread<WelderiaCallbackThread.Op>
        {
            public enum Op
            {
                Start,
                Word,
                End
            }

            public WelderiaCallbackThread()
            {
                _lock = new object();
                // The source starts out completed, so a new thread is idle and can be prepared.
                _finishedTcs = new TaskCompletionSource<bool>();
                _finishedTcs.SetResult(true);
            }

            public bool IsIdle { get { lock (_lock) { return _finishedTcs.Task.IsCompleted; } } }

            public Task IdleTask { get { lock (_lock) { return _finishedTcs.Task; } } }

            /// <summary>
            /// Must be called while idle, and before SpeechBegan, so events find a callback. It
            /// installs the callback and a pending completion source, which keeps IsSpeaking true
            /// until an End is performed.
            /// </summary>
            public void Prepare(ISpeakable speakable, SpeechDelegate? ddelegate, object? tag)
            {
                lock (_lock)
                {
                    if (!_finishedTcs.Task.IsCompleted) {
                        throw new InvalidOperationException("WelderiaCallbackThread must be idle to prepare");
                    }
                    _callback = new SpeechCallback(speakable, ddelegate, tag);
                    _finishedTcs = new TaskCompletionSource<bool>();
                }
            }

            public void SpeechBegan()
            {
                TryOp(Op.Start, null!);
            }

            public void SpeechEnded()
            {
                TryOp(Op.End, null!);
            }

            public void WillSpeakWord(int offset, int length)
            {
                TryOp(Op.Word, new Tuple<int, int>(offset, length));
            }

            /// <summary>
            /// The event is built outside the lock, and the callback is invoked outside it. This
            /// keeps threads calling IsIdle or Prepare from waiting on user code.
            /// </summary>
            protected override void PerformOp(Op op, object param)
            {
                ReadTextEvent? ev = null;
                switch (op)
                {
                    case Op.Start:
                        ev = ReadTextEvent.Start;
                        break;
                    case Op.End:
                        ev = ReadTextEvent.End;
                        break;
                    case Op.Word:
                        var data = (Tuple<int, int>)param;
                        ev = ReadTextEvent.WordEvent(data.Item1, data.Item2);
                        break;
                }
                SpeechCallback? callback = null;
                lock (_lock)
                {
                    callback = _callback;
                    // After End the callback is cleared, so Word operations still queued behind it
                    // reach no one.
                    if (op == Op.End)
                    {
                        _callback = null;
                        _finishedTcs.TrySetResult(true);
                    }
                }
                callback?.Invoke(ev);
            }

            protected override void Dispose(bool disposing)
            {
                // Waits up to one second for a pending End before stopping the thread.
                IdleTask.Wait(1000);
                base.Dispose(disposing);
            }

            private readonly object _lock;
            private TaskCompletionSource<bool> _finishedTcs;
            private SpeechCallback? _callback;
        }

        /// <summary>
        /// Speaks through one SDK voice. Calls are serialized by _asyncLock, the streamer pulls
        /// audio through ITtsAudioStreamDelegate, and events flow through _callbackThread.
        /// </summary>
        class WelderiaVoice : ITtsVoice, ITtsAudioStreamDelegate
        {
            public WelderiaVoice(TtsVoiceInfo info, ITtsAudioStreamerFactory audioStreamerFactory, IWelderiaSdkMethods sdk)
            {
                _sdk = sdk ?? throw new ArgumentNullException(nameof(sdk));
                _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));
                Info = info;
                _asyncLock = new SemaphoreSlim(1, 1);
                _asyncLockCts = new CancellationTokenSource();
                _callbackThread = new WelderiaCallbackThread();
                _audioSamples = new WelderiaSampleData();
                // LoadVoice may return null. AudioFormat then stays null, and Speak only sends
                // Start and End.
                _sdkVoice = _sdk.LoadVoice(info.Key!);
                if (_sdkVoice == null)
                {
                    return;
                }
                AudioFormat = _sdkVoice.AudioFormat;
            }

            public TtsVoiceInfo Info { get; }
            public ITtsAudioFormat? AudioFormat { get; }
            public float Rate { get; set; }
            public bool CanConfigurePitch => true;
            public float Pitch { get; set; }
            public bool CanBoost => false;
            public bool Boost { get; set; }
            public float? Volume { get; set; }
            /// <summary>
            /// True from Prepare until the callback thread has performed End.
            /// </summary>
            public bool IsSpeaking => !_callbackThread.IsIdle;

            /// <summary>
            /// Returns immediately. The speak waits for the voice lock, and a pending speak is
            /// dropped once Dispose cancels _asyncLockCts.
            /// </summary>
            public void Speak(ISpeakable speakable, string? playbackDeviceId, SpeechDelegate? speechDelegate, object? tag)
            {
                _asyncLock.DoLockedOperationAsync(ct => SpeakAsyncLocked(speakable, playbackDeviceId, null, speechDelegate, tag), _asyncLockCts.Token).FireAndForget(null);
            }

            public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate? speechDelegate, object? tag)
            {
                _asyncLock.DoLockedOperationAsync(ct => SpeakAsyncLocked(speakable, null, streamer, speechDelegate, tag), _asyncLockCts.Token).FireAndForget(null);
            }

            /// <summary>
            /// Queues a halt and reports true whether or not anything was speaking.
            /// </summary>
            public bool Halt()
            {
                _asyncLock.DoLockedOperationAsync(ct => HaltAsyncLocked(), _asyncLockCts.Token).FireAndForget(null);
                return true;
            }

            /// <summary>
            /// Synthesizes the text and hands this object to the streamer as its data source.
            /// Failure is reported as a Start and End pair and through SpeechError for exceptions.
            /// </summary>
            private async Task SpeakAsyncLocked(ISpeakable speakable, string? playbackDeviceId, ITtsAudioStreamer? streamer, SpeechDelegate? speechDelegate, object? tag)
            {
                var text = speakable.Text;
                // With no SDK voice or blank text, the delegate gets Start and End directly on
                // this thread instead of through the callback thread.
                if (_sdkVoice == null || string.IsNullOrWhiteSpace(text))
                {
                    speechDelegate?.Invoke(speakable, ReadTextEvent.Start, tag);
                    speechDelegate?.Invoke(speakable, ReadTextEvent.End, tag);
                    return;
                }
                var error = false;
                try
                {
                    // The previous utterance is halted first because Prepare throws unless the
                    // callback thread is idle.
                    if (IsSpeaking) {
                        await HaltAsyncLocked();
                    }
                    await ConfigureAudioStreamer(playbackDeviceId, streamer);
                    _callbackThread.Prepare(speakable, speechDelegate, tag);
                    _audioSamples!.Clear();
                    _synthesisCts = new CancellationTokenSource();
                    // Rate and Pitch are passed as set, with volume fixed at 1. A new token source
                    // per utterance lets HaltAsyncLocked cancel only this synthesis.
                    var status = _sdkVoice.Synthesize(text, Rate, Pitch, 1f, _synthesisCts.Token);
                    error = !status;
                    if (error)
                    {
                        return;
                    }
                    // The streamer pulls chunks through TryGetData. SpeechBegan is queued once
                    // Stream has returned.
                    _audioStreamer!.Stream(this);
                        _callbackThread.SpeechBegan();
                }
                catch (Exception e)
                {
                    error = true;
                    SpeechError?.Invoke(this, e);
                }
                finally
                {
                    // Once Prepare has run, this Start and End pair gives the delegate a complete
                    // sequence and returns the callback thread to idle.
                    if (error)
                    {
                        _callbackThread.SpeechBegan();
                        _callbackThread.SpeechEnded();
                    }
                }
            }

            /// <summary>
            /// Cancels synthesis and forces the sample queue to stop, then waits for an End. In
            /// this class, End comes from StreamComplete or from the failure path of
            /// SpeakAsyncLocked.
            /// </summary>
            private async Task HaltAsyncLocked()
            {
                if (_sdkVoice == null)
                {
                    return;
                }
                if (_callbackThread.IsIdle)
                {
                    return;
                }
                _synthesisCts?.Cancel();
                _audioSamples!.Finish(false);
                await _callbackThread.IdleTask;
            }

            /// <summary>
            /// Cancels pending locked calls and synthesis, disposes the streamer only if this voice
            /// created it, then stops the callback thread and releases the samples and the SDK
            /// voice.
            /// </summary>
            public void Dispose()
            {
                _asyncLockCts.Cancel();
                _synthesisCts?.Cancel();
                _synthesisCts = null;
                if (_audioStreamerOwnership)
                {
                    _audioStreamer?.Dispose();
                }
                _audioStreamer = null;
                _callbackThread?.Dispose();
                _callbackThread = null!;
                _audioSamples?.Dispose();
                _audioSamples = null;
                _sdkVoice?.Dispose();
                _sdkVoice = null;
            }

            public event EventHandler<Exception>? SpeechError;

            private async Task ConfigureAudioStreamer(string? playbackDeviceId, ITtsAudioStreamer? streamer)
            {
                var oldPlaybackDeviceId = _playbackDeviceId ?? "";
                var newPlaybackDeviceId = playbackDeviceId ?? "";
                // A new streamer is set up when none exists, when the device id changes (null and
                // empty count as the same), or when the caller passes a different streamer. A call
                // without a streamer replaces a caller-supplied one with a streamer of its own.
                if (_audioStreamer == null || !oldPlaybackDeviceId.Equals(newPlaybackDeviceId, StringComparison.Ordinal) || (streamer == null && !_audioStreamerOwnership) || (streamer != null && _audioStreamer != streamer))
                {
                    _playbackDeviceId = playbackDeviceId;
                    // Only a streamer this voice created is disposed. A caller's streamer is left
                    // to the caller.
                    if (_audioStreamerOwnership)
                    {
                        _audioStreamer?.Dispose();
                    }
                    _audioStreamer = streamer ?? await CreateStreamerAsync(_playbackDeviceId);
                    _audioStreamerOwnership = streamer == null;
                }
            }

            private Task<ITtsAudioStreamer> CreateStreamerAsync(string? playbackDeviceId)
            {
                // The streamer is created for the SDK voice's audio format.
                return _audioStreamerFactory.FactoryStreamer(playbackDeviceId, AudioFormat);
            }

            private void OnStreamerTimelineNotify(object tag)
            {
                // Called by the streamer when a marker's time is reached. The word is queued so it
                // arrives in order between Start and End.
                var data = (WelderiaMarkData)tag;
                _callbackThread!.WillSpeakWord(data.TextOffset, data.TextLength);
            }

            // ITtsAudioStreamDelegate
            TtsAudioStreamStatus ITtsAudioStreamDelegate.TryGetData(out byte[] data)
            {
                // Each pull asks the SDK for one more chunk and queues it along with its markers,
                // or completes the queue when none is left. It then hands one chunk from the queue
                // to the streamer.
                data = null!;
                if (_audioSamples == null)
                {
                    return TtsAudioStreamStatus.Ended;
                }
                if (_sdkVoice!.TryGetAudioData(out var chunk, out var markers))
                {
                    _audioSamples!.TryAdd(chunk);
                    if (markers != null)
                    {
                        foreach (var (sampleIndex, textOffset, textLength) in markers)
                        {
                            // Converts a sample index to time. For example, index 11025 at a
                            // SampleRate of 22050 gives 500 ms.
                            var offsetMilliseconds = (float)sampleIndex / (float)AudioFormat!.SampleRate * 1000.0f;
                            var timespan = TimeSpan.FromMilliseconds(offsetMilliseconds);

                            var tag = new WelderiaMarkData
                            {
                                TextLength = textLength,
                                TextOffset = textOffset
                            };
                            _audioStreamer!.AddTimelineMarker(timespan, OnStreamerTimelineNotify, tag);
                        }
                    }
                }
                else
                {
                    // The SDK has no more data, so the queue is completed and allowed to drain,
                    // and the final take reports lastFrame.
                    _audioSamples!.Finish(true);
                }
                var status = _audioSamples!.TryTake(out data, out var lastFrame);
                if (status != TtsAudioStreamStatus.Ok)
                {
                    return status;
                }

                if (lastFrame)
                {
                    // Trims trailing zero bytes from the final chunk, so {5, 3, 0, 0} becomes {5,
                    // 3}. A chunk of one byte, or one that is all zeros, is left as it is.
                    if (data is { Length: > 1 })
                    {
                        var lastIndex = Array.FindLastIndex(data, b => b != 0);
                        if (lastIndex != -1)
                        {
                            Array.Resize(ref data, lastIndex + 1);
                        }
                    }
                }

                return TtsAudioStreamStatus.Ok;
            }

            // ITtsAudioStreamDelegate
            void ITtsAudioStreamDelegate.StreamComplete()
            {
                // The streamer has played everything, so End is queued. This completes IdleTask
                // and lets a waiting halt or the next Speak continue.
                _callbackThread!.SpeechEnded();
            }


            private readonly IWelderiaSdkMethods _sdk;
            private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
            private readonly SemaphoreSlim _asyncLock;
            /// <summary>
            /// Cancelled only in Dispose, so speak and halt requests still waiting for the lock are
            /// dropped.
            /// </summary>
            private readonly CancellationTokenSource _asyncLockCts;
            private IWelderiaSdkVoice? _sdkVoice;
            private string? _playbackDeviceId;
            private ITtsAudioStreamer? _audioStreamer;
            /// <summary>
            /// True when _audioStreamer was created here and must be disposed here.
            /// </summary>
            private bool _audioStreamerOwnership;
            private WelderiaSampleData? _audioSamples;
            private WelderiaCallbackThread? _callbackThread;
            /// <summary>
            /// Replaced on each synthesis, and cancelled by halt and by Dispose.
            /// </summary>
            private CancellationTokenSource? _synthesisCts;
        }

        private readonly ILogger _logger;
        private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
        private readonly IWelderiaSdkMethods _sdk;
        private readonly IReadOnlyList<VoicePath> _voicePaths;
        private readonly IVoicePackageManifestReader? _manifestReader;
        /// <summary>
        /// Serializes voice listing, installation and removal for this engine.
        /// </summary>
        private readonly SemaphoreSlim _asyncLock;
    }
}
