/*
 * Runs the ElevenLabs engine against FakeElevenLabsServer and checks both what the engine returns
 * and the exact requests the server recorded. CreateEngine builds the engine through
 * ElevenLabsFactory, then uses reflection to swap the production HttpClient and the key-check
 * client for loopback clients. RaiseChanged then makes the engine apply its options to those
 * clients. Each test supplies a handler that picks a status and body from the request, so paging,
 * streamed speech, failures and 401 answers can all be staged. Speech results are gathered by a
 * FakeTtsAudioStreamer and a SpeechRecorder, and each test awaits the end event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;
using Briteza.Tts.ElevenLabs;
using Xunit;

namespace Program.Tests.Tts
{
    /// <summary>
    /// The ElevenLabs engine against a local fake of the service: the requests it sends, how it
    /// reads voices and streamed speech, the speech cache and the key check.
    /// </summary>
    public class ElevenLabsTests
    {
        /// <summary>
        /// Sent as the xi-api-key header, which the request checks below compare against.
        /// </summary>
        private const string ApiKey = "key-123";

        private sealed class OptionsProvider : IElevenLabsOptionsProvider
        {
            /// <summary>
            /// One options instance serves the whole engine lifetime. The model id set here is
            /// checked later in the speech request body.
            /// </summary>
            public ElevenLabsOptions Value { get; } = new ElevenLabsOptions { ApiKey = ApiKey, TtsModel = "eleven_multilingual_v2" };

            public event EventHandler<ElevenLabsOptions> OptionsChanged;

            /// <summary>
            /// Raising the event with the unchanged Value is enough to make the engine reapply its
            /// options.
            /// </summary>
            public void RaiseChanged() => OptionsChanged?.Invoke(this, Value);
        }

        private sealed class StreamerFactory : ITtsAudioStreamerFactory
        {
            public Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat)
            {
                // A new streamer is returned on each call, so separate speeches share no audio.
                return Task.FromResult<ITtsAudioStreamer>(new FakeTtsAudioStreamer());
            }
        }

        /// <summary>
        /// Fails to open the first playback device asked for, as for a device that is gone, and
        /// then gives one streamer for the next.
        /// </summary>
        private sealed class FailingOnceStreamerFactory : ITtsAudioStreamerFactory
        {
            private int _calls;

            /// <summary>
            /// Handed out by every call after the first, so the test can read the audio played on
            /// the working device.
            /// </summary>
            public FakeTtsAudioStreamer Streamer { get; } = new FakeTtsAudioStreamer();

            public Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat)
            {
                // Calls are counted atomically, so only the first call throws even if calls
                // overlap.
                if (Interlocked.Increment(ref _calls) == 1)
                {
                    throw new InvalidOperationException("No such playback device: " + audioDeviceId);
                }
                return Task.FromResult<ITtsAudioStreamer>(Streamer);
            }
        }

        /// <summary>
        /// Builds the engine the way the program does and points its service connections at the
        /// fake server: the per-environment client (whose headers the engine sets itself when the
        /// options change) and the key-check client.
        /// </summary>
        internal static LifetimeContext<IElevenLabsEngine> CreateEngine(FakeElevenLabsServer server, ITtsAudioStreamerFactory streamers = null)
        {
            var options = new OptionsProvider();
            var lifetime = ElevenLabsFactory.CreateEngine(() => streamers ?? new StreamerFactory(), () => options);
            // These are reflection lookups on private names. If _client, _httpClients or
            // _validationHttpClient is renamed, GetField returns null and the lookup fails here.
            var client = Field(lifetime.Value, "_client");
            var httpClients = (Dictionary<ElevenLabsEnvironment, HttpClient>)Field(client, "_httpClients");
            // Only the Production entry is swapped. Its base address still names the real host,
            // and the loopback client sends the request to the fake server while keeping the path
            // and query.
            httpClients[ElevenLabsEnvironment.Production] = server.CreateClient(new Uri("https://api.elevenlabs.io/"));
            client.GetType().GetField("_validationHttpClient", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(client, server.CreateClient());
            options.RaiseChanged();
            return lifetime;
        }

        private static object Field(object instance, string name)
        {
            return instance.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instance);
        }

        internal static string Voice(string id, string category, string gender, string age, string locale)
        {
            // Shapes one voice as service JSON: labels carry gender and age, and
            // verified_languages carries the locale that the engine reports as Language.
            return JsonSerializer.Serialize(new
            {
                voice_id = id,
                name = "Voice " + id,
                category,
                labels = new Dictionary<string, string> { ["gender"] = gender, ["age"] = age },
                verified_languages = new[] { new { language = "en", locale } }
            });
        }

        [Fact]
        public async Task Voices_are_read_page_by_page_and_mapped()
        {
            // Page 1 sets has_more and gives token p2. Any request carrying that token receives
            // page 2, which ends the list.
            using var server = new FakeElevenLabsServer((request, body) =>
                request.Url.Query.Contains("next_page_token=p2")
                    ? (200, "{\"voices\":[" + Voice("v2", "cloned", "MALE", "young", "en-GB") + "],\"has_more\":false}")
                    : (200, "{\"voices\":[" + Voice("v1", "premade", "female", "old", "en-US") + "],\"has_more\":true,\"next_page_token\":\"p2\"}"));
            using var lifetime = CreateEngine(server);

            var voices = await lifetime.Value.GetVoicesAsync(CancellationToken.None);

            // The mapping seen here: lowercase female and uppercase MALE both map, old becomes
            // Senior and young becomes Adult, and the cloned voice gains NoTtsDownload on top of
            // Standard.
            Assert.Equal(new[]
            {
                ("v1", "Voice v1", "en-US", VoiceGender.Female, VoiceAge.Senior, VoiceTraits.Standard),
                ("v2", "Voice v2", "en-GB", VoiceGender.Male, VoiceAge.Adult, VoiceTraits.Standard | VoiceTraits.NoTtsDownload)
            }, voices.Select(v => (v.Key, v.DisplayName, v.Language, v.Gender, v.Age, v.Traits)).ToArray());
            Assert.All(voices, v => Assert.Equal(lifetime.Value.Info.Uid, v.EngineUid));
            // Both requests use page size 25 with no total count, and the second adds the token
            // from page 1. Both send the key.
            Assert.Equal(new[]
            {
                ("/v2/voices?include_total_count=false&page_size=25", ApiKey),
                ("/v2/voices?include_total_count=false&page_size=25&next_page_token=p2", ApiKey)
            }, server.Requests.Select(r => (r.pathAndQuery, r.apiKey)).ToArray());
        }

        [Fact]
        public async Task A_failed_voice_page_gives_no_voices_rather_than_a_partial_list()
        {
            // The first page succeeds and promises more; the second page fails with 500.
            using var server = new FakeElevenLabsServer((request, body) =>
                request.Url.Query.Contains("next_page_token=p2")
                    ? (500, "")
                    : (200, "{\"voices\":[" + Voice("v1", "premade", "female", "old", "en-US") + "],\"has_more\":true,\"next_page_token\":\"p2\"}"));
            using var lifetime = CreateEngine(server);

            // Voice v1 from page 1 is not returned, because one failed page empties the whole
            // result.
            Assert.Empty(await lifetime.Value.GetVoicesAsync(CancellationToken.None));
        }

        [Fact]
        public async Task Speech_streams_audio_and_words_and_repeats_come_from_the_cache()
        {
            // Two streamed chunks, each with base64 audio and per-character timings. Together
            // their characters spell "Hi you".
            var line1 = JsonSerializer.Serialize(new
            {
                audio_base64 = Convert.ToBase64String(new byte[] { 1, 2, 3 }),
                alignment = new { characters = new[] { "H", "i", " ", "y" }, character_start_times_seconds = new[] { 0.0, 0.1, 0.2, 0.3 }, character_end_times_seconds = new[] { 0.1, 0.2, 0.3, 0.4 } }
            });
            var line2 = JsonSerializer.Serialize(new
            {
                audio_base64 = Convert.ToBase64String(new byte[] { 4, 5 }),
                alignment = new { characters = new[] { "o", "u" }, character_start_times_seconds = new[] { 0.4, 0.5 }, character_end_times_seconds = new[] { 0.5, 0.6 } }
            });
            // The chunks are separated by newlines with a blank line between them, so the reader
            // has to pass over empty lines.
            using var server = new FakeElevenLabsServer((request, body) => (200, line1 + "\n\n" + line2 + "\n"));
            using var lifetime = CreateEngine(server);
            using var voice = lifetime.Value.FactoryVoice(new TtsVoiceInfo { Key = "voice-1", Language = "en-US", EngineUid = lifetime.Value.Info.Uid });

            async Task<(FakeTtsAudioStreamer streamer, SpeechRecorder recorder)> SpeakAsync()
            {
                var streamer = new FakeTtsAudioStreamer();
                var recorder = new SpeechRecorder();
                // The text contains two spaces; the request body below shows it is sent as "Hi
                // you".
                voice.Speak(new SpeakableText("Hi  you", "en-US", 1), streamer, recorder.OnSpeech, null);
                await recorder.WaitForEndAsync();
                return (streamer, recorder);
            }

            var first = await SpeakAsync();
            // The same voice and text are spoken again. This time the speech comes from the cache,
            // so the server sees only one request.
            var second = await SpeakAsync();

            foreach (var (streamer, recorder) in new[] { first, second })
            {
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, streamer.Audio);
                // Word offsets index the sent text "Hi you": "you" starts at 3 there, not at 4 as
                // in the two-space input.
                Assert.Equal(new[]
                {
                    (ReadTextTrigger.Start, 0, 0),
                    (ReadTextTrigger.Word, 0, 2),
                    (ReadTextTrigger.Word, 3, 3),
                    (ReadTextTrigger.End, 0, 0)
                }, recorder.Events.Select(e => (e.Trigger, e.TextOffset, e.TextLength)).ToArray());
            }
            var request = Assert.Single(server.Requests);
            Assert.Equal("/v1/text-to-speech/voice-1/stream/with-timestamps?output_format=pcm_16000", request.pathAndQuery);
            Assert.Equal(ApiKey, request.apiKey);
            using var json = JsonDocument.Parse(request.body);
            Assert.Equal("Hi you", json.RootElement.GetProperty("text").GetString());
            // The language code is cut from en-US down to en.
            Assert.Equal("en", json.RootElement.GetProperty("language_code").GetString());
            Assert.Equal("eleven_multilingual_v2", json.RootElement.GetProperty("model_id").GetString());
        }

        [Fact]
        public async Task Speech_failing_at_the_service_reports_the_error_and_still_ends()
        {
            // Every request fails with 500.
            using var server = new FakeElevenLabsServer((request, body) => (500, ""));
            using var lifetime = CreateEngine(server);
            using var voice = lifetime.Value.FactoryVoice(new TtsVoiceInfo { Key = "voice-1", Language = "en", EngineUid = lifetime.Value.Info.Uid });
            Exception error = null;
            voice.SpeechError += (sender, e) => error = e;
            var recorder = new SpeechRecorder();

            voice.Speak(new SpeakableText("Hello", "en", 1), new FakeTtsAudioStreamer(), recorder.OnSpeech, null);
            await recorder.WaitForEndAsync();

            Assert.IsType<HttpRequestException>(error);
            // There is no Start event: a failed request reports Interrupted and then End, so
            // anything waiting for the end still finishes.
            Assert.Equal(new[] { ReadTextTrigger.Interrupted, ReadTextTrigger.End }, recorder.Events.Select(e => e.Trigger).ToArray());
        }

        [Fact]
        public async Task A_voice_speaks_again_after_its_playback_device_failed_to_open()
        {
            var line = JsonSerializer.Serialize(new { audio_base64 = Convert.ToBase64String(new byte[] { 1, 2, 3 }) });
            using var server = new FakeElevenLabsServer((request, body) => (200, line + "\n"));
            var streamers = new FailingOnceStreamerFactory();
            using var lifetime = CreateEngine(server, streamers);
            using var voice = lifetime.Value.FactoryVoice(new TtsVoiceInfo { Key = "voice-1", Language = "en", EngineUid = lifetime.Value.Info.Uid });
            var recorder = new SpeechRecorder();

            // The first speech asks for the unplugged device, whose streamer fails to open. Its
            // own recorder is never awaited.
            voice.Speak(new SpeakableText("Hello", "en", 1), "unplugged", new SpeechRecorder().OnSpeech, null);
            voice.Speak(new SpeakableText("Hello", "en", 1), "speakers", recorder.OnSpeech, null);
            await recorder.WaitForEndAsync();

            // The second speech, on another device, still plays, so one failed open does not block
            // later speech.
            Assert.Equal(new byte[] { 1, 2, 3 }, streamers.Streamer.Audio);
        }

        [Fact]
        public async Task Key_check_drops_only_the_scopes_answered_401()
        {
            // Only the voices endpoint answers 401.
            using var server = new FakeElevenLabsServer((request, body) => (request.Url.AbsolutePath == "/v2/voices" ? 401 : 200, "{}"));
            using var lifetime = CreateEngine(server);

            var scopes = await lifetime.Value.ValidateApiKeyAsync();

            // The voices scope is dropped and the other two are kept.
            Assert.Equal(ElevenLabsApiScopes.User | ElevenLabsApiScopes.TextToSpeech, scopes);
            // Three probe requests are sent in this order; the text-to-speech probe uses a fixed
            // voice id.
            Assert.Equal(new[]
            {
                "/v1/user",
                "/v2/voices",
                "/v1/text-to-speech/JBFqnCBsd6RMkjVDRZzb?output_format=pcm_16000"
            }, server.Requests.Select(r => r.pathAndQuery).ToArray());
        }
    }
}
