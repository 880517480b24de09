/*
 * Drives SoundManager.ProcessAndSpeakText with a speech service that speaks synchronously. The
 * service records each text and reports Start, one word event for each word start, and End. The
 * test checks that the markup is reduced to the plain text that gets spoken, and that each word
 * event comes back to the bookmark callback as a numbered Mark. It waits on a
 * TaskCompletionSource, which the completion callback sets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteza.Tts;
using PelteMex.Core;
using PelteMex.Rubicon.Media;
using PelteMex.Rubicon.TTS;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// The engine's sound manager: marked-up text is made into a prompt, and the prompt's text is
    /// what the text-to-speech service is given, with its word bookmarks reported as the words are
    /// spoken.
    /// </summary>
    public class SoundManagerTests
    {
        /// <summary>
        /// Speaks at once: Start, a Word event at the start of each word, End.
        /// </summary>
        private sealed class Speaker : ITextToSpeechService
        {
            /// <summary>
            /// Each text handed to Speak is stored, in call order.
            /// </summary>
            public readonly List<string> Spoken = new List<string>();

            public void Speak(string text, TextToSpeechCallback callback)
            {
                Spoken.Add(text);
                callback(text, ReadTextEvent.Start, null);
                for (int i = 0; i < text.Length; i++)
                {
                    // A word starts at a letter at index 0 or right after a space. In "Hello Tom
                    // and you." that gives indexes 0, 6, 10 and 14, so there are four word events;
                    // the final "." follows a letter, so it is not a word start.
                    if (char.IsLetter(text[i]) && (i == 0 || text[i - 1] == ' '))
                        callback(text, ReadTextEvent.WordEvent(i, 1), null);
                }
                callback(text, ReadTextEvent.End, null);
            }

            /// <summary>
            /// Audio cues take the same path as ordinary speech.
            /// </summary>
            public void SpeakAudioCue(string text, TextToSpeechCallback callback) => Speak(text, callback);
            public void Halt() { }
            public void Pause() { }
            public void Resume() { }
            public string TextToSpeechVoice { get; set; }
            public int TextToSpeechRate { get; set; }
            public int TextToSpeechVolume { get; set; }
            public string AudioCueVoice { get; set; }
            public int AudioCueRate { get; set; }
            public int AudioCueVolume { get; set; }
        }

        [Fact]
        public async Task ProcessAndSpeakText_SpeaksTheTextOfTheMarkupAndReportsABookmarkForEachWord()
        {
            var speaker = new Speaker();
            var manager = new SoundManager(null, null, null, speaker);
            var events = new List<TTSBookmarkCallbackType>();
            var marks = new List<string>();
            var bookmarkInfo = new TTSBookmarkInfo
            {
                Callback = (type, bookmark, info) =>
                {
                    events.Add(type);
                    if (type == TTSBookmarkCallbackType.Mark) marks.Add(bookmark);
                }
            };
            // The completion callback sets this task, so the wait works whether speaking finishes
            // on this thread or on another.
            var finished = new TaskCompletionSource<bool>();

            // The expected spoken text shows the silence and slotvalue tags dropped and the slot's
            // value kept. It also shows the newline turned into a space and the space before the
            // period removed.
            manager.ProcessAndSpeakText(null, "Hello {silence 300}{slotvalue}Tom{/slotvalue} and\nyou .", true,
                bookmarkInfo, () => finished.TrySetResult(true));

            // Task.WhenAny returns the delay task after 5 seconds, so a missing completion fails
            // Assert.Same instead of hanging the run.
            Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(5000)));
            Assert.Equal(new[] { "Hello Tom and you." }, speaker.Spoken);
            Assert.Equal(new[]
            {
                TTSBookmarkCallbackType.Start,
                TTSBookmarkCallbackType.Mark, TTSBookmarkCallbackType.Mark, TTSBookmarkCallbackType.Mark, TTSBookmarkCallbackType.Mark,
                TTSBookmarkCallbackType.End
            }, events);
            // The numbering goes on across the markup tags.
            Assert.Equal(new[] { "highlight#0", "highlight#1", "highlight#2", "highlight#3" }, marks);
        }
    }
}
