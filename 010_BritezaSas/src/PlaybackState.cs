using System.Collections.Generic;

namespace Briteza.Sas
{
    public class PlaybackState
    {
        // |IsCurrentlyPlaying| indicates that the sequencer is currently playing back.
        public bool IsCurrentlyPlaying { get; }

        // |HasQueuedItems| indicates if there are items currently enqueued for future
        // playback.
        public bool HasQueuedItems { get; }

        // |HasMixedItems| indicates if there are items currently being played back via
        // mixing.
        public bool HasMixedItems { get; }

        // |PlayingTokens| is the set of all tokens currently being played back.
        public IReadOnlyList<ISasToken> PlayingTokens { get; }

        internal PlaybackState(bool isPlaying, bool hasQueue, bool hasMixed, IReadOnlyList<ISasToken> tokens)
        {
            IsCurrentlyPlaying = isPlaying;
            HasQueuedItems = hasQueue;
            HasMixedItems = hasMixed;
            // A null token list becomes an empty one, so PlayingTokens is never null. The three
            // flags are stored as given and not checked against each other.
            PlayingTokens = tokens ?? new List<ISasToken>();
        }
    }
}
