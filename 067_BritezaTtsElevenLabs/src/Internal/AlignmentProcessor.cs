/*
 * Turns per-character timing data from a speech stream into word events. Enqueue pushes characters
 * onto a queue, and a background task started by the constructor drains it. That task groups runs
 * of non-whitespace characters into words and registers each finished word as a timeline marker on
 * the audio streamer, whose callback later reports the word's text offset and length.
 * EndProcessing or Dispose ends the queue so the task can flush the last word; the cancellation
 * token stops it early.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using Briteza.Tts.ElevenLabs.Internal.Models.TextToSpeech;

namespace Briteza.Tts.ElevenLabs.Internal;

internal sealed class AlignmentProcessor : IDisposable {
  /// <summary>
  /// One character and the time, from the start of the audio, at which it begins.
  /// </summary>
  private sealed record AlignmentData(char Character, TimeSpan StartTime);

  private readonly ILogger _logger;
  private readonly ITtsAudioStreamer _streamer;
  private readonly SpeechCallback _callback;
  private readonly BlockingCollection<AlignmentData> _queue;

  private readonly CancellationToken _cancellationToken;
  private readonly Task _processingTask;

  public AlignmentProcessor(ILogger logger, ITtsAudioStreamer streamer, SpeechCallback callback, CancellationToken cancellationToken) {
    _logger = logger;
    _streamer = streamer;
    _callback = callback;
    _queue = new BlockingCollection<AlignmentData>();

    _cancellationToken = cancellationToken;
    // Started here so consumption runs alongside Enqueue; if the token is already cancelled, the
    // task never runs.
    _processingTask = Task.Run(ProcessQueue, _cancellationToken);
  }

  /// <summary>
  /// Gets the text offset of the last word that was processed. Use this to determine how much of the original text
  /// was spoken.
  /// </summary>
  public int LastProcessedWordTextOffset { get; private set; }

  #region IDisposable & disposal

  public void Dispose() {
    // Lets the task drain what is already queued and flush the final word before the queue is
    // disposed, waiting at most one second.
    _queue.CompleteAdding();

    try {
      _processingTask.Wait(TimeSpan.FromSeconds(1));
    } catch {
      // ignore any exceptions if the task was already cancelled or if something happened while disposing.
    }

    _queue.Dispose();
  }

  #endregion

  public void Enqueue(AlignmentInfoData data) {
    if (_queue.IsAddingCompleted) {
      throw new InvalidOperationException($"{nameof(EndProcessing)} has already been called, cannot accept any more data.");
    }

    // CharacterStartTimes is read with the same index, so it must have at least as many entries as
    // Characters; its values are seconds.
    for (var i = 0; i < data.Characters.Length; ++i) {
      var alignmentData = new AlignmentData(data.Characters[i], TimeSpan.FromSeconds(data.CharacterStartTimes[i]));
      _queue.TryAdd(alignmentData);
    }
  }

  public void EndProcessing() {
    _queue.CompleteAdding();
  }

  private void ProcessQueue() {
    using var wordBuilder = new PooledStringBuilder(256);
    // Whitespace is counted too, so offsets match positions in the concatenated character stream:
    // for "Hi there", "Hi" gets offset 0 and "there" gets offset 3.
    var charIndex = 0; // index of the current character in the whole text
    var wordTextOffset = 0;
    var wordStartTime = TimeSpan.Zero;

    try {
      // use the cancellation token here, so we can cancel processing early
      foreach (var alignmentData in _queue.GetConsumingEnumerable(_cancellationToken)) {
        try {
          if (char.IsWhiteSpace(alignmentData.Character)) {
            if (wordBuilder.Length > 0) {
              // copy everything to allow reuse in timeline marker thread
              var word = wordBuilder.ToString();
              wordBuilder.Reset();

              // Captured in a local so the marker callback keeps this word's offset after
              // wordTextOffset moves on to the next word.
              var textOffset = wordTextOffset;
              _streamer.AddTimelineMarker(wordStartTime, _ => {
                _callback.Invoke(ReadTextEvent.WordEvent(textOffset, word.Length));
              }, null);
              LastProcessedWordTextOffset = textOffset + word.Length;
            }
            charIndex++;
            continue;
          }

          // The first character of a word fixes its offset and start time; later characters only
          // extend it.
          if (wordBuilder.Length == 0) {
            wordTextOffset = charIndex;
            wordStartTime = alignmentData.StartTime;
          }
          wordBuilder.Append(alignmentData.Character);
          charIndex++;
        } catch (Exception ex) {
          _logger.LogError(ex, "Unexpected exception during alignment processing");
          throw;
        }
      }

      // add last word
      var finalWord = wordBuilder.ToString();
      wordBuilder.Reset();
      // Reached only once adding is complete, so text without trailing whitespace still yields its
      // last word; on cancellation this block is skipped and that word is dropped.
      if (!string.IsNullOrWhiteSpace(finalWord)) {
        var textOffset = wordTextOffset;
        _streamer.AddTimelineMarker(wordStartTime, _ => {
          _callback.Invoke(ReadTextEvent.WordEvent(textOffset, finalWord.Length));
        }, null);
        LastProcessedWordTextOffset = textOffset + finalWord.Length;
      }
      _logger.LogTrace("Processing completed.");
    } catch (OperationCanceledException) {
      _logger.LogTrace("Processing cancelled.");
    } catch (Exception ex) {
      _logger.LogError(ex, "Unexpected exception in processing task");
    }
  }
}
