/*
 * Speaks text through the ElevenLabs text-to-speech API and plays the audio it returns. Speak
 * queues SpeakAsync on a SingleTaskQueue. SpeakAsync claims a CancellationTokenSource under a lock
 * and picks or builds an audio streamer. SynthesizeAsync then sends the request, writes each
 * decoded audio chunk into a pipe that the streamer reads, and hands alignment data to an
 * AlignmentProcessor. Halt and Dispose cancel the shared token source, and IsSpeaking reads it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Briteza.Tts.ElevenLabs.Internal.Models.TextToSpeech;

namespace Briteza.Tts.ElevenLabs.Internal
{
  internal sealed class ElevenLabsVoice : ITtsVoice
  {
    private readonly ElevenLabsClient _client;
    private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
    private readonly IElevenLabsOptionsProvider _optionsProvider;
    private readonly IElevenLabsSpeechTextNormalizer _speechTextNormalizer;
    private readonly ILoggerFactory _loggerFactory;
    private readonly SingleTaskQueue _speechQueue;
    private readonly ILogger<ElevenLabsVoice> _logger;

    /// <summary>
    /// Non-null while a speech is in progress, and only read or written under
    /// _speechCancellationLock. SpeakAsync refuses to start while it is set, so every exit path
    /// must reset it through ClearSpeechCancellation.
    /// </summary>
    private CancellationTokenSource _speechCancellation;
    private readonly object _speechCancellationLock = new();
    /// <summary>
    /// Device id the cached _audioStreamer was built for; ConfigureAudioStreamer compares against
    /// it to decide whether to rebuild.
    /// </summary>
    private string _playbackDeviceId;
    private ITtsAudioStreamer _audioStreamer;
    /// <summary>
    /// True when _audioStreamer came from the factory, so this class disposes it on replacement or
    /// on Dispose; streamers passed in by callers are left to them.
    /// </summary>
    private bool _audioStreamerOwnership;

    public ElevenLabsVoice(
      TtsVoiceInfo voiceInfo,
      ElevenLabsClient client,
      ITtsAudioStreamerFactory audioStreamerFactory,
      IElevenLabsOptionsProvider optionsProvider,
      IElevenLabsSpeechTextNormalizer speechTextNormalizer,
      ILoggerFactory loggerFactory)
    {
      _audioStreamerFactory = audioStreamerFactory;
      _optionsProvider = optionsProvider;
      _speechTextNormalizer = speechTextNormalizer;
      _loggerFactory = loggerFactory;
      _logger = _loggerFactory.CreateLogger<ElevenLabsVoice>();

      _client = client;
      _speechQueue = new SingleTaskQueue(_logger, this);

      Info = voiceInfo;

      AudioFormat = new TtsAudioFormat(
        channels: 1,
        samplesPerSecond: 16000,
        bitsPerSample: 16,
        encoding: TtsAudioEncoding.Pcm);
    }

    public ITtsAudioFormat AudioFormat { get; }
    public TtsVoiceInfo Info { get; }
    public float Rate { get; set; }
    public bool CanConfigurePitch => false;
    public float Pitch { get; set; }
    public bool CanBoost => false;
    public bool Boost { get; set; }
    public float? Volume { get; set; }

    public bool IsSpeaking
    {
      get
      {
        var isSpeaking = false;

        lock (_speechCancellationLock)
        {
          // True only while a token source exists and has not been canceled, so it turns false
          // right after Halt, before the running speech has finished cleaning up.
          isSpeaking = _speechCancellation is { IsCancellationRequested: false };
        }

        return isSpeaking;
      }
    }

    public event EventHandler<Exception> SpeechError;

    public void Dispose()
    {
      lock (_speechCancellationLock)
      {
        // Cancels a running speech before the queue and streamer are torn down; the running
        // SpeakAsync then finds the field already null when it clears it.
        _speechCancellation?.Cancel();
        _speechCancellation?.Dispose();
        _speechCancellation = null;
      }

      _speechQueue.Dispose();

      if (_audioStreamerOwnership)
        _audioStreamer?.Dispose();
    }

    public void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
    {
      _speechQueue.Enqueue(() => SpeakAsync(speakable, playbackDeviceId, null, speechDelegate, tag));
    }

    public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
    {
      // Uses the caller's streamer directly, skipping the cached one, and this class never
      // disposes it.
      _speechQueue.Enqueue(() => SpeakAsync(speakable, null, streamer, speechDelegate, tag));
    }

    /// <summary>
    /// Only requests cancellation; the running SpeakAsync still waits on the pipe and reports End.
    /// Returns true whether or not anything was speaking.
    /// </summary>
    public bool Halt()
    {
      lock (_speechCancellationLock)
      {
        _speechCancellation?.Cancel();
      }

      return true;
    }

    private async Task SpeakAsync(ISpeakable speakable, string playbackDeviceId, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
    {
      var speechCancellationToken = CancellationToken.None;

      // Claiming the token source under the lock means a SpeakAsync that overlaps a running one
      // logs an error and drops its text instead of running.
      lock (_speechCancellationLock)
      {
        if (_speechCancellation is not null)
        {
          _logger.LogError("Can not start speak when speech is already active.");
          return;
        }

        _speechCancellation = new CancellationTokenSource();
        speechCancellationToken = _speechCancellation.Token;
      }

      var speechCallback = new SpeechCallback(speakable, speechDelegate, tag);

      try
      {
        // Runs only when no streamer was passed in, so the cached factory-built streamer is reused
        // or rebuilt.
        streamer ??= await ConfigureAudioStreamer(playbackDeviceId, streamer);
      }
      catch
      {
        // Without this reset the field would stay set, and the check above would refuse every
        // later speech.
        ClearSpeechCancellation();

        throw;
      }

      if (streamer == null)
      {
        _logger.LogWarning("No audio streamer available for speech synthesis.");

        ClearSpeechCancellation();

        return;
      }

      using var audioStreamDelegate = new PipeAudioStreamDelegate(
        _loggerFactory.CreateLogger<PipeAudioStreamDelegate>(), speechCancellationToken);

      try
      {
        await SynthesizeAsync(speakable, streamer, audioStreamDelegate, speechCallback, speechCancellationToken);
        // Waits on the pipe after SynthesizeAsync has completed writing to it, so End below is
        // reported after the stream finishes.
        audioStreamDelegate.WaitForStreamComplete();
      }
      catch (OperationCanceledException)
      {
        _logger.LogTrace("Speech was canceled.");
        // Cancellation still waits on the pipe, while other errors skip the wait and go straight
        // to SpeechError.
        audioStreamDelegate.WaitForStreamComplete();
      }
      catch (Exception x)
      {
        _logger.LogError(x, "Error during speech.");
        SpeechError?.Invoke(this, x);
      }
      finally
      {
        // End is reported on every path, including errors and cancellation, before the token
        // source is released.
        speechCallback.Invoke(ReadTextEvent.End);

        ClearSpeechCancellation();
      }


    }

    private void ClearSpeechCancellation()
    {
      lock (_speechCancellationLock)
      {
        _speechCancellation?.Dispose();
        _speechCancellation = null;
      }
    }

    /// <summary>
    /// Builds the request from the current options and streams the response into the pipe. The pipe
    /// and AlignmentProcessor are closed in finally on every path, so the wait in SpeakAsync can
    /// complete.
    /// </summary>
    private async Task SynthesizeAsync(
      ISpeakable speakable,
      ITtsAudioStreamer streamer,
      PipeAudioStreamDelegate audioStreamDelegate,
      SpeechCallback speechCallback,
      CancellationToken speechCancellationToken)
    {
      using var alignmentProcessor = new AlignmentProcessor(
        _loggerFactory.CreateLogger<AlignmentProcessor>(),
        streamer, speechCallback,
        speechCancellationToken);

      var languageCode = Info.Language;
      // Keeps only the part before the first dash, e.g. "en-US" becomes "en".
      if (languageCode.Contains('-'))
        languageCode = languageCode.Split('-')[0];

      try
      {
        var options = _optionsProvider.Value;
        // Logging is enabled unless ZeroRetentionMode is true. An unset value counts as false,
        // which makes enableLogging true.
        var enableLogging = !options.ZeroRetentionMode.GetValueOrDefault();

        var request = new TtsRequestData
        {
          Text = _speechTextNormalizer.Normalize(speakable.Text),
          ModelId = options.TtsModel,
          LanguageCode = languageCode,
          VoiceSettings = new()
          {
            Stability = options.VoiceSettings.Stability,
            SimilarityBoost = options.VoiceSettings.SimilarityBoost,
            Style = options.VoiceSettings.Style,
            UseSpeakerBoost = options.VoiceSettings.UseSpeakerBoost,
            Speed = GetSpeedFromRate()
          },
          EnableLogging = enableLogging
        };

        var firstPackageReceived = false;
        streamer.Stream(audioStreamDelegate);

        await _client
          .ProcessTextToSpeechAsync(
            request,
            Info.Key,
            data =>
            {
              // Start fires once, on the first chunk, even if cancellation was already requested.
              if (!firstPackageReceived)
              {
                speechCallback.Invoke(ReadTextEvent.Start);
                firstPackageReceived = true;
              }

              if (speechCancellationToken.IsCancellationRequested)
                return;

              if (data?.Audio is not null)
                audioStreamDelegate.WriteAudioData(Convert.FromBase64String(data.Audio));

              if (data?.Alignment is not null)
                alignmentProcessor.Enqueue(data.Alignment);
            },
            speechCancellationToken)
          .ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
        // Cancellation is swallowed here, so SpeakAsync sees a normal return.
        _logger.LogTrace("Speech synthesis was canceled.");
      }
      catch (Exception x)
      {
        _logger.LogError(x, "Unexpected error generating speech.");
        // Reports how far the text got, using the last processed word offset, before the error is
        // rethrown to SpeakAsync, which raises SpeechError.
        speechCallback.Invoke(ReadTextEvent.InterruptedEvent(alignmentProcessor.LastProcessedWordTextOffset));
        throw;
      }
      finally
      {
        audioStreamDelegate.CompleteWriting();
        alignmentProcessor.EndProcessing();
      }
    }

    /// <summary>
    /// Maps Rate onto a speed with a quadratic curve after clamping it to [-1, 1]. For example, -1
    /// gives 0.7, 0 gives 1.0, 0.5 gives 1.1125 and 1 gives 1.2.
    /// </summary>
    private double GetSpeedFromRate()
    {
      static double Clamp(double value, double min, double max)
      {
        if (value < min)
          return min;
        if (value > max)
          return max;
        return value;
      }

      var x = Clamp(Rate, -1, 1);
      return (-0.05 * x * x) + (0.25 * x) + 1;
    }

    private async ValueTask<ITtsAudioStreamer> ConfigureAudioStreamer(string playbackDeviceId, ITtsAudioStreamer streamer)
    {
      var oldDevice = _playbackDeviceId ?? "";
      var newDevice = playbackDeviceId ?? "";

      // Rebuilds in three cases: there is no cached streamer, the device changed (null and empty
      // count as the same device), or a different external streamer was passed.
      var createStreamer =
        _audioStreamer is null ||
        !oldDevice.Equals(newDevice) ||
        (streamer is not null && _audioStreamer != streamer);

      if (createStreamer)
      {
        _playbackDeviceId = playbackDeviceId;

        if (_audioStreamerOwnership)
          _audioStreamer?.Dispose();

        _audioStreamer = streamer ?? await CreateStreamerAsync(_playbackDeviceId);
        _audioStreamerOwnership = streamer is null;
      }

      return _audioStreamer;
    }

    private Task<ITtsAudioStreamer> CreateStreamerAsync(string playbackDeviceId)
    {
      return _audioStreamerFactory.FactoryStreamer(playbackDeviceId, AudioFormat);
    }

  }
}
