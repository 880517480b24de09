using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.TheVoiceKeeper
{
   public partial class TheVoiceKeeperEngine
   {
      /// <summary>
      /// One loaded voice. Speak and Halt are serialized by this voice's own lock. Synthesis runs
      /// on one background thread, and speech events are raised on another.
      /// </summary>
      private class TheVoiceKeeperVoice : ITtsVoice, ITtsAudioFormatProvider, ITtsAudioStreamDelegate
      {
         #region Constants

         private static readonly Single MinRate = 0.5f;
         private static readonly Single MaxRate = 2.0f;

         /// <summary>
         /// The neutral rate, so with 0.5 and 2.0 the low range is 0.5 and the high range 1.0.
         /// </summary>
         private static readonly Single MedianRate = 1.0f;
         /// <summary>
         /// Used when the external rate is exactly 0. Any nonzero value is mapped around
         /// MedianRate, the same 1.0.
         /// </summary>
         private static readonly Single DefaultRate = 1.0f;
         private static readonly Single LowRangeRate = MedianRate - MinRate;
         private static readonly Single HighRangeRate = MaxRate - MedianRate;

         private static readonly Single MinPitch = 0.5f;
         private static readonly Single MaxPitch = 2.0f;

         private static readonly Single MedianPitch = 1.0f;
         private static readonly Single DefaultPitch = 1.0f;
         private static readonly Single LowRangePitch = MedianPitch - MinPitch;
         private static readonly Single HighRangePitch = MaxPitch - MedianPitch;

         #endregion

         #region Instance Fields

         private readonly ITheVoiceKeeperSdkMethods _sdk;
         private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
         private readonly SemaphoreSlim _asyncLock;

         private ITheVoiceKeeperSdkModel _model;
         private String _playbackDeviceId;
         private ITtsAudioStreamer _audioStreamer;
         private Boolean _audioStreamerOwnership;

         private TheVoiceKeeperSampleData _audioSamples;
         private TheVoiceKeeperSynthesisThread _synthesisThread;
         private TheVoiceKeeperCallbackThread _callbackThread;

         private Single _externalRate;
         private Single _externalPitch;

         private readonly CancellationTokenSource _asyncLockCts;

         #endregion

         #region Construction

         /// <summary>
         /// Returns null for voices of another engine; the uid is compared ordinally. The SDK must
         /// already be initialized, because the constructor loads the model.
         /// </summary>
         public static ITtsVoice Factory(TtsVoiceInfo info, ITheVoiceKeeperSdkMethods sdk, ITtsAudioStreamerFactory audioStreamerFactory)
         {
            if (!info.EngineUid.Equals("3EDEDF15-9E97-40A2-8EDD-ED4F2C0305D2", StringComparison.Ordinal))
            {
               return null;
            }

            return new TheVoiceKeeperVoice(info, audioStreamerFactory, sdk);
         }

         /// <summary>
         /// Throws FileNotFoundException unless Tag names an existing file.
         /// </summary>
         private TheVoiceKeeperVoice(TtsVoiceInfo info, ITtsAudioStreamerFactory audioStreamerFactory, ITheVoiceKeeperSdkMethods sdk)
         {
            _sdk = sdk ?? throw new ArgumentNullException(nameof(sdk));
            _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));

            _asyncLock = new SemaphoreSlim(1, 1);
            _asyncLockCts = new CancellationTokenSource();

            Info = info;

            var voiceFile = Info.Tag as String;
            if (String.IsNullOrEmpty(voiceFile) || !File.Exists(voiceFile))
            {
               throw new FileNotFoundException("The voice resource file was not found", voiceFile);
            }

            _model = _sdk.LoadModel(voiceFile); // this will throw if the voice data is invalid
            
            AudioFormat = _model.AudioFormat;

            _synthesisThread = new TheVoiceKeeperSynthesisThread(_sdk, OnSynthesisStreamReady);
            _callbackThread = new TheVoiceKeeperCallbackThread();
            _audioSamples = new TheVoiceKeeperSampleData();

            // don't create audio streamer here, as we may need one that may need an output device ID
            // via Speak()
         }

         /// <summary>
         /// Cancelling first makes Speak or Halt calls still waiting for the lock return without
         /// running.
         /// </summary>
         public void Dispose()
         {
            _asyncLockCts.Cancel();

            // this needs to occur before the callback context is disposed, 
            // to avoid continual callbacks from occurring after dispose
            _synthesisThread?.Dispose();
            _synthesisThread = null;

            // this needs to have been idled before freeing the model, 
            // in the event that an unclosed callback thread tries to call into the model
            _callbackThread?.Dispose();
            _callbackThread = null;

            // ensure no more calls into the model before disposal
            _model = null;

            // per old behavior, only dispose the audio streamer if it was created by this instance
            if (_audioStreamerOwnership)
            {
               (_audioStreamer as IDisposable)?.Dispose();
               _audioStreamer = null;
            }

            _audioSamples?.Dispose();
            _audioSamples = null;
         }

         #endregion

         #region ITtsVoice Implementation

         public TtsVoiceInfo Info { get; }

         public event EventHandler<Exception> SpeechError;

         public ITtsAudioFormat AudioFormat { get; }

         // range [-1.0, 1.0]
         public Single Rate
         {
            get => _externalRate;
            set
            {
               _externalRate = value;
               if (_externalRate < -1.0f)
               {
                  _externalRate = -1.0f;
               }

               if (_externalRate > 1.0f)
               {
                  _externalRate = 1.0f;
               }
            }
         }

         public Boolean CanConfigurePitch => true;

         // range [-1.0, 1.0]
         public Single Pitch
         {
            get => _externalPitch;
            set
            {
               _externalPitch = value;
               if (_externalPitch < -1.0f)
               {
                  _externalPitch = -1.0f;
               }

               if (_externalPitch > 1.0f)
               {
                  _externalPitch = 1.0f;
               }
            }
         }

         public Boolean CanBoost => false;
         public Boolean Boost { get; set; }

         public Single? Volume { get; set; }

         /// <summary>
         /// True from Prepare until the End op has been processed on the callback thread.
         /// </summary>
         public Boolean IsSpeaking => !_callbackThread.IsIdle;

         /// <summary>
         /// Returns at once. Failures reach the caller through SpeechError and the delegate.
         /// Anything escaping the lock path is dropped, because FireAndForget gets no logger.
         /// </summary>
         public void Speak(ISpeakable speakable, String playbackDeviceId, SpeechDelegate speechDelegate, Object tag)
         {
            _asyncLock.DoLockedOperation((ct) => SpeakAsyncLocked(speakable, playbackDeviceId, null, speechDelegate, tag), _asyncLockCts.Token).FireAndForget(null);
         }

         public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, Object tag)
         {
            _asyncLock.DoLockedOperation((ct) => SpeakAsyncLocked(speakable, null, streamer, speechDelegate, tag), _asyncLockCts.Token).FireAndForget(null);
         }

         /// <summary>
         /// Always returns true before the halt has run.
         /// </summary>
         public Boolean Halt()
         {
            _asyncLock.DoLockedOperation((ct) => HaltAsyncLocked(), _asyncLockCts.Token).FireAndForget(null);

            return true;
         }

         #endregion

         #region Private callbacks

         /// <summary>
         /// Runs on the synthesis thread. A null or empty stream never starts the streamer, so End
         /// is queued here instead of from StreamComplete.
         /// </summary>
         private void OnSynthesisStreamReady(Stream samples)
         {
            if (samples != null && samples.Length > 0)
            {
               _audioSamples.SetData(samples);
               _audioStreamer.Stream(this);
            }
            else
            {
               _callbackThread.SpeechEnded();
            }
         }

         private Task<ITtsAudioStreamer> CreateStreamerAsync(String playbackDeviceId)
         {
            return _audioStreamerFactory.FactoryStreamer(playbackDeviceId, AudioFormat);
         }

         #endregion

         #region Private functional methods

         private async Task SpeakAsyncLocked(ISpeakable speakable, String playbackDeviceId, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, Object tag)
         {
            var text = speakable.Text;

            // Blank text still gets a Start/End pair, with no synthesis.
            if (String.IsNullOrWhiteSpace(text))
            {
               speechDelegate?.Invoke(speakable, ReadTextEvent.Start, tag);
               speechDelegate?.Invoke(speakable, ReadTextEvent.End, tag);
               return;
            }

            try
            {
               // Prepare throws unless the callback thread is idle, so any current utterance must
               // finish first.
               if (IsSpeaking)
               {
                  // if we're speaking, halt the current voice, and wait until the voice has finished speaking
                  await HaltAsyncLocked();
               }

               await ConfigureAudioStreamer(playbackDeviceId, streamer);

               // Order matters. Prepare installs the new callback, Clear lets SetData accept the
               // next stream, and Start is queued before synthesis can queue End.
               _callbackThread.Prepare(speakable, speechDelegate, tag);

               _audioSamples.Clear();

               // begin playback
               _callbackThread.SpeechBegan();

               _synthesisThread.Synthesize(_model, text, GetSdkRate(), GetSdkPitch());
            }
            catch (Exception ex)
            {
               speechDelegate?.Invoke(speakable, ReadTextEvent.Start, tag);                           // make sure Start is sent
               SpeechError?.Invoke(this, ex);                                                         // also send the exception
               speechDelegate?.Invoke(speakable, ReadTextEvent.End, tag);                             // make sure End is sent
            }
         }

         /// <summary>
         /// StopSynthesize, then Finish(false), makes the next TryTake report Complete. The
         /// streamer then calls StreamComplete, which queues End and idles the callback thread.
         /// With no stream set yet, idling waits for synthesis to return.
         /// </summary>
         private async Task HaltAsyncLocked()
         {
            if (_callbackThread.IsIdle)
            {
               return;
            }

            // stop synthesis after processing has stopped
            // this is important because our synthesis thread has queued Ops to finish before begin stopped
            _sdk.StopSynthesize();

            // force callback thread to close out
            _audioSamples.Finish(false);

            // wait for the callback thread to idle before we clear our tracking
            // in Speak()
            await _callbackThread.IdleTask;
         }

         /// <summary>
         /// Replaces the streamer when there is none, when the device ID differs (null and "" count
         /// as equal), when a different streamer is passed, or when none is passed and the current
         /// one is a caller's. Only streamers created here are disposed.
         /// </summary>
         private async Task ConfigureAudioStreamer(String playbackDeviceId, ITtsAudioStreamer streamer)
         {
            // invariant playback device ID
            var currentDeviceId = (_playbackDeviceId ?? "");
            var requestedDeviceId = (playbackDeviceId ?? "");
            if (_audioStreamer == null || 
               !currentDeviceId.Equals(requestedDeviceId, StringComparison.Ordinal) || 
               (streamer == null && !_audioStreamerOwnership) ||
               (streamer != null && _audioStreamer != streamer))
            {
               _playbackDeviceId = playbackDeviceId;

               if (_audioStreamerOwnership)
               {
                  (_audioStreamer as IDisposable)?.Dispose();
               }

               _audioStreamer = streamer ?? await CreateStreamerAsync(_playbackDeviceId);
               _audioStreamerOwnership = (streamer == null);
            }
         }

         #endregion

         #region Private SDK-specific methods

         private void OnStreamerTimelineNotify(Object tag)
         {
         }

         /// <summary>
         /// Maps [-1, 1] onto [0.5, 2.0]: -1 → 0.5, -0.5 → 0.75, 0 → 1.0, 0.5 → 1.5, 1 → 2.0.
         /// </summary>
         private Single GetSdkRate()
         {
            var r = DefaultRate;
            if (_externalRate < 0)
            {
               r = MedianRate - (LowRangeRate * Math.Abs(_externalRate));
            }
            else if (_externalRate > 0)
            {
               r = MedianRate + (HighRangeRate * _externalRate);
            }

            return r;
         }

         /// <summary>
         /// Same mapping as GetSdkRate: -1 → 0.5, -0.5 → 0.75, 0 → 1.0, 0.5 → 1.5, 1 → 2.0.
         /// </summary>
         private Single GetSdkPitch()
         {
            var p = DefaultPitch;
            if (_externalPitch < 0)
            {
               p = MedianPitch - (LowRangePitch * Math.Abs(_externalPitch));
            }
            else if (_externalPitch > 0)
            {
               p = MedianPitch + (HighRangePitch * _externalPitch);
            }

            return p;
         }

         #endregion

         #region ITtsAudioStreamDelegate Implementation

         /// <summary>
         /// Trailing zero bytes are trimmed only on the last chunk. A chunk that is all zeroes is
         /// returned whole, since FindLastIndex gives -1.
         /// </summary>
         TtsAudioStreamStatus ITtsAudioStreamDelegate.TryGetData(out Byte[] data)
         {
            data = null;
            if (_audioSamples == null)
            {
               return TtsAudioStreamStatus.NoAudio;
            }

            var r = _audioSamples.TryTake(out data, out var lastFrame);

            if (r != TtsAudioStreamStatus.Ok)
            {
               return r;
            }

            // trim off any trailer of zeroes, to avoid excessive audio playback
            if (lastFrame && data != null && data.Length > 1)
            {
               var i = Array.FindLastIndex(data, (b) => b != 0);
               if (i != -1)
               {
                  Array.Resize(ref data, i + 1);
               }
            }
            return TtsAudioStreamStatus.Ok;
         }

         /// <summary>
         /// The streamer calls this when playback ends, or after a halt forces Complete.
         /// </summary>
         void ITtsAudioStreamDelegate.StreamComplete()
         {
            _callbackThread.SpeechEnded();
         }

         #endregion

         #region Nested Classes

         // container class for voice sample retrieval - this should always be referenced
         // rather than "this" because there are circumstances in which we want to 
         // process samples de-coupled from this object's lifetime
         // IE, when we halt a current speech - it IS being re-used for a new text-to-speech idiom, 
         // but we have to protect anyone who was after the old data
         private class TheVoiceKeeperSampleData : IDisposable
         {
            /// <summary>
            /// Holds one stream per utterance. The first SetData wins until Clear is called.
            /// </summary>
            private readonly Object _lock;
            private Stream _samples;
            private volatile Boolean _forceComplete;

            public TheVoiceKeeperSampleData()
            {
               _lock = new Object();
               Clear();
            }

            public void Clear()
            {
               lock (_lock)
               {
                  _samples = null;
                  _forceComplete = false;
               }
            }

            public void Dispose()
            {
               _samples?.Dispose();
               _samples = null;
            }

            public void SetData(Stream data)
            {
               lock (_lock)
               {
                  if (_samples != null)
                  {
                     return;
                  }
                  _samples = data;
               }
            }

            // buffer the data, as it could get freed in our lock immediately 
            // after we exit the lock - and if the audio streamer is async and is processing the data
            // then we run the risk of disposal occurring on the data while its being processed
            // also buffer the lastFrame in with the data
            public TtsAudioStreamStatus TryTake(out Byte[] data, out Boolean lastFrame)
            {
               lock (_lock)
               {
                  data = null;
                  lastFrame = false;

                  if (_samples == null)
                  {
                     return TtsAudioStreamStatus.NoAudio;
                  }

                  if (_forceComplete)
                  {
                     return TtsAudioStreamStatus.Complete;
                  }

                  // Chunks are at most 2048 bytes. Example: 5000 bytes give 2048, 2048, 904, with
                  // lastFrame set on the 904.
                  var remaining = Math.Min(2048L, _samples.Length - _samples.Position);
                  if (remaining == 0)
                  {
                     return TtsAudioStreamStatus.NoAudio;
                  }

                  data = new Byte[remaining];
                  _samples.Read(data, 0, data.Length);

                  if (_samples.Position >= _samples.Length)
                  {
                     lastFrame = true;
                  }

                  return TtsAudioStreamStatus.Ok;
               }
            }

            /// <summary>
            /// processAllSamples true leaves the stream to run out. False makes the next TryTake
            /// report Complete. No stream means no effect.
            /// </summary>
            public void Finish(Boolean processAllSamples)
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
               }
            }
         }

         // worker thread that executes queued Ops in order on a background thread
         private abstract class TtsThread<TOp> : IDisposable
         {
            /// <summary>
            /// One background thread per instance runs queued ops in FIFO order.
            /// </summary>
            private readonly BlockingCollection<Tuple<TOp, Object>> _ops;
            private AutoResetEvent _joinEvent;
            private CancellationTokenSource _cts;

            protected abstract void PerformOp(TOp op, Object param);

            protected TtsThread()
            {
               _ops = new BlockingCollection<Tuple<TOp, Object>>();
               _joinEvent = new AutoResetEvent(false);

               var thread = new Thread(ThreadProc)
               {
                  IsBackground = true
               };
               _cts = new CancellationTokenSource();
               thread.Start(_cts.Token);
            }

            public void Dispose()
            {
               Dispose(true);
            }

            /// <summary>
            /// Ops queued after Dispose are ignored.
            /// </summary>
            protected void TryOp(TOp op, Object param)
            {
               if (_cts == null || _cts.IsCancellationRequested)
               {
                  return;
               }

               _ops.Add(new Tuple<TOp, Object>(op, param));
            }

            /// <summary>
            /// Blocks until the worker thread exits, including any op still running. Ops still
            /// queued are dropped.
            /// </summary>
            protected virtual void Dispose(Boolean disposing)
            {
               if (_cts != null)
               {
                  _cts.Cancel();
                  _cts.Dispose();
                  _cts = null;
               }

               if (_joinEvent != null)
               {
                  // wait for the worker thread to exit
                  _joinEvent.WaitOne();
                  _joinEvent.Dispose();
                  _joinEvent = null;
               }
            }

            private void ThreadProc(Object tag)
            {
               var token = (CancellationToken)tag;
               try
               {
                  while (true)
                  {
                     // Cancellation makes TryTake throw OperationCanceledException, which ends the
                     // loop.
                     if (_ops.TryTake(out var item, Timeout.Infinite, token))
                     {
                        try
                        {
                           PerformOp(item.Item1, item.Item2);
                        }
                        catch (Exception ex) when (!(ex is OperationCanceledException))
                        {
                           // a failing op must not end the worker thread
                        }
                        token.ThrowIfCancellationRequested();
                     }
                  }
               }
               catch (OperationCanceledException)
               {
               }
               finally
               {
                  // Set in finally so Dispose is released however the loop ends.
                  _joinEvent.Set();
               }
            }
         }

         // SynthesisThread that runs the TVK SDK Synthesize() methods 
         // note that order of ops executed is assured via thread queue
         private class TheVoiceKeeperSynthesisThread : TtsThread<TheVoiceKeeperSynthesisThread.Op>
         {
            public enum Op
            {
               Synthesize, 
            }

            private readonly ITheVoiceKeeperSdkMethods _sdk;
            private readonly Action<Stream> _callback;
            private Int32 _pendingOps;

            public TheVoiceKeeperSynthesisThread(ITheVoiceKeeperSdkMethods sdk, Action<Stream> callback)
            {
               _sdk = sdk;
               _callback = callback;
            }

            /// <summary>
            /// The result is delivered through the callback on the worker thread.
            /// </summary>
            public void Synthesize(ITheVoiceKeeperSdkModel model, String text, Single speed, Single pitch)
            {
               Interlocked.Increment(ref _pendingOps);
               TryOp(Op.Synthesize, new Tuple<ITheVoiceKeeperSdkModel, String, Single, Single>(model, text, speed, pitch));
            }

            protected override void PerformOp(Op op, Object param)
            {
               if (op == Op.Synthesize)
               {
                  Interlocked.Decrement(ref _pendingOps);
                  var p = (Tuple<ITheVoiceKeeperSdkModel, String, Single, Single>)param;
                  Stream waveStream = null;
                  try
                  {
                     waveStream = _sdk.Synthesize(p.Item1, p.Item2, p.Item3, p.Item4);
                  }
                  catch (Exception)
                  {
                     // a null stream makes the callback queue End
                     waveStream = null;
                  }
                  _callback?.Invoke(waveStream);
               }
            }

            protected override void Dispose(Boolean disposing)
            {
               base.Dispose(disposing);

               // A Synthesize op dropped here never reaches the callback, so it is reported as an
               // empty stream, which queues End.
               if (Interlocked.Exchange(ref _pendingOps, 0) > 0)
               {
                  _callback?.Invoke(null);
               }
            }
         }

         // CallbackThread that fires SpeechDelegate after some amount of idle time
         // Also serves as an "Idle" state
         // note that order of ops executed is assured via thread queue
         private class TheVoiceKeeperCallbackThread : TtsThread<TheVoiceKeeperCallbackThread.Op>
         {
            public enum Op
            {
               Start, 
               End
            }

            private readonly Object _lock;
            private SpeechCallback _callback;

            public Boolean IsIdle
            {
               get { lock (_lock) { return _finishedTcs.Task.IsCompleted; } }
            }

            public Task IdleTask
            {
               get { lock (_lock) { return _finishedTcs.Task; } }
            }

            // use to ensure that the idling task is complete (task value is not important), 
            // as IsIdle will not be true until after callback is issued
            private TaskCompletionSource<Boolean> _finishedTcs;

            /// <summary>
            /// Starts completed, so a new thread counts as idle.
            /// </summary>
            public TheVoiceKeeperCallbackThread()
            {
               _lock = new Object();
               _finishedTcs = new TaskCompletionSource<bool>();
               _finishedTcs.SetResult(true);
            }

            /// <summary>
            /// Throws unless idle. The fresh uncompleted task is what makes IsSpeaking true.
            /// </summary>
            public void Prepare(ISpeakable speakable, SpeechDelegate ddelegate, Object tag)
            {
               lock (_lock)
               {
                  if (!_finishedTcs.Task.IsCompleted)
                  {
                     throw new InvalidOperationException("TheVoiceKeeperCallbackThread must be idle to prepare");
                  }

                  _callback = new SpeechCallback(speakable, ddelegate, tag);
                  _finishedTcs = new TaskCompletionSource<bool>();
               }
            }

            public void SpeechBegan()
            {
               TryOp(Op.Start, null);
            }

            public void SpeechEnded()
            {
               TryOp(Op.End, null);
            }

            /// <summary>
            /// Idle is completed before the End callback runs, so its handler already sees IsIdle
            /// true. The delegate is invoked outside _lock. A second End finds no callback and does
            /// nothing.
            /// </summary>
            protected override void PerformOp(Op op, Object param)
            {
               ReadTextEvent et = null;
               switch (op)
               {
                  case Op.Start: et = ReadTextEvent.Start; break;
                  case Op.End: et = ReadTextEvent.End; break;
               }

               // dump the callback when exiting
               SpeechCallback cb = null;
               lock (_lock)
               {
                  cb = _callback;
                  if (op == Op.End)
                  {
                     _callback = null;

                     _finishedTcs.TrySetResult(true);
                  }
               }

               cb?.Invoke(et);
            }

            protected override void Dispose(Boolean disposing)
            {
               // Waits for the current utterance's End, so its callback is delivered before the
               // worker stops.
               IdleTask.Wait();

               base.Dispose(disposing);
            }
         }

         #endregion
      }
   }
}
