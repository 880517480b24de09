/*
 * Checks that a voice's string form round-trips through the string constructor, and which
 * candidate the manager's best-match search picks for a voice that is not installed: by region,
 * then by display name within the language, and null when no candidate shares the language.
 */
using System.Linq;
using Briteza.Tts;
using Xunit;

namespace Program.Tests.Tts
{
    /// <summary>
    /// How a stored voice is read back, and which installed voice stands in for a requested one.
    /// </summary>
    public class VoiceSelectionTests
    {
        [Fact]
        public void A_stored_voice_line_reads_back_as_the_same_voice()
        {
            var voice = new TtsVoiceInfo
            {
                EngineUid = "engine-1", Key = "key-1", DisplayName = "Ava | Child", Language = "en-US",
                Gender = VoiceGender.Female, Age = VoiceAge.Child, Quality = VoiceQuality.Premium, Version = "3.1"
            };

            // ToString yields the stored line and the string constructor parses it back, here with
            // a | inside the display name.
            var read = new TtsVoiceInfo(voice.ToString());

            Assert.Equal((voice.EngineUid, voice.Key, voice.DisplayName, voice.Language, voice.Gender, voice.Age, voice.Quality, voice.Version),
                (read.EngineUid, read.Key, read.DisplayName, read.Language, read.Gender, read.Age, read.Quality, read.Version));
            Assert.True(read.IsEquivalent(voice));
            // A line whose values are not recognised leaves Gender at Unknown rather than failing.
            Assert.Equal(VoiceGender.Unknown, new TtsVoiceInfo("e|en|Robot|Ancient").Gender);
        }

        [Theory]
        [InlineData("en_us", "same-name")]
        [InlineData("en-GB", "same-engine-gender")]
        [InlineData("en-AU", "same-name")]
        [InlineData("fr-FR", null)]
        public void The_closest_voice_of_the_requested_language_is_chosen(string language, string expectedKey)
        {
            // The key gone is not among the candidates, so a substitute must be picked.
            var requested = new TtsVoiceInfo { EngineUid = "e1", Key = "gone", DisplayName = "Ava", Language = language, Gender = VoiceGender.Female };
            var candidates = new[]
            {
                new TtsVoiceInfo { EngineUid = "e2", Key = "other-gender", DisplayName = "Tom", Language = "en-US", Gender = VoiceGender.Male },
                new TtsVoiceInfo { EngineUid = "e1", Key = "same-engine-gender", DisplayName = "Zoe", Language = "en-GB", Gender = VoiceGender.Female },
                new TtsVoiceInfo { EngineUid = "e2", Key = "same-name", DisplayName = "Ava", Language = "EN_US", Gender = VoiceGender.Male },
            };

            // en_us picks the EN_US Ava even though it is male; en-GB picks the only en-GB voice;
            // en-AU, with no voice of that region, falls back to an English voice and prefers the
            // matching name Ava over engine and gender; fr-FR has no candidate and gives null.
            Assert.Equal(expectedKey, new TtsMngr().FindBestMatchingVoice(requested, candidates)?.Key);
        }
    }
}
