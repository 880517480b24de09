using System.Collections.Generic;

namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// Plays synthesized buffers on the sound card and raises their events as the audio plays.
    /// </summary>
    public interface ITTSPlayer
    {
        SpeechStatus SpeechStatus { get; }

        bool Paused { set; }

        /// <summary>
        /// Queues one buffer of 16-bit samples with the events that fall inside it.
        /// </summary>
        void Enqueue(short[] buffer, List<TTSEventArgs> events);

        /// <summary>
        /// Blocks until the queued audio has played or playback was stopped.
        /// </summary>
        void WaitEnd();

        void Stop();
    }
}
