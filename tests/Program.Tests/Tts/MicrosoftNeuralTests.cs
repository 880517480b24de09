/*
 * Checks the neural engine's text handling end to end and in parts. A phrase containing
 * XML-special characters must report its words at offsets in the original text, and the SSML
 * builder must escape the text and say where it starts. The unescaper and offset calculator must
 * treat each known entity as one character, and the voice-name parser must split out the locale
 * and display name. The nested doubles give the engine one user voice folder and one shared fake
 * streamer, so the test can await the end of playback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Tts;
using Briteza.Tts.MicrosoftNeural;
using Briteza.Tts.MicrosoftNeural.Internal;
using Xunit;

namespace Program.Tests.Tts
{
    /// <summary>
    /// The Microsoft neural engine: SSML building and escaping, mapping word offsets in the escaped
    /// SSML back to the spoken text, and reading locale and name from the voice name.
    /// </summary>
    public class MicrosoftNeuralTests
    {
        /// <summary>
        /// Yields a single user-type voice folder for the engine factory.
        /// </summary>
        private sealed class PathProvider : IMicrosoftNeuralVoicePathProvider
        {
            public IEnumerable<VoicePath> GetVoicePaths()
            {
                yield return new VoicePath("/tmp/tts-voices", VoicePathType.User);
            }
        }

        private sealed class StreamerFactory : ITtsAudioStreamerFactory
        {
            /// <summary>
            /// One streamer is created up front and handed out on every request, so the test can
            /// await its Finished task after speaking.
            /// </summary>
            public FakeTtsAudioStreamer Streamer { get; } = new FakeTtsAudioStreamer();

            public Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat)
            {
                return Task.FromResult<ITtsAudioStreamer>(Streamer);
            }
        }

        [Fact]
        public async Task Speaking_reports_words_at_their_offsets_in_the_text()
        {
            var factory = new StreamerFactory();
            // The engine factory takes creator delegates for its path provider and streamer
            // factory; the result is disposed with the test, and its Value is the engine.
            using var lifetime = MicrosoftNeuralFactory.CreateEngine(() => new PathProvider(), () => factory);
            using var voice = lifetime.Value.FactoryVoice(new TtsVoiceInfo
            {
                Key = "Microsoft Server Speech Text to Speech Voice (en-US, AriaNeural)",
                Language = "en-US"
            });
            var recorder = new SpeechRecorder();

            // The text escapes to a&amp;b &lt;c&gt;, so the second word starts at offset 8 of the
            // escaped text but must be reported at 4, where <c> starts in the original; the
            // lengths are likewise 3, not 7 or 9.
            voice.Speak(new SpeakableText("a&b <c>", "en-US", 1), (string)null, recorder.OnSpeech, null);
            await recorder.WaitForEndAsync();

            var events = recorder.Events.Select(e => (e.Trigger, e.TextOffset, e.TextLength)).ToArray();
            Assert.Equal(new[]
            {
                (ReadTextTrigger.Start, 0, 0),
                (ReadTextTrigger.Word, 0, 3),
                (ReadTextTrigger.Word, 4, 3),
                (ReadTextTrigger.End, 0, 0)
            }, events);
            // Speech is only complete once the shared streamer has finished with status Ended.
            Assert.Equal(TtsAudioStreamStatus.Ended, await factory.Streamer.Finished.Task);
        }

        [Fact]
        public void Ssml_escapes_the_text_and_reports_where_it_starts()
        {
            var info = new TtsVoiceInfo { Key = "voice-key", Language = "en-GB" };

            // The third argument comes out as pitch (+25%) and the fourth as rate (-10%), each
            // fraction written as a signed percentage.
            var ssml = SsmlHelper.GetSpeechSsml("Tom & \"Jerry's\" <toys>", info, 0.25f, -0.1f, out var textStart);

            Assert.Equal("<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"en-GB\">" +
                         "<voice name=\"voice-key\"><prosody rate=\"-10%\" pitch=\"+25%\">" +
                         "Tom &amp; &quot;Jerry&apos;s&quot; &lt;toys&gt;</prosody></voice></speak>", ssml);
            // textStart indexes the SSML string at the first character of the escaped text, just
            // after the opening prosody tag.
            Assert.StartsWith("Tom &amp;", ssml.Substring(textStart));
            // Empty text yields an empty string, not an empty speak element.
            Assert.Equal(string.Empty, SsmlHelper.GetSpeechSsml("", info, 0, 0, out _));
        }

        [Theory]
        [InlineData("a&amp;amp;lt;b", "a&amp;lt;b")]
        [InlineData("&lt;&gt;&quot;&apos;&amp;", "<>\"'&")]
        [InlineData("R&D &x; &", "R&D &x; &")]
        public void Unescape_decodes_each_entity_once(string escaped, string expected)
        {
            // Each entity is decoded once: in the first case &amp; becomes & and the following
            // amp;lt; stays as text, giving a&amp;lt;b; unknown entities such as &x; and bare
            // ampersands pass through unchanged.
            Assert.Equal(expected, SsmlHelper.Unescape(escaped));
        }

        [Fact]
        public void Offsets_count_each_entity_as_one_character_as_they_advance()
        {
            // Escaped text x&lt;y &amp;z &q; w has 19 characters; its unescaped form x<y &z &q; w
            // has 12.
            var calculator = new SsmlEscapeOffsetCalculator("x&lt;y &amp;z &q; w");

            Assert.Equal(0, calculator.CalculateUnescapedOffset(0));
            // Escaped offset 5 is y, after the four-character &lt; has collapsed to one, so 5 - 3
            // = 2.
            Assert.Equal(2, calculator.CalculateUnescapedOffset(5));
            Assert.Equal(4, calculator.CalculateUnescapedOffset(7));
            // &q; is not a known entity and keeps all three characters, so only &lt; and &amp;
            // shrink: 14 - 3 - 4 = 7.
            Assert.Equal(7, calculator.CalculateUnescapedOffset(14));
            // The end of the escaped text maps to the end of the unescaped one, 19 - 7 = 12; the
            // queries here are made in rising order.
            Assert.Equal(12, calculator.CalculateUnescapedOffset(19));
        }

        [Theory]
        [InlineData("Microsoft Server Speech Text to Speech Voice (en-US, AriaNeural)", "Aria", "en-US")]
        [InlineData("Microsoft Server Speech Text to Speech Voice (zh-Hant-TW, HsiaoChenNeural)", "HsiaoChen", "zh-Hant-TW")]
        [InlineData("Microsoft Voice (en-US, Aria)", "", "")]
        [InlineData("Aria", "", "")]
        public void Voice_name_gives_display_name_and_locale(string voiceName, string name, string locale)
        {
            // Parse returns (display name, locale) and drops the trailing Neural from the name;
            // names without a Neural-suffixed name in parentheses give two empty strings.
            Assert.Equal((name, locale), MicrosoftNeuralVoiceNameParser.Parse(voiceName));
        }
    }
}
