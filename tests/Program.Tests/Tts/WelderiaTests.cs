/*
 * Tests the Welderia engine against a scripted SDK. Two voice folders, one read-only and one user,
 * list overlapping voice ids, and every loaded voice synthesises the same two audio chunks with
 * one word marker each. From these the tests check that listing merges the folders, that speaking
 * forwards each chunk to the streamer and turns sample-indexed markers into word events, and that
 * removability follows the folder a voice lives in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;
using Briteza.Tts.Welderia;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Program.Tests.Tts
{
    /// <summary>
    /// The Welderia engine over an SDK double: listing voices from its folders, speaking with word
    /// markers placed by sample position, and which voices may be removed.
    /// </summary>
    public class WelderiaTests
    {
        private const string ReadOnlyFolder = "/voices/shipped";
        private const string UserFolder = "/voices/user";

        private sealed class Paths : ITtsVoicePathProvider
        {
            public IEnumerable<VoicePath> GetVoicePaths()
            {
                // The read-only folder comes first, so its voices lead the list.
                yield return new VoicePath(ReadOnlyFolder, VoicePathType.ReadOnly);
                yield return new VoicePath(UserFolder, VoicePathType.User);
            }
        }

        private sealed class Streamers : ITtsAudioStreamerFactory
        {
            public Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat)
            {
                // Gives a new streamer per request; the speaking test passes in its own streamer
                // instead.
                return Task.FromResult<ITtsAudioStreamer>(new FakeTtsAudioStreamer());
            }
        }

        /// <summary>
        /// Speaks two chunks at 1000 samples a second; the second word starts at sample 500.
        /// </summary>
        private sealed class SdkVoice : IWelderiaSdkVoice
        {
            private readonly Queue<(byte[], IReadOnlyList<(int, int, int)>)> _chunks = new Queue<(byte[], IReadOnlyList<(int, int, int)>)>();

            /// <summary>
            /// Mono, 1000 samples a second, 16-bit PCM, so sample 500 is half a second into the
            /// speech.
            /// </summary>
            public ITtsAudioFormat AudioFormat { get; } = new TtsAudioFormat(1, 1000, 16, TtsAudioEncoding.Pcm);

            public bool Synthesize(string text, float speed, float pitch, float volume, CancellationToken cancellationToken)
            {
                // Each marker is (sample index, text offset, text length): Hello at offset 0 and
                // world at offset 6 in Hello world, five characters each.
                _chunks.Enqueue((new byte[] { 1, 2 }, new[] { (0, 0, 5) }));
                _chunks.Enqueue((new byte[] { 3, 4 }, new[] { (500, 6, 5) }));
                return true;
            }

            /// <summary>
            /// Returns the chunks in order, and false once both have been taken.
            /// </summary>
            public bool TryGetAudioData(out byte[] data, out IReadOnlyList<(int sampleIndex, int textOffset, int textLength)> markers)
            {
                data = null;
                markers = null;
                if (_chunks.Count == 0)
                {
                    return false;
                }
                (data, markers) = _chunks.Dequeue();
                return true;
            }

            public void Dispose()
            {
            }
        }

        private sealed class Sdk : IWelderiaSdkMethods
        {
            public string Version => "1.0";

            public void Initialize(uint userId, uint password, string license)
            {
            }

            public IEnumerable<string> EnumerateVoices(string directory)
            {
                // ben is in both folders, so de-duplication is exercised; cleo is only in the user
                // folder.
                return directory == ReadOnlyFolder ? new[] { "anna", "ben" } : new[] { "ben", "cleo" };
            }

            public string GetVoiceLanguage(string uid) => "en-US";

            /// <summary>
            /// Upper-casing shows that the display name comes from here: anna is listed as ANNA.
            /// </summary>
            public string GetVoiceFriendlyName(string uid) => uid.ToUpperInvariant();

            public string GetVoiceVersion(string uid) => "2";

            public string GetVoicePreviewText(string uid) => "Hello";

            /// <summary>
            /// Places cleo's data under the user folder and every other voice under the read-only
            /// one, for example /voices/shipped/anna/anna.dat.
            /// </summary>
            public string GetVoiceDataLocation(string uid) => Path.Combine(uid == "cleo" ? UserFolder : ReadOnlyFolder, uid, uid + ".dat");

            public VoiceGender GetVoiceGender(string uid) => VoiceGender.Female;

            public VoiceAge GetVoiceAge(string uid) => VoiceAge.Adult;

            public VoiceQuality GetVoiceQuality(string uid) => VoiceQuality.High;

            /// <summary>
            /// Each load gets a fresh voice with an empty chunk queue.
            /// </summary>
            public IWelderiaSdkVoice LoadVoice(string uid) => new SdkVoice();
        }

        private static WelderiaEngine CreateEngine()
        {
            // A default license and the null logger are enough for the SDK double, whose
            // Initialize does nothing.
            return new WelderiaEngine(NullLogger.Instance, new WelderiaLicense(), new Paths(), new Streamers(), new Sdk());
        }

        [Fact]
        public async Task Speaking_streams_the_audio_and_reports_each_marked_word()
        {
            var engine = CreateEngine();
            var voices = await engine.GetVoicesAsync(CancellationToken.None);
            // The first listed voice, anna.
            using var voice = engine.FactoryVoice(voices.First());
            var streamer = new FakeTtsAudioStreamer();
            var recorder = new SpeechRecorder();

            voice.Speak(new SpeakableText("Hello world", "en-US", 1), streamer, recorder.OnSpeech, null);
            await recorder.WaitForEndAsync();

            // The streamer receives the bytes of both chunks in order.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, streamer.Audio);
            var events = recorder.Events;
            Assert.Contains(events, e => e.Trigger == ReadTextTrigger.Start);
            // The second marker's sample index of 500 does not change its reported text range of
            // (6, 5).
            Assert.Equal(new[] { (0, 5), (6, 5) }, events.Where(e => e.Trigger == ReadTextTrigger.Word).Select(e => (e.TextOffset, e.TextLength)).ToArray());
            Assert.Equal(ReadTextTrigger.End, events.Last().Trigger);
            // Speaking has stopped once End has been reported.
            Assert.False(voice.IsSpeaking);
        }

        [Fact]
        public async Task Voices_are_listed_once_each_in_folder_order_for_this_engine_only()
        {
            var engine = CreateEngine();

            var voices = await engine.GetVoicesAsync(CancellationToken.None);

            // ben appears once, at its read-only position.
            Assert.Equal(new[] { "anna", "ben", "cleo" }, voices.Select(v => v.Key).ToArray());
            Assert.Equal("ANNA", voices[0].DisplayName);
            Assert.All(voices, v => Assert.Equal(engine.Info.Uid, v.EngineUid));
            // A voice whose EngineUid names another engine is refused with null, even though its
            // key exists.
            Assert.Null(engine.FactoryVoice(new TtsVoiceInfo { Key = "anna", EngineUid = "another-engine" }));
        }

        [Theory]
        [InlineData("cleo", true)]
        [InlineData("anna", false)]
        public void Only_voices_in_the_user_folder_can_be_removed(string key, bool removable)
        {
            var engine = CreateEngine();

            // cleo is listed from, and stored under, the user folder; anna only under the
            // read-only one.
            Assert.Equal(removable, engine.CanUninstallVoice(new TtsVoiceInfo { Key = key, EngineUid = engine.Info.Uid }));
        }
    }
}
