using System;
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Interfaces
{
	/// <summary>
	/// Player contract used by BritezaAtlasVideoPlayerCommander. The commander keeps Volume within
	/// 0 to 1 and changes Position only when CanSeek is true.
	/// </summary>
	public interface IBritezaAtlasVideoPlayer : IDisposable
	{
		event VideoPlayerEventHandler VideoOpened;

		event VideoPlayerEventHandler VideoCompleted;

		event VideoPlayerEventHandler VideoFailed;

		bool CanPause { get; }

		bool CanSeek { get; }

		TimeSpan Duration { get; }

		BritezaAtlasVideoPlayerState State { get; }

		bool Mute { get; set; }

		bool Repeat { get; set; }

		float Volume { get; set; }

		TimeSpan Position { get; set; }

		BritezaAtlasRect VideoBounds { get; set; }

		IBritezaAtlasVideoSource Source { get; set; }

		void Play();

		void Pause();

		void Stop();
	}
}
