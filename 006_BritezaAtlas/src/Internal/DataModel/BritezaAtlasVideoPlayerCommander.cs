/*
 * Adapts an IBritezaAtlasVideoPlayer to the IVideoPlayerCommander contract for one video atom.
 * Setup stores the shared player and notification services in static fields. Each constructor then
 * asks the player service for a player keyed by the atom's UniqueId and subscribes to its opened,
 * completed and failed events. Preload exports the atom's media stream to a temp file and gives
 * the player a source that points at that file. Commands forward to the player and return false
 * once the player is null. Positions and durations are reported in 100-nanosecond ticks, and
 * volume as a 0 to 100 percentage.
 */
using System;
using PelteMex.AppManager;
using PelteMex.Core;
using ProjectSys;
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasVideoPlayerCommander : IVideoPlayerCommander
	{
		/// <summary>
		/// 15000 milliseconds; JumpForward and JumpReverse add this to or subtract it from
		/// Position.TotalMilliseconds.
		/// </summary>
		private const int _jumpAmountInMs = 15 * 1000;

		/// <summary>
		/// Static, so every commander shares the services given to Setup.
		/// </summary>
		private static IBritezaAtlasVideoPlayerService _videoPlayerService;
		private static IBritezaAtlasNotificationService _notificationService;

		private readonly IMainWindowHost _mainWindowHost;
		private IBritezaAtlasVideoPlayer _videoPlayer;

		/// <summary>
		/// Setup must run before this constructor, because the player comes from the static
		/// _videoPlayerService. A Video atom with PlayOnLoad set is preloaded at once with its
		/// MediaFileUri and RepeatVideo values.
		/// </summary>
		public BritezaAtlasVideoPlayerCommander(IMainWindowHost mainWindowHost, PelteMex.Atom.Atom atomOwner)
		{
			_mainWindowHost = mainWindowHost;
			AtomOwner = atomOwner;

			_videoPlayer = _videoPlayerService?.Factory(atomOwner.UniqueId);
			_videoPlayer.VideoOpened += VideoPlayerVideoOpened;
			_videoPlayer.VideoCompleted += VideoPlayerVideoCompleted;
			_videoPlayer.VideoFailed += VideoPlayerVideoFailed;

			if (atomOwner is PelteMex.Atom.Video v && v.PlayOnLoad)
			{
				Preload(v.MediaFileUri, v.RepeatVideo);
			}
		}
		
		/// <summary>
		/// Replaces the shared services for all later commanders. Instances already built keep
		/// their player, but the failure handler reads _notificationService on each call.
		/// </summary>
		public static void Setup(IBritezaAtlasVideoPlayerService videoPlayerService, IBritezaAtlasNotificationService notificationService)
		{
			_videoPlayerService = videoPlayerService;
			_notificationService = notificationService;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Unsubscribes before disposing, so the player raises no events into this object after
		/// that point. Setting the field to null makes later commands return false or defaults, and
		/// a second Dispose does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && _videoPlayer != null)
			{
				_videoPlayer.VideoOpened -= VideoPlayerVideoOpened;
				_videoPlayer.VideoCompleted -= VideoPlayerVideoCompleted;
				_videoPlayer.VideoFailed -= VideoPlayerVideoFailed;

				_videoPlayer.Dispose();
				_videoPlayer = null;
			}
		}

		#region IVideoPlayerCommander

		public event MediaPlayerEventHandler ItemLoaded;

		public event MediaPlayerEventHandler ItemCompleted;

		public PelteMex.Atom.Atom AtomOwner { get; }

		/// <summary>
		/// Holds the item string from the last successful Preload. It is passed as the argument of
		/// ItemLoaded and ItemCompleted and reported in GetPlayerStatus.
		/// </summary>
		public string CurrentUri { get; private set; }

		/// <summary>
		/// LastErrorMsg and LastErrorCode are set only by VideoPlayerVideoFailed, and nothing here
		/// resets them.
		/// </summary>
		public string LastErrorMsg { get; private set; }

		public int LastErrorCode { get; private set; }

		public bool VideoVisible { get; set; }

		public bool AudioOnly => false;

		public bool Muted => _videoPlayer?.Mute ?? false;

		/// <summary>
		/// Setting Repeat while there is no player is ignored, and reading it then returns false.
		/// </summary>
		public bool Repeat
		{
			get => _videoPlayer?.Repeat ?? false;
			set
			{
				if (_videoPlayer == null)
				{
					return;
				}

				_videoPlayer.Repeat = value;
			}
		}

		public bool AudioMute(bool bMute)
		{
			if (_videoPlayer == null)
			{
				return false;
			}

			_videoPlayer.Mute = bMute;

			return true;
		}

		public bool AudioVol(int vol)
		{
			if (_videoPlayer == null)
			{
				return false;
			}

			// Converts the percentage to 0..1 and clamps it. For example, 45 becomes 0.45, 150
			// becomes 1 and -20 becomes 0.
			_videoPlayer.Volume = Math.Min(1, Math.Max(vol / 100f, 0));
			return true;
		}

		public bool VolumeDown()
		{
			if (_videoPlayer == null)
			{
				return false;
			}

			// Steps by 0.1 with a floor of 0. For example, 0.05 becomes 0, not -0.05.
			_videoPlayer.Volume = Math.Max(_videoPlayer.Volume - 0.1f, 0);
			return true;
		}

		public bool VolumeUp()
		{
			if (_videoPlayer == null)
			{
				return false;
			}

			_videoPlayer.Volume = Math.Min(_videoPlayer.Volume + 0.1f, 1);
			return true;
		}

		public int GetVolume()
		{
			// Turns 0..1 back into a percentage, so 0.45 gives 45. With no player the result is 0.
			return (int) Math.Round((_videoPlayer?.Volume ?? 0) * 100.0f);
		}

		public bool Play()
		{
			if (_videoPlayer == null)
			{
				return false;
			}

			_videoPlayer.Play();
			return true;
		}

		public bool Pause()
		{
			// Pause needs the player's CanPause; Stop, seeking and Restart need CanSeek.
			if (_videoPlayer == null || !_videoPlayer.CanPause)
			{
				return false;
			}

			_videoPlayer.Pause();
			return true;
		}

		public bool Stop()
		{
			if (_videoPlayer == null || !_videoPlayer.CanSeek)
			{
				return false;
			}

			_videoPlayer.Stop();
			return true;
		}

		public bool JumpForward()
		{
			if (_videoPlayer == null || !_videoPlayer.CanSeek)
			{
				return false;
			}

			var pos = _videoPlayer.Position.TotalMilliseconds;
			var dur = _videoPlayer.Duration.TotalMilliseconds;
			// Clamps the target to the duration. For example, position 50000 ms and duration 60000
			// ms give min(65000, 60000) = 60000.
			var jump = Math.Min(pos + _jumpAmountInMs, dur);

			// Uses the days, hours, minutes, seconds, milliseconds constructor with the rounded
			// milliseconds.
			_videoPlayer.Position = new TimeSpan(0, 0, 0, 0, (int) Math.Round(jump));
			return true;
		}

		public bool JumpReverse()
		{
			if (_videoPlayer == null || !_videoPlayer.CanSeek)
			{
				return false;
			}

			var pos = _videoPlayer.Position.TotalMilliseconds;
			// Floors at zero. For example, position 10000 ms gives max(-5000, 0) = 0.
			var jump = Math.Max(pos - _jumpAmountInMs, 0);

			_videoPlayer.Position = new TimeSpan(0, 0, 0, 0, (int) Math.Round(jump));
			return true;
		}

		public long GetPosition()
		{
			if (_videoPlayer == null)
			{
				return 0;
			}

			// Milliseconds times 10000 gives 100-nanosecond ticks. For example, 2500 ms becomes
			// 25,000,000.
			return (long) Math.Round(_videoPlayer.Position.TotalMilliseconds * 10000.0);
		}

		public bool SetPosition(long pos)
		{
			if (_videoPlayer == null || !_videoPlayer.CanSeek)
			{
				return false;
			}

			// Expects ticks and divides by 10000 with integer division, truncating to whole
			// milliseconds. For example, 25,004,999 becomes 2500 ms.
			_videoPlayer.Position = new TimeSpan(0, 0, 0, 0, (int) (pos / 10000));
			return true;
		}

		public long GetDuration()
		{
			if (_videoPlayer == null)
			{
				return 0;
			}

			return (long) Math.Round(_videoPlayer.Duration.TotalMilliseconds * 10000.0);
		}

		public bool Restart()
		{
			// Goes through SetPosition, so it also returns false when the player cannot seek.
			return SetPosition(0);
		}

		public PlayerState GetState()
		{
			if (_videoPlayer == null)
			{
				return PlayerState.None;
			}

			// Maps each player state to the PlayerState of the same name; any other value becomes
			// None.
			switch (_videoPlayer.State)
			{
				case BritezaAtlasVideoPlayerState.None:
					return PlayerState.None;
				case BritezaAtlasVideoPlayerState.Playing:
					return PlayerState.Playing;
				case BritezaAtlasVideoPlayerState.Paused:
					return PlayerState.Paused;
				case BritezaAtlasVideoPlayerState.Stopped:
					return PlayerState.Stopped;
				default:
					return PlayerState.None;
			}
		}

		public IPlayerStatus GetPlayerStatus()
		{
			// Builds an immutable snapshot from the getters: volume as a percentage, and duration
			// and position in ticks.
			return new PlayerStatus(GetState(), GetVolume(), GetDuration(), GetPosition(), Muted, Repeat, CurrentUri);
		}

		public bool Preload(string item, bool repeat)
		{
			// The chain yields null if the host, its ProjectManager or its MediaManager is
			// missing.
			var mediaCacheManager = _mainWindowHost?.ProjectManager?.MediaManager;

			// On any failure CurrentUri is cleared, so the status no longer reports an earlier
			// item.
			if (_videoPlayer == null || mediaCacheManager == null || !(AtomOwner is PelteMex.Atom.Video video))
			{
				CurrentUri = null;
				return false;
			}

			// The record is found by the owner atom's FileId. The item argument is only stored as
			// CurrentUri.
			var videoRecord = mediaCacheManager.GetRecordByRefName(video.FileId, out var fileName);

			// CreatePlayerSourceFromRecord can return null, and Preload still returns true in that
			// case.
			_videoPlayer.Source = CreatePlayerSourceFromRecord(videoRecord);
			_videoPlayer.Repeat = repeat;
			CurrentUri = item;

			return true;
		}

		public bool Unload()
		{
			if (_videoPlayer == null)
			{
				return false;
			}

			// Clears only the player's source; CurrentUri keeps its last value.
			_videoPlayer.Source = null;
			return true;
		}

		public void OnItemLoaded(string eventArgs)
		{
			ItemLoaded?.Invoke(this, eventArgs);
		}

		public void OnItemCompleted(string eventArgs)
		{
			ItemCompleted?.Invoke(this, eventArgs);
		}

		#endregion

		#region Event Handlers

		private void VideoPlayerVideoOpened(IBritezaAtlasVideoPlayer player, string message)
		{
			// Forwards CurrentUri, not the player's message, as the event argument.
			OnItemLoaded(CurrentUri);
		}

		private void VideoPlayerVideoCompleted(IBritezaAtlasVideoPlayer player, string message)
		{
			OnItemCompleted(CurrentUri);
		}

		private void VideoPlayerVideoFailed(IBritezaAtlasVideoPlayer player, string message)
		{
			// Keeps the player's message and uses the fixed code 1. The notification gets the key
			// without format parameters.
			LastErrorMsg = message;
			LastErrorCode = 1;

			_notificationService?.ShowNotification(BritezaAtlasStringKeys.VideoFailedToPlayKey);
		}

		#endregion

		#region Private Method

		private PlayerSource CreatePlayerSourceFromRecord(MediaDataRecord videoRecord)
		{
			// Returns null when there is no record or it has no alternate streams, because only
			// stream 0 is exported below.
			if (videoRecord == null || videoRecord.AltStreams.Count == 0)
			{
				return null;
			}

			// Stays .mp4 when GetExtension returns an empty string or throws.
			var ext = ".mp4";

			try
			{
				var rExt = System.IO.Path.GetExtension(videoRecord.MediaName);

				if (!string.IsNullOrEmpty(rExt))
				{
					ext = rExt;
				}
			}
				// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			var stream = videoRecord.GetAltStream(0);
			// The name is built from the stream's record id, data location and length, so the same
			// stream maps to the same temp file. For example, RecordID 7, location 1024 and length
			// 5000 give media_7_1024_5000.mp4.
			var localFileName = $"media_{stream.RecordID}_{stream.DataLocation}_{stream.DataLength}{ext}";
			var localFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), localFileName);

			// An existing file is reused without exporting again. A failed export gives a null
			// source.
			if (!System.IO.File.Exists(localFilePath))
			{
				if (!stream.Export(localFilePath))
				{
					return null;
				}
			}

			return new PlayerSource(new Uri(localFilePath, UriKind.Absolute));
		}

		#endregion

		#region Internal Class

		/// <summary>
		/// Immutable holder for the Uri handed to the player as its Source.
		/// </summary>
		private class PlayerSource : IBritezaAtlasVideoSource
		{
			public PlayerSource(Uri videoUri)
			{
				VideoUri = videoUri;
			}

			public Uri VideoUri { get; }
		}

		/// <summary>
		/// Immutable status snapshot filled by GetPlayerStatus.
		/// </summary>
		private class PlayerStatus : IPlayerStatus
		{
			public PlayerStatus(PlayerState state, int volume, long duration, long position, bool muted, bool repeat, string playbackUri)
			{
				PlayerState = state;
				Volume = volume;
				Duration = duration;
				Position = position;
				Muted = muted;
				Repeat = repeat;
				PlaybackUri = playbackUri;
			}

			public PlayerState PlayerState { get; }

			public int Volume { get; }

			public long Duration { get; }

			public long Position { get; }

			public bool Muted { get; }

			public bool Repeat { get; }

			public string PlaybackUri { get; }
		}

		#endregion
	}
}
