using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Tts;
using Briteza.Sas;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Setting data-bound to a timer.
    /// </summary>
    public class VisualTimerModel : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Countdown driven by a half-second UI tick; remaining time is recomputed from the wall
        /// clock on each read, so missed ticks never cause drift.
        /// </summary>
        private readonly IBritezaSound _alarmSound;
        private readonly IMainThreadDispatcher _mainThreadDispatcher;
        private readonly Func<string> _getPlaybackDeviceId;
        private ISasCancellationToken _alarmToken;
        private UITimer _timer;
        private DateTime _timerStartTime;
        private VisualTimerState _state;
        private long _totalTicks;
        private string _timerText;

        public VisualTimerModel(IMainThreadDispatcher mainThreadDispatcher, Func<string> getPlaybackDeviceId)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // Loaded once here and replayed for every loop of the alarm.
            _alarmSound = resourceService.GetSound("radar_ios_7.mp3");
            _mainThreadDispatcher = mainThreadDispatcher;
            _getPlaybackDeviceId = getPlaybackDeviceId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VisualTimerState State
        {
            get => _state;
            private set
            {
                if (_state == value)
                    return;

                _state = value;
                // Remaining ticks and percentage derive from State, so their listeners are
                // notified too.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimerTicksRemaining)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimerPercentageRemaining)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(State)));
            }
        }

        public long TotalTicks
        {
            get => _totalTicks;
            private set
            {
                if (_totalTicks == value)
                    return;

                _totalTicks = value;
                // Same reason as State: the derived values change with the total.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimerTicksRemaining)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimerPercentageRemaining)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalTicks)));
            }
        }

        /// <summary>
        /// The number of ticks remaining on the timer.
        /// </summary>
        /// <remarks> If State is not Running, this value will be zero.</remarks>
        public long TimerTicksRemaining
        {
            get
            {
                if (State != VisualTimerState.Running)
                    return 0;

                TimeSpan timeElapsed = DateTime.Now - _timerStartTime;
                long fTimeRemaining = TotalTicks - timeElapsed.Ticks;
                // Clamped to exactly zero, which is the value the tick callback tests for expiry.
                if (fTimeRemaining < 0)
                    return 0;

                return fTimeRemaining;
            }
        }

        /// <summary>
        /// The time remaining on the timer that will be displayed in the UI.
        /// </summary>
        public string TimerText
        {
            get => _timerText;
            private set
            {
                if (string.Equals(_timerText, value, StringComparison.Ordinal))
                    return;

                _timerText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimerText)));
            }
        }

        /// <summary>
        /// A number between 0 and 1, indicating what relative amount of time is remaining.
        /// </summary>
        /// <remarks> If State is Expired, this value will be zero.</remarks>
        public double TimerPercentageRemaining => (double)TimerTicksRemaining / TotalTicks;

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
            _alarmToken?.Cancel();
            _alarmToken = null;
        }

        public void StartTimer(TimeSpan time, bool playAlarmWhenFinished)
        {
            // Stops any previous run first, silencing a ringing alarm.
            StopTimer();

            _timer = new UITimer(_mainThreadDispatcher);

            // Begin recording the remaining time
            _timerStartTime = DateTime.Now;

            TotalTicks = time.Ticks;
            TimerText = FormatTime(time);

            // Set last, so listeners woken by the state change read the new start time and total.
            State = VisualTimerState.Running;

            // Ticks every 500 ms; the final tick also shows 0:00, since Expired reads zero
            // remaining.
            _timer.Start(500, () =>
            {
                // Time expired, notify any users of our expired state if we are playing an alarm
                if (TimerTicksRemaining == 0)
                    SetExpiredState(playAlarmWhenFinished);

                TimerText = FormatTime(new TimeSpan(TimerTicksRemaining));
            });
        }

        public void StopTimer()
        {
            _timer?.Dispose();
            _alarmToken?.Cancel();
            _alarmToken = null;
            // Idle makes TimerTicksRemaining zero and, with the token cleared, stops the alarm
            // from restarting.
            State = VisualTimerState.Idle;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void SetExpiredState(bool playAlarmWhenFinished)
        {
            _timer?.Dispose();
            State = VisualTimerState.Expired;

            if (playAlarmWhenFinished)
                PlayAlarmSound();
        }

        private void PlayAlarmSound()
        {
            // The token is replaced on every loop, so StopTimer and Dispose always cancel the
            // current playback. The device id is read on each play.
            _alarmToken = CoreIoc.Provider.Resolve<ISnapSas>().Sas.Play(SnapSas.DefaultSequencer, state =>
            {
                return new PlaybackContext
                {
                    PlaybackMode = PlaybackMode.Queue,
                    Token = new AudioDataToken
                    {
                        AudioData = _alarmSound.Data,
                        PlaybackDeviceId = _getPlaybackDeviceId()
                    },
                    PlaybackDelegate = OnAlarmPlaybackEvent
                };
            });
        }

        private void OnAlarmPlaybackEvent(PlaybackTrigger trigger, object tag)
        {
            // Restart the sound if the token is valid and State is Expired
            // Note that default behavior for looping is to not respond to restart
            // (we don't want to interfere with the regular sound playing processes)
            if (trigger == PlaybackTrigger.PlaybackEnded && State == VisualTimerState.Expired && _alarmToken != null)
                PlayAlarmSound();
        }

        private static string FormatTime(TimeSpan time)
        {
            // Rounds to whole seconds: 90.4 s shows "1:30"; one hour or more adds hours, so 3725 s
            // gives "1:02:05".
            int iRoundedSeconds = (int)Math.Round(time.Ticks / (double)TimeSpan.TicksPerSecond);
            if (iRoundedSeconds < 0)
                iRoundedSeconds = 0; // Don't allow negative time
            var roundedTimeSpan = new TimeSpan(0, 0, iRoundedSeconds);

            if (time.TotalHours < 1)
                return $"{roundedTimeSpan.Minutes}:{roundedTimeSpan.Seconds:D2}";

            return $"{roundedTimeSpan.Hours}:{roundedTimeSpan.Minutes:D2}:{roundedTimeSpan.Seconds:D2}";
        }
    }
}
