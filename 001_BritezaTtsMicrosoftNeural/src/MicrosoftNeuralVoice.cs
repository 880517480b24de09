/*
 * Speaks text with one embedded neural voice. The constructor loads the voice from the provided
 * model paths and sends 24 kHz 16-bit mono PCM into a pull stream. Speak queues each request on a
 * SingleTaskQueue, and SpeakAsync runs one speech at a time, tracked by a CancellationTokenSource
 * under a lock. Synthesize builds SSML and attaches a SynthesisScope, which pipes audio chunks to
 * the streamer. It turns word boundaries into timeline markers on the streamer so word events fire
 * at playback time. Halt cancels the active token, which stops the synthesizer and ends the waits.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Microsoft.Extensions.Logging;
using Briteza.Tts.MicrosoftNeural.Internal;

namespace Briteza.Tts.MicrosoftNeural;

internal sealed class MicrosoftNeuralVoice : ITtsVoice, ITtsAudioFormatProvider, IDisposable
{
    /// <summary>
    /// Passed with the voice key when the embedded voice is selected.
    /// </summary>
    private const string DecryptionKey = "<model-decryption-key>";

    private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
    private readonly ILogger? _logger;
    private readonly PullAudioOutputStream _outputStream;
    private readonly SpeechSynthesizer _synthesizer;

    private readonly SingleTaskQueue _speechQueue;
    /// <summary>
    /// Guards every read and write of _speechCancellation across the queue thread, Halt, IsSpeaking
    /// and Dispose.
    /// </summary>
    private readonly object _speechCancellationLock = new();

    private string? _playbackDeviceId;
    /// <summary>
    /// Cached streamer reused across speeches while the device and explicit streamer stay the same.
    /// </summary>
    private ITtsAudioStreamer? _audioStreamer;
    /// <summary>
    /// True only when the cached streamer came from the factory, so this class disposes it;
    /// caller-supplied streamers are never disposed here.
    /// </summary>
    private bool _audioStreamerOwnership;
    /// <summary>
    /// Non-null only while a speech runs; its presence blocks a second SpeakAsync.
    /// </summary>
    private CancellationTokenSource? _speechCancellation;

    public MicrosoftNeuralVoice(
        ILogger? logger,
        ITtsVoicePathProvider pathProvider,
        TtsVoiceInfo info,
        ITtsAudioStreamerFactory audioStreamerFactory)
    {
        _logger = logger;
        _audioStreamerFactory = audioStreamerFactory;
        _speechQueue = new SingleTaskQueue(logger, this);
        Info = info;

        var speechConfig = EmbeddedSpeechConfig.FromPaths(pathProvider.GetVoicePaths().Select(vp => vp.Path).ToArray());
        speechConfig.SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat.Raw24Khz16BitMonoPcm);
        speechConfig.SetSpeechSynthesisVoice(Info.Key, DecryptionKey);

        // Must describe the same audio as Raw24Khz16BitMonoPcm above: 1 channel, 24000 Hz, 16
        // bits, PCM.
        AudioFormat = new TtsAudioFormat(1, 24000, 16, TtsAudioEncoding.Pcm);

        _outputStream = AudioOutputStream.CreatePullStream();
        var audioConfig = AudioConfig.FromStreamOutput(_outputStream);
        _synthesizer = new SpeechSynthesizer(speechConfig, audioConfig);
    }

    public bool CanConfigurePitch { get; } = true;

    public event EventHandler<Exception>? SpeechError;

    public ITtsAudioFormat AudioFormat { get; }

    public TtsVoiceInfo Info { get; }

    public float Rate { get; set; }

    public float Pitch { get; set; }

    public bool CanBoost { get; } = false;

    public bool Boost { get; set; }

    public float? Volume { get; set; }

    public bool IsSpeaking
    {
        get
        {
            bool isSpeaking;
            lock (_speechCancellationLock)
            {
                // After Halt this reads false at once, even while SpeakAsync is still finishing.
                isSpeaking = _speechCancellation is { IsCancellationRequested: false };
            }

            return isSpeaking;
        }
    }

    public void Dispose()
    {
        lock (_speechCancellationLock)
        {
            // Cancelling first stops any running speech before the queue and synthesizer are
            // disposed beneath it.
            _speechCancellation?.Cancel();
            _speechCancellation?.Dispose();
            _speechCancellation = null;
        }

        _speechQueue.Dispose();
        _synthesizer.Dispose();
        _outputStream.Dispose();

        if (_audioStreamerOwnership)
        {
            _audioStreamer?.Dispose();
        }
    }

    public void Speak(ISpeakable speakable, string? playbackDeviceId, SpeechDelegate? speechDelegate, object? tag)
    {
        // Queued rather than run directly, so overlapping calls are spoken one after another.
        _speechQueue.Enqueue(async () =>
        {
            await SpeakAsync(speakable, playbackDeviceId, null, speechDelegate, tag);
        });
    }

    public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate? speechDelegate, object? tag)
    {
        _speechQueue.Enqueue(async () =>
        {
            await SpeakAsync(speakable, null, streamer, speechDelegate, tag);
        });
    }

    /// <summary>
    /// Always returns true, whether or not anything was speaking.
    /// </summary>
    public bool Halt()
    {
        lock (_speechCancellationLock)
        {
            _speechCancellation?.Cancel();
        }

        return true;
    }

    private async ValueTask SpeakAsync(
        ISpeakable speakable,
        string? playbackDeviceId,
        ITtsAudioStreamer? streamer,
        SpeechDelegate? speechDelegate,
        object? tag)
    {
        CancellationToken speechCancellationToken;

        lock (_speechCancellationLock)
        {
            // Rejects a second concurrent speech. No Start or End event is raised in that case.
            if (_speechCancellation != null)
            {
                _logger?.LogError("Can not start speak when speech is already active.");
                return;
            }

            _speechCancellation = new CancellationTokenSource();

            speechCancellationToken = _speechCancellation.Token;
        }

        var speechCallback = new SpeechCallback(speakable, speechDelegate, tag);

        // From here on the finally block raises End on every path, including the early return when
        // no streamer is found.
        speechCallback.Invoke(ReadTextEvent.Start);

        using (var audioStreamDelegate = new PipeAudioStreamDelegate(_logger, speechCancellationToken))
        {
            try
            {
                // A caller-supplied streamer is used directly, and the cached streamer is left
                // untouched.
                streamer ??= await ConfigureAudioStreamer(playbackDeviceId, streamer);
                if (streamer == null)
                {
                    _logger?.LogWarning(
                        "No audio streamer available for speech synthesis.");
                    return;
                }

                // Cancellation stops the synthesizer, which ends the synthesis wait. The
                // registration is removed once synthesis returns.
                using (speechCancellationToken.Register(() => _synthesizer.StopSpeakingAsync()))
                {
                    Synthesize(speakable.Text, streamer, audioStreamDelegate, speechCallback,
                        speechCancellationToken);

                    // Blocks until the streamer has drained the pipe, so End is not raised while
                    // audio is still playing.
                    audioStreamDelegate.WaitForStreamComplete();
                }
            }
            catch (OperationCanceledException)
            {
                _logger?.LogTrace("Speech was canceled.");
                // The synthesis wait throws this on cancellation; the pipe is still drained before
                // End is raised.
                audioStreamDelegate.WaitForStreamComplete();
            }
            catch (Exception e)
            {
                _logger?.LogError(e, "Error during speech.");

                SpeechError?.Invoke(this, e);
            }
            finally
            {
                speechCallback.Invoke(ReadTextEvent.End);

                lock (_speechCancellationLock)
                {
                    _speechCancellation?.Dispose();
                    _speechCancellation = null;
                }
            }
        }
    }

    /// <summary>
    /// Reuses the cached streamer unless there is none, the device changed, or a different explicit
    /// streamer is given. Null and "" count as the same device. Example: cached for null, then ""
    /// requested, gives reuse.
    /// </summary>
    private async ValueTask<ITtsAudioStreamer?> ConfigureAudioStreamer(string? playbackDeviceId,
        ITtsAudioStreamer? streamer)
    {
        var playbackDeviceId1 = _playbackDeviceId ?? "";
        var playbackDeviceId2 = playbackDeviceId ?? "";
        if (_audioStreamer == null || !playbackDeviceId1.Equals(playbackDeviceId2, StringComparison.Ordinal) ||
            (streamer != null && _audioStreamer != streamer))
        {
            _playbackDeviceId = playbackDeviceId;

            if (_audioStreamerOwnership)
            {
                _audioStreamer?.Dispose();
            }

            _audioStreamer = streamer ?? await CreateStreamerAsync(_playbackDeviceId);

            // Only factory-made streamers are owned and later disposed here.
            _audioStreamerOwnership = streamer == null;
        }

        return _audioStreamer;
    }

    private Task<ITtsAudioStreamer> CreateStreamerAsync(string? playbackDeviceId)
    {
        return _audioStreamerFactory.FactoryStreamer(playbackDeviceId, AudioFormat);
    }

    private void Synthesize(string text, ITtsAudioStreamer streamer, PipeAudioStreamDelegate audioStreamDelegate,
        SpeechCallback speechCallback, CancellationToken speechCancellationToken)
    {
        var ssml = SsmlHelper.GetSpeechSsml(text, Info, Pitch, Rate, out var textStartOffset);
        if (string.IsNullOrWhiteSpace(ssml))
        {
            _logger?.LogTrace("Empty text provided for speech synthesis");
            return;
        }

        // A fresh calculator per synthesis, because it only scans forward through this one SSML
        // string.
        var offsetCalculator = new SsmlEscapeOffsetCalculator(ssml);

        using var synthesisScope = new SynthesisScope(_logger, _synthesizer, speechCancellationToken,
            audioStreamDelegate.WriteAudioData,
            args =>
            {
                // Example: text "a<b" is escaped to "a&lt;b" after a header of length H. The
                // boundary for "b" at H+5 maps to H+2, and minus H gives 2, the index of 'b'.
                var unescapedTextOffset = offsetCalculator.CalculateUnescapedOffset((int)args.TextOffset);
                var unescapedText = SsmlHelper.Unescape(args.Text);
                var wordEvent = ReadTextEvent.WordEvent(unescapedTextOffset - textStartOffset, unescapedText.Length);
                // The word event fires when playback reaches the boundary's audio offset, not when
                // synthesis reports it.
                streamer.AddTimelineMarker(TimeSpan.FromTicks((long)args.AudioOffset),
                    _ => speechCallback.Invoke(wordEvent));
            });

        // The streamer starts reading the pipe before synthesis writes to it.
        streamer.Stream(audioStreamDelegate);

        using var result = _synthesizer.StartSpeakingSsmlAsync(ssml).GetAwaiter().GetResult();

        // Returns once the scope signals completion. Throws if the speech token is cancelled
        // first.
        synthesisScope.WaitForSynthesisCompleted();

        // Marks the end of the audio so the streamer can finish and WaitForStreamComplete can
        // return.
        audioStreamDelegate.CompleteWriting();
    }
}
