using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace Briteza.Atlas.WinUI;

/// <summary>
/// Represents a video player for WinUI applications.
/// </summary>
internal class BritezaAtlasWinUIVideoPlayer : IBritezaAtlasVideoPlayer
{
    /// <summary>
    /// Invoked at the end of Dispose(true).
    /// </summary>
    private readonly Action? _disposingAction;
    
    private MediaPlayerElement? _mediaPlayerElement;
    
    private MediaPlayer? _mediaPlayer;
    
    private Canvas? _owner;
    
    /// <summary>
    /// Initializes a new instance of the BritezaAtlasWinUIVideoPlayer class.
    /// </summary>
    /// <param name="disposingAction">The action to perform when disposing the player.</param>
    public BritezaAtlasWinUIVideoPlayer(Action? disposingAction)
    {
        // The element exists from construction on. _mediaPlayer is only read from it once a Source
        // is assigned.
        _mediaPlayerElement = new MediaPlayerElement();
        _disposingAction = disposingAction;
    }
    
    /// <summary>
    /// Prepares the player for foreground usage.
    /// </summary>
    /// <param name="owner">The owner of the player.</param>
    public void PrepareForForeground(Canvas owner)
    {
        // Detach from the previous canvas first, because a XAML element can have only one parent.
        if(_owner != null)
        {
            _owner.Children.Remove(_mediaPlayerElement);
        }
        _owner = _mediaPlayerElement != null ? owner : null;
        // A null owner leaves the player detached and keeps _wasPlaying for a later call.
        if(_owner == null)
        {
            return;
        }
        _owner.Children.Add(_mediaPlayerElement);
        // Self-assignment reapplies the stored bounds, which the setter skipped while _owner was
        // null.
        VideoBounds = VideoBounds;
        // Resume only if playback was running when the player went to the background. The flag is
        // cleared so a later call does not restart playback.
        if (_wasPlaying)
        {
            Play();
            _wasPlaying = false;
        }
    }

    private bool _wasPlaying;
    
    /// <summary>
    /// Prepares the player for background usage.
    /// </summary>
    public void PrepareForBackground()
    {
        // State maps Opening and Buffering to Stopped, so a video that is still buffering at this
        // point is not resumed later.
        _wasPlaying = State == BritezaAtlasVideoPlayerState.Playing;
        if (_wasPlaying)
        {
            Pause();
        }
        // Does nothing if the player is already detached.
        _owner?.Children?.Remove(_mediaPlayerElement);
        _owner = null;
        return;
    }
    
