using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Something a voice can speak: plain Text, and the same content as Ssml for engines that read
    /// SSML. Key identifies one utterance in the events it raises.
    /// </summary>
    public interface ISpeakable
    {
        string Text { get; }

        string Ssml { get; }

        long Key { get; }

        /// <summary>
        /// The (offset, length) of Text that an SSML mark with this name stands for.
        /// </summary>
        Tuple<int, int> GetRangeInTextForSsmlMarker(string marker);
    }
}
