/*
 * Drives the speech audio service with doubles that log every call into one shared queue, so each
 * test can assert the exact interleaving of voice calls and playback callbacks. The fake voice
 * never calls back. It only reports IsSpeaking, which stays true until the test calls Finish or
 * the service calls Halt, so the test decides when each item ends. A dispatcher that runs actions
 * inline and the test thread factory supply the service's threading. The audio player factory
 * throws because only speech tokens are queued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Sas;
using Xunit;

namespace Program.Tests.Tts
{
    /// <summary>
    /// The speech audio sequencer: queued speech plays one token after another, each reporting
    /// Began and Ended, and HaltAll aborts what is playing and drops what waits.
    /// </summary>
    public class SasSequencingTests
    {
        /// <summary>
        /// Carries only the text, which the voice writes into the log.
        /// </summary>
        private sealed class Speakable : ISasSpeakable
        {
            public Speakable(string text) => Text = text;

            public string Text { get; }
        }

        private sealed class VoiceInfo : ISasVoiceInfo
        {
            /// <summary>
            /// Any two instances count as equivalent, so every queued token names the same voice.
            /// </summary>
            public bool IsEquivalent(ISasVoiceInfo other) => other is VoiceInfo;
        }

        /// <summary>
        /// A voice that speaks until the test calls Finish (or the sequencer halts it).
        /// </summary>
        private sealed class Voice : ISasVoice
        {
            /// <summary>
            /// Shared with the PlaybackDelegate of each queued item, so voice calls and playback
            /// triggers land in one ordered log.
            /// </summary>
            private readonly ConcurrentQueue<string> _log;
            /// <summary>
            /// Written by the test thread and the service's thread and read by polling, hence
            /// volatile.
            /// </summary>
            private volatile bool _isSpeaking;

            public Voice(ConcurrentQueue<string> log) => _log = log;

            public bool IsSpeaking => _isSpeaking;

            public float Rate { get; set; }

            public float Volume { get; set; }

            public float Pitch { get; set; }

            /// <summary>
            /// Logs the text and marks speaking; the callback is never invoked, so the end of
            /// speech shows only through IsSpeaking.
            /// </summary>
            public void Speak(ISasSpeakable speakable, string playbackDeviceId, Action<ISasSpeakable, ISasSpeechEvent, object> callback, object tag)
            {
                _isSpeaking = true;
                _log.Enqueue("speak " + ((Speakable)speakable).Text);
            }

            public void Speak(ISasSpeakable speakable, ISasVoiceStreamer audioStreamer, Action<ISasSpeakable, ISasSpeechEvent, object> callback, object tag)
            {
                // The streamer overload takes the same path with no device id.
                Speak(speakable, (string)null, callback, tag);
            }

            public void Finish() => _isSpeaking = false;

            /// <summary>
            /// Logs halt before clearing the flag, which lets the HaltAll test see halt ahead of
            /// the abort triggers.
            /// </summary>
            public void Halt()
            {
                _log.Enqueue("halt");
                _isSpeaking = false;
            }

            public void Dispose()
            {
            }
        }

        private sealed class VoiceFactory : ISasVoiceFactory
        {
            public VoiceFactory(Voice voice) => Voice = voice;

            public Voice Voice { get; }

            /// <summary>
            /// Hands out the one voice for any info, so the test can Finish it directly.
            /// </summary>
            public ISasVoice FactoryVoice(ISasVoiceInfo info) => Voice;
        }

        private sealed class Dispatcher : ISasMainThreadDispatcher
        {
            /// <summary>
            /// Runs callbacks inline on the calling thread.
            /// </summary>
            public void RunOnMainThread(Action action) => action();
        }

        private sealed class NoPlayers : ISasAudioPlayerFactory
        {
            /// <summary>
            /// Throws if the service asks for an audio player, since these tests only queue speech.
            /// </summary>
            public ISasAudioPlayer FactoryAudioPlayer() => throw new NotSupportedException();
        }

        /// <summary>
        /// Polls every 10 ms for up to 500 tries, about five seconds, then asserts once more so
        /// that a timeout fails with the condition false.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++)
            {
                await Task.Delay(10);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Builds a query that queues a speech token with the given text and uses that text as the
        /// tag, so triggers log as, for example, PlaybackBegan one.
        /// </summary>
        private static PlaybackQuery Queue(string text, ConcurrentQueue<string> log)
        {
            return state => new PlaybackContext
            {
                PlaybackMode = PlaybackMode.Queue,
                Token = new SpeechToken { Speakable = new Speakable(text), Voice = new VoiceInfo() },
                PlaybackDelegate = (trigger, tag) => log.Enqueue($"{trigger} {tag}"),
                Tag = text
            };
        }

        [Fact]
        public async Task Queued_speech_plays_in_order_one_after_another()
        {
            var log = new ConcurrentQueue<string>();
            var factory = new VoiceFactory(new Voice(log));
            using var sas = new SpeechAudioService(factory, new NoPlayers(), new TestSasThreadFactory(), new Dispatcher());

            sas.Play(Queue("one", log));
            sas.Play(Queue("two", log));
            // Once one has started, 300 ms pass with the voice still speaking; two must neither
            // start nor leave the queue.
            await WaitUntil(() => log.Contains("speak one"));
            await Task.Delay(300);
            Assert.DoesNotContain("speak two", log);
            Assert.True(sas.GetCurrentState().HasQueuedItems);

            // Finishing one lets the service end it and start two; the second Finish ends two.
            factory.Voice.Finish();
            await WaitUntil(() => log.Contains("speak two"));
            factory.Voice.Finish();
            await WaitUntil(() => log.Contains("PlaybackEnded two"));

            Assert.Equal(new[]
            {
                "speak one", "PlaybackBegan one", "PlaybackEnded one",
                "speak two", "PlaybackBegan two", "PlaybackEnded two"
            }, log.ToArray());
            // The playing state may clear after the last trigger, so it is polled rather than
            // asserted.
            await WaitUntil(() => !sas.GetCurrentState().IsCurrentlyPlaying);
        }

        [Fact]
        public async Task HaltAll_aborts_the_playing_item_and_drops_the_queued_one()
        {
            var log = new ConcurrentQueue<string>();
            var factory = new VoiceFactory(new Voice(log));
            using var sas = new SpeechAudioService(factory, new NoPlayers(), new TestSasThreadFactory(), new Dispatcher());

            sas.Play(Queue("one", log));
            sas.Play(Queue("two", log));
            await WaitUntil(() => log.Contains("PlaybackBegan one"));

            // HaltAll halts the voice and aborts one, then aborts two without it ever being
            // spoken.
            sas.HaltAll();
            await WaitUntil(() => log.Contains("PlaybackAborted two"));
            // The extra wait confirms that nothing more, such as speak two, is logged after the
            // aborts.
            await Task.Delay(300);

            Assert.Equal(new[] { "speak one", "PlaybackBegan one", "halt", "PlaybackAborted one", "PlaybackAborted two" }, log.ToArray());
            Assert.False(sas.GetCurrentState().IsCurrentlyPlaying);
        }
    }
}