    /// <summary>
    /// Disposes the video player.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Handlers are detached before the element is dropped, so later MediaPlayer events do not
    /// reach this instance's events.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Dispose managed objects
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Pause();
                _mediaPlayer.MediaOpened -= _mediaPlayer_MediaOpened;
                _mediaPlayer.MediaEnded -= _mediaPlayer_MediaEnded;
                _mediaPlayer.MediaFailed -= _mediaPlayer_MediaFailed;
            }
            if(_mediaPlayerElement != null)
            {
                _owner?.Children?.Remove(_mediaPlayerElement);
                _owner = null;
                _mediaPlayerElement = null;
            }
            _disposingAction?.Invoke();
        }
    }
    
    /// <summary>
    /// Occurs when the video is opened.
    /// </summary>
    public event VideoPlayerEventHandler? VideoOpened;
    
    /// <summary>
    /// Occurs when the video has completed playing.
    /// </summary>
    public event VideoPlayerEventHandler? VideoCompleted;
    
    /// <summary>
    /// Occurs when there is a failure playing the video.
    /// </summary>
    public event VideoPlayerEventHandler? VideoFailed;
    
    /// <summary>
    /// Gets a value indicating whether the player can be paused.
    /// </summary>
    public bool CanPause => _mediaPlayer?.PlaybackSession?.CanPause ?? false;
    
    /// <summary>
    /// Gets the duration of the video.
    /// </summary>
    public TimeSpan Duration => (_mediaPlayer?.PlaybackSession?.NaturalDuration) ?? TimeSpan.Zero;
    
    /// <summary>
    /// Gets a value indicating whether the player can seek.
    /// </summary>
    public bool CanSeek => _mediaPlayer?.PlaybackSession?.CanSeek ?? false;
    
    /// <summary>
    /// Gets the state of the player.
    /// </summary>
    public BritezaAtlasVideoPlayerState State
    {
        get
        {
            // Reports Stopped before any source has produced a MediaPlayer.
            if(_mediaPlayer?.PlaybackSession == null)
            {
                return BritezaAtlasVideoPlayerState.Stopped;
            }
            // Opening and Buffering are reported as Stopped, as is any unlisted state.
            switch (_mediaPlayer.PlaybackSession.PlaybackState)
            {
                case MediaPlaybackState.None:
                case MediaPlaybackState.Opening:
                case MediaPlaybackState.Buffering:
                    return BritezaAtlasVideoPlayerState.Stopped;
                case MediaPlaybackState.Playing:
                    return BritezaAtlasVideoPlayerState.Playing;
                case MediaPlaybackState.Paused:
                    return BritezaAtlasVideoPlayerState.Paused;
                default:
                    return BritezaAtlasVideoPlayerState.Stopped;
            }
        }
    }
    
    /// <summary>
    /// Gets or sets the video mute property
    /// </summary>
    public bool Mute
    {
        get => _mediaPlayer?.IsMuted ?? false;
        set
        {
            if(_mediaPlayer == null)
            {
                return;
            }
            _mediaPlayer.IsMuted = value;
        }
    }
    
    /// <summary>
    /// Gets or sets the video repeat property
    /// </summary>
    public bool Repeat
    {
        get => _mediaPlayer?.IsLoopingEnabled ?? false;
        set
        {
            if(_mediaPlayer == null)
            {
                return;
            }
            _mediaPlayer.IsLoopingEnabled = value;
        }
    }
    
    /// <summary>
    /// Gets or sets the video volume property
    /// </summary>
    public float Volume
    {
        // MediaPlayer.Volume is a double in the range 0.0 to 1.0 and is narrowed to float here.
        get => (float)(_mediaPlayer?.Volume ?? 0.0);
        set
        {
            if(_mediaPlayer == null)
            {
                return;
            }
            _mediaPlayer.Volume = value;
        }
    }
    
    /// <summary>
    /// Gets or sets the video position
    /// </summary>
    public TimeSpan Position
    {
        get => _mediaPlayer?.PlaybackSession?.Position ?? TimeSpan.Zero;
        set
        {
            // Writes are ignored without a session or seek support, instead of throwing.
            if(_mediaPlayer?.PlaybackSession == null || !CanSeek)
            {
                return;
            }
            _mediaPlayer.PlaybackSession.Position = value;
        }
    }
    
    private BritezaAtlasRect _videoBounds;
    
    /// <summary>
    /// Gets or sets the video bounds
    /// </summary>
    public BritezaAtlasRect VideoBounds
    {
        get => _videoBounds;
        set
        {
            _videoBounds = value;
            // Bounds are stored even while detached so PrepareForForeground can apply them later.
            if(_mediaPlayerElement == null || _owner == null) 
            {
                return;
            }
            _mediaPlayerElement.Width = _videoBounds.Width;
            _mediaPlayerElement.Height = _videoBounds.Height;
            Canvas.SetLeft(_mediaPlayerElement, _videoBounds.Left);
            Canvas.SetTop(_mediaPlayerElement, _videoBounds.Top);
        }
    }
    
    private IBritezaAtlasVideoSource? _source;
    
    /// <summary>
    /// Gets or sets the video source
    /// </summary>
    public IBritezaAtlasVideoSource? Source
    {
        get => _source;
        set
        {
            if(_mediaPlayerElement == null)
            {
                return;
            }
            // Old handlers are removed first, so the same MediaPlayer returned again is not
            // subscribed twice.
            if(_mediaPlayer != null)
            {
                _mediaPlayer.MediaOpened -= _mediaPlayer_MediaOpened;
                _mediaPlayer.MediaEnded -= _mediaPlayer_MediaEnded;
                _mediaPlayer.MediaFailed -= _mediaPlayer_MediaFailed;
            }
            _source = value;
            // A null source or a null VideoUri both give a null element Source.
            _mediaPlayerElement.Source = _source?.VideoUri != null ? MediaSource.CreateFromUri(_source.VideoUri) : null;
            // A null source is final: the element is dropped, so later Source, VideoBounds and
            // foreground calls do nothing. Callers learn of it through VideoFailed.
            if(_mediaPlayerElement.Source == null)
            {
                if (_owner != null)
                {
                    _owner.Children.Remove(_mediaPlayerElement);
                    _owner = null;
                }
                _mediaPlayerElement = null;
                VideoFailed?.Invoke(this, "Null source set. Disposing media player.");
                return;
            }
            // May be null, hence the check. With no player, the playback members return their
            // defaults.
            _mediaPlayer = _mediaPlayerElement.MediaPlayer;
            if(_mediaPlayer != null)
            {
                _mediaPlayer.MediaOpened += _mediaPlayer_MediaOpened;
                _mediaPlayer.MediaEnded += _mediaPlayer_MediaEnded;
                _mediaPlayer.MediaFailed += _mediaPlayer_MediaFailed;
            }
        }
    }
    
    /// <summary>
    /// Plays the video.
    /// </summary>
    public void Play()
    {
        _mediaPlayer?.Play();
    }
    
    /// <summary>
    /// Pauses the video.
    /// </summary>
    public void Pause()
    {
        _mediaPlayer?.Pause();
    }
    
    /// <summary>
    /// Stops the video.
    /// </summary>
    public void Stop()
    {
        // Stop means pause plus rewind to zero. Without seek support nothing happens, not even the
        // pause.
        if(_mediaPlayer?.PlaybackSession == null || !CanSeek)
        {
            return;
        }
        _mediaPlayer.Pause();
        _mediaPlayer.PlaybackSession.Position = TimeSpan.Zero;
    }
    
    private void _mediaPlayer_MediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
    {
        VideoFailed?.Invoke(this, args.ErrorMessage);
    }

    private void _mediaPlayer_MediaEnded(MediaPlayer sender, object args)
    {
        VideoCompleted?.Invoke(this, null);
    }

    private void _mediaPlayer_MediaOpened(MediaPlayer sender, object args)
    {
        VideoOpened?.Invoke(this, null);
    }
}
