using System;

namespace Briteza.Sas
{
    /// <summary>
    /// The query receives the state at the moment it runs and returns the context to apply, so the
    /// queue or mix choice can depend on what is already playing.
    /// </summary>
    public delegate PlaybackContext PlaybackQuery(PlaybackState state);
    
    public interface IPlaybackSequencer : IDisposable
    {
        string Identifier { get; }

        // Returns the current playback state
        PlaybackState GetCurrentState();

        // Play a queued token, enqueuing it or mixing it with other tokens based
        // on the configuration set in |context|.
        ISasCancellationToken Play(PlaybackQuery query);

        // Halt all play, both queued and mixed items.
        void HaltAll();
    }
}
