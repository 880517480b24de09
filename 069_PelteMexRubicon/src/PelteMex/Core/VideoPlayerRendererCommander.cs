/*
 * Controls a media player owned by one atom by sending commands through the main window host's
 * AtomCommandService. Each call builds a command tagged with the owner atom's UniqueId, sends it
 * synchronously and returns the reply. Apart from the Repeat setter, every call that sends a
 * command catches any exception and returns a fixed fallback instead. CurrentUri is the only state
 * kept here: Preload sets or clears it, and OnItemLoaded overwrites it before raising ItemLoaded.
 */
namespace PelteMex.Core
{
    using PelteMex.Atom;
    using PelteMex.AppManager;
    using PelteMex.Rubicon.Drawing.Commands;
    using PelteMex.Rubicon.AppManager;

    public class VideoPlayerRendererCommander : IVideoPlayerCommander
    {
        #region public properties
        /// <summary>
        /// Set with an as-cast in the constructor, so it is null when the host is not a
        /// MainWindowHost; sends then fail and return their fallbacks.
        /// </summary>
        public MainWindowHost WndHost { get; }
        public Atom AtomOwner { get; }
        public event MediaPlayerEventHandler ItemLoaded;
        public event MediaPlayerEventHandler ItemCompleted;
        /// <summary>
        /// Set by Preload on success and cleared to empty when a preload is refused; replaced by
        /// OnItemLoaded. An exception in Preload leaves it unchanged.
        /// </summary>
        public string CurrentUri { get; private set; }
        public bool AudioOnly { get; }
        public string LastErrorMsg { get; }
        public int LastErrorCode { get; }
        public bool VideoVisible { get; set; }
        /// <summary>
        /// The getter reports false on any failure, the same value as a player that does not
        /// repeat.
        /// </summary>
        public bool Repeat
        {
            get
            {
                try
                {
                    VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.GetRepeat);
                    return WndHost.AtomCommandService.SendCommandSync(command);
                }
                catch { return false; }
            }
            // There is no try/catch here, so a failure while sending reaches the caller; the reply
            // is ignored.
            set
            {
                SetRepeatCommand command = new SetRepeatCommand(AtomOwner.UniqueId, value);
                WndHost.AtomCommandService.SendCommandSync(command);
            }
        }

