using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// The playback controls shown over a video in Use mode. They show whether they are visible,
    /// whether the video plays and the player's last status; every change redraws the video.
    /// </summary>
    public class VideoPlayerControls
    {
        private Video _video;

        public VideoPlayerControls(Video video)
        {
            _video = video;
        }

        public bool Visible { get; private set; }

        public bool IsPlaying { get; private set; }

        /// <summary>
        /// The status read at the last UpdateUiStatus; null while the video has no player.
        /// </summary>
        public IPlayerStatus Status { get; private set; }

        public void ShowControls()
        {
            Visible = true;
            _video?.Invalidate();
        }

        public void HideControls()
        {
            Visible = false;
            _video?.Invalidate();
        }

        /// <summary>
        /// Reads the player's status again.
        /// </summary>
        public void UpdateUiStatus()
        {
            Status = _video?.GetPlayerStatus();
            if (Status != null)
                IsPlaying = Status.PlayerState == PlayerState.Playing;
            _video?.Invalidate();
        }

        /// <summary>
        /// Playback was started other than through the controls.
        /// </summary>
        public void OnExternalPlay()
        {
            IsPlaying = true;
            _video?.Invalidate();
        }

        /// <summary>
        /// Playback was stopped other than through the controls.
        /// </summary>
        public void OnExternalStop()
        {
            IsPlaying = false;
            _video?.Invalidate();
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
                _video = null;
        }
    }
}
