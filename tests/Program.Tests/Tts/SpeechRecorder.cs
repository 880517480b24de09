/*
 * Records every speech event of one utterance and completes a task the first time an End trigger
 * arrives, so a test can await WaitForEndAsync and then read Events. OnSpeech may run on the
 * voice's own threads, so it and the Events getter share one lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteza.Tts;

namespace Program.Tests.Tts
{
    /// <summary>
    /// A SpeechDelegate that keeps the events of one utterance and completes on End.
    /// </summary>
    internal sealed class SpeechRecorder
    {
        private readonly List<ReadTextEvent> _events = new List<ReadTextEvent>();
        /// <summary>
        /// RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
        /// thread that reported End. TrySetResult makes a second End event harmless.
        /// </summary>
        private readonly TaskCompletionSource<bool> _ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void OnSpeech(ISpeakable speakable, ReadTextEvent readTextEvent, object tag)
        {
            lock (_events)
            {
                _events.Add(readTextEvent);
            }
            if (readTextEvent.Trigger == ReadTextTrigger.End)
            {
                _ended.TrySetResult(true);
            }
        }

        public IReadOnlyList<ReadTextEvent> Events
        {
            get
            {
                lock (_events)
                {
                    // ToArray hands out a copy, so a caller can enumerate it while more events
                    // keep arriving.
                    return _events.ToArray();
                }
            }
        }

        public async Task WaitForEndAsync()
        {
            // WhenAny returns whichever task finishes first. If the 10-second delay wins, End
            // never came and the wait fails with TimeoutException.
            if (await Task.WhenAny(_ended.Task, Task.Delay(TimeSpan.FromSeconds(10))) != _ended.Task)
            {
                throw new TimeoutException("The voice never reported End.");
            }
        }
    }
}