        public bool Muted
        {
            get
            {
                try
                {
                    VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.GetMuted);
                    return WndHost.AtomCommandService.SendCommandSync(command);
                }
                catch { return false; }
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns the service's reply, or false if sending throws.
        /// </summary>
        public bool AudioMute(bool bMute)
        {
            try
            {
                SetMutedCommand command = new SetMutedCommand(AtomOwner.UniqueId, bMute);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        /// <summary>
        /// vol is passed on as given; no range check is made here.
        /// </summary>
        public bool AudioVol(int vol)
        {
            try
            {
                SetVolumeCommand command = new SetVolumeCommand(AtomOwner.UniqueId, vol);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        /// <summary>
        /// Falls back to 100 on failure, the same Volume used in the fallback status from
        /// GetPlayerStatus.
        /// </summary>
        public int GetVolume()
        {
            try
            {
                VideoCommand<int> command = new VideoCommand<int>(AtomOwner.UniqueId, AtomVideoCommandType.GetVolume);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return 100; }
        }

        public bool Play()
        {
            try
            {
                VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Play);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        public bool Pause()
        {
            try
            {
                VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Pause);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        public bool Stop()
        {
            try
            {
                VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Stop);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        /// <summary>
        /// Falls back to 0 on failure, so a failed query cannot be told apart from position 0;
        /// GetDuration does the same.
        /// </summary>
        public long GetPosition()
        {
            try
            {
                VideoCommand<long> command = new VideoCommand<long>(AtomOwner.UniqueId, AtomVideoCommandType.GetPosition);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return 0; }
        }

        public long GetDuration()
        {
            try
            {
                VideoCommand<long> command = new VideoCommand<long>(AtomOwner.UniqueId, AtomVideoCommandType.GetDuration);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return 0; }
        }

        public bool SetPosition(long pos)
        {
            try
            {
                SetPositionCommand command = new SetPositionCommand(AtomOwner.UniqueId, pos);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        public bool VolumeUp()
        {
            try
            {
                VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.VolumeUp);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        public bool VolumeDown()
        {
            try
            {
                VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.VolumeDown);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        public bool JumpForward()
        {
            try
            {
                VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.JumpForward);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        public bool JumpReverse()
        {
            try
            {
                VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.JumpReverse);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        /// <summary>
        /// Stop must succeed before Play is tried; a failed Stop returns false without starting
        /// playback.
        /// </summary>
        public bool Restart()
        {
            if (!Stop())
            {
                return false;
            }
            return Play();
        }

        /// <summary>
        /// Stopped is returned when the query fails.
        /// </summary>
        public PlayerState GetState()
        {
            try
            {
                VideoCommand<PlayerState> command = new VideoCommand<PlayerState>(AtomOwner.UniqueId, AtomVideoCommandType.GetState);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return PlayerState.Stopped; }
        }

        /// <summary>
        /// On failure it builds a status for a stopped, unmuted, non-repeating player at volume 100
        /// with an empty URI and zero position and duration, so a failed query still yields a
        /// status object.
        /// </summary>
        public IPlayerStatus GetPlayerStatus()
        {
            try
            {
                VideoCommand<PlayerStatus> command = new VideoCommand<PlayerStatus>(AtomOwner.UniqueId, AtomVideoCommandType.GetPlayerStatus);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch
            {
                return new PlayerStatus()
                {
                    PlayerState = PlayerState.Stopped,
                    Volume = 100,
                    Muted = false,
                    Duration = 0,
                    PlaybackUri = string.Empty,
                    Position = 0,
                    Repeat = false
                };
            }
        }

        /// <summary>
        /// Asks the player to load the file with the given repeat flag. CurrentUri follows the
        /// reply: it becomes the URI on true and empty on false.
        /// </summary>
        public bool Preload(string MediaFileUri, bool repeat)
        {
            try
            {
                bool success;
                PreloadVideoCommand command = new PreloadVideoCommand(AtomOwner.UniqueId, MediaFileUri, repeat);
                success = WndHost.AtomCommandService.SendCommandSync(command);
                if (success)
                {
                    CurrentUri = MediaFileUri;
                    return true;
                }
                else
                {
                    CurrentUri = string.Empty;
                    return false;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Sends Unload but leaves CurrentUri as it was.
        /// </summary>
        public bool Unload()
        {
            try
            {
                VideoCommand<bool> command = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Unload);
                return WndHost.AtomCommandService.SendCommandSync(command);
            }
            catch { return false; }
        }

        /// <summary>
        /// Only stores the host and the owner atom; nothing is sent until a method is called.
        /// </summary>
        public VideoPlayerRendererCommander(IMainWindowHost wndHost, Atom atomOwner)
        {
            WndHost = wndHost as MainWindowHost;
            AtomOwner = atomOwner;
        }

        #endregion

        #region event routing methods
        /// <summary>
        /// Stores the loaded URI first, so handlers that read CurrentUri see the new value, then
        /// raises ItemLoaded with it if there are subscribers.
        /// </summary>
        public void OnItemLoaded(string eventArgs)
        {
            CurrentUri = eventArgs;
            ItemLoaded?.Invoke(this, CurrentUri);
        }

        /// <summary>
        /// eventArgs is not used; ItemCompleted reports the URI last stored in CurrentUri.
        /// </summary>
        public void OnItemCompleted(string eventArgs)
        {
            ItemCompleted?.Invoke(this, CurrentUri);
        }
        #endregion
    }
}
