/*
 * Defines the player states and the callbacks a YouTube player reports to: readiness, state
 * changes, play time as an int, errors as strings and URIs to launch.
 */
using System;

namespace Snap.Core.Utilities
{
    public enum YouTubePlayerState
    {
        Unstarted,
        Ended,
        Playing,
        Paused,
        Buffering,
        Cued,
        Unknown,
    }

    public interface IYouTubePlayerDelegate
    {
        void OnYtPlayerReady();
        void OnYtPlayerStateChanged(YouTubePlayerState state);
        void OnYtPlayerPlayTimeChanged(int time);
        void OnYtPlayerError(string error);
        void OnYtPlayerLaunchUri(Uri uri);
    }
}
