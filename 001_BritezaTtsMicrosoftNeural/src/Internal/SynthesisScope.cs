/*
 * Binds one synthesis run to a SpeechSynthesizer for as long as the scope lives. The constructor
 * subscribes to the audio, word-boundary and completion events. Audio chunks and word boundaries
 * go to the caller's callbacks, and completion, cancellation or failure sets a one-shot event that
 * WaitForSynthesisCompleted blocks on. Dispose detaches the handlers and sets the event. A
 * synthesizer can therefore be reused by a new scope without earlier callbacks still firing. After
 * the token is cancelled, the handlers drop events without signalling, and the wait ends by the
 * token instead.
 */
using System;
using System.Threading;
using Microsoft.CognitiveServices.Speech;
using Microsoft.Extensions.Logging;

namespace Briteza.Tts.MicrosoftNeural.Internal;

internal sealed class SynthesisScope : IDisposable
{
    private readonly ILogger? _logger;
    private readonly SpeechSynthesizer _synthesizer;
    /// <summary>
    /// Set at most once per scope by CompleteSynthesisTask. Once set, it stays set.
    /// </summary>
    private readonly ManualResetEventSlim _synthesisCompletedEvent = new(initialState: false);
    private readonly CancellationToken _cancellationToken;
    private readonly Action<byte[]> _onChunkReceived;
    private readonly Action<SpeechSynthesisWordBoundaryEventArgs> _onWordBoundaryReceived;

    public SynthesisScope(ILogger? logger, SpeechSynthesizer synthesizer, CancellationToken cancellationToken,
        Action<byte[]> onChunkReceived, Action<SpeechSynthesisWordBoundaryEventArgs> onWordBoundaryReceived)
    {
        _logger = logger;
        _synthesizer = synthesizer;
        _cancellationToken = cancellationToken;
        _onChunkReceived = onChunkReceived;
        _onWordBoundaryReceived = onWordBoundaryReceived;

        _synthesizer.Synthesizing += OnSynthesizing;
        _synthesizer.WordBoundary += OnWordBoundaryReceived;
        // Handlers are attached here, so the scope must exist before synthesis is started or early
        // events are missed.
        _synthesizer.SynthesisCompleted += OnSynthesisCompleted;
    }

    public void Dispose()
    {
        _synthesizer.Synthesizing -= OnSynthesizing;
        _synthesizer.WordBoundary -= OnWordBoundaryReceived;
        _synthesizer.SynthesisCompleted -= OnSynthesisCompleted;

        // Releases any thread still waiting, in case the synthesizer never reported completion.
        CompleteSynthesisTask(isCancelled: true);
    }

    public void WaitForSynthesisCompleted()
    {
        // wait for completion so that we know when to dispose of dependencies
        _synthesisCompletedEvent.Wait(_cancellationToken);
    }

    /// <summary>
    /// Only the first call logs and sets the event; later calls return at once. A failure is
    /// logged, not thrown, so the waiter cannot tell success from error.
    /// </summary>
    private void CompleteSynthesisTask(bool isCancelled = false, Exception? exception = null)
    {
        if (_synthesisCompletedEvent.IsSet)
        {
            return;
        }

        if (isCancelled)
        {
            _logger?.LogTrace(exception?.Message ?? "Speech synthesis cancelled");
        }

        if (exception != null)
        {
            _logger?.LogError(exception.Message ?? "Speech synthesis failed");
        }

        _synthesisCompletedEvent.Set();
    }

    private void OnSynthesisCompleted(object? s, SpeechSynthesisEventArgs e)
    {
        // The event args are disposed once handled, so callbacks must not keep them.
        using (e)
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var result = e.Result;

            switch (result.Reason)
            {
                case ResultReason.Canceled:
                    CompleteSynthesisTask(isCancelled: true);
                    return;
                // Normal end of synthesis: complete without logging.
                case ResultReason.SynthesizingAudioCompleted:
                    CompleteSynthesisTask();
                    break;
                default:
                    // Any other reason is treated as a failure and logged with the SDK's error
                    // details and code.
                    var details = SpeechSynthesisCancellationDetails.FromResult(result);

                    CompleteSynthesisTask(exception: new InvalidOperationException(
                        $"Speech synthesis failed: {details.ErrorDetails} ({details.ErrorCode})"));
                    break;
            }
        }
    }

    private void OnSynthesizing(object? s, SpeechSynthesisEventArgs e)
    {
        using (e)
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var result = e.Result;

            switch (result.Reason)
            {
                case ResultReason.SynthesizingAudio:
                    // Each chunk is raw audio in the synthesizer's configured output format.
                    _onChunkReceived(result.AudioData);
                    break;
                case ResultReason.Canceled:
                    CompleteSynthesisTask(isCancelled: true);
                    break;
            }
        }
    }

    private void OnWordBoundaryReceived(object? s, SpeechSynthesisWordBoundaryEventArgs e)
    {
        using (e)
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Called while the args are still live, before the using block disposes them.
            _onWordBoundaryReceived(e);
        }
    }
}
