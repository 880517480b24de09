/*
 * Backs a modal time picker. A whole number of seconds is split into hours, minutes and seconds
 * that the dialog edits one at a time, and TotalSeconds reads the combined value back. Static
 * lists supply the choices 0 to 23 and 0 to 59; they are built on first access and shared by all
 * instances. The static string helpers format a choice with a unit letter, and Localize fills the
 * three column labels.
 */
using System;
using Snap.Core.Locale;
using Snap.Core.Ioc;
using System.Linq.Expressions;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Common
{
    public class TimePickerDialogViewModel : ModalViewModel, ILocalizable
    {
        private TimeSpan _timeSpan;

        public TimePickerDialogViewModel(int time, Action<ModalResult> resultAction)
            : base(resultAction)
        {
            // Example: 3725 seconds becomes 1 hour, 2 minutes and 5 seconds, which Hours, Minutes
            // and Seconds then report.
            _timeSpan = TimeSpan.FromSeconds(time);
            Localize();
        }

        #region Properties

        private string hoursLabel;
        public string HoursLabel
        {
            get { return hoursLabel; }
            private set
            {
                if (string.Equals(hoursLabel, value, StringComparison.Ordinal)) return;

                hoursLabel = value;
                RaisePropertyChanged(() => HoursLabel);
            }
        }

        private string minutesLabel;
        public string MinutesLabel
        {
            get { return minutesLabel; }
            private set
            {
                if (string.Equals(minutesLabel, value, StringComparison.Ordinal)) return;

                minutesLabel = value;
                RaisePropertyChanged(() => MinutesLabel);
            }
        }

        private string secondsLabel;
        public string SecondsLabel
        {
            get { return secondsLabel; }
            private set
            {
                if (string.Equals(secondsLabel, value, StringComparison.Ordinal)) return;

                secondsLabel = value;
                RaisePropertyChanged(() => SecondsLabel);
            }
        }

        public int Hours
        {
            get { return _timeSpan.Hours; }
            set
            {
                // Each setter rebuilds the span from the three components, so a whole-day part
                // from the constructor is not carried over. The TimeSpan constructor normalizes
                // overflow: Hours set to 25 becomes 1 day 1 hour, after which Hours reads 1.
                if (Hours == value) return;
                _timeSpan = new TimeSpan(value, Minutes, Seconds);
                RaisePropertyChanged(() => Hours);
            }
        }
        
        public int Minutes
        {
            get { return _timeSpan.Minutes; }
            set
            {
                if (Minutes == value) return;
                // Setting Minutes to 75 while Hours is 1 gives 2 hours 15 minutes. Hours changes
                // too, but only Minutes is announced.
                _timeSpan = new TimeSpan(Hours, value, Seconds);
                RaisePropertyChanged(() => Minutes);
            }
        }

        public int Seconds
        {
            get { return _timeSpan.Seconds; }
            set
            {
                if (Seconds == value) return;
                _timeSpan = new TimeSpan(Hours, Minutes, value);

                RaisePropertyChanged(() => Seconds);
            }
        }

        /// <summary>
        /// The constructor's value comes back unchanged until a setter rebuilds the span. The int
        /// cast loses nothing, because the span is only ever built from whole seconds.
        /// </summary>
        public int TotalSeconds => (int)_timeSpan.TotalSeconds;

        public static int[] HoursList
        {
            get
            {
                // Built on first access and cached in a static field, so every instance and caller
                // shares the same array.
                if(_hoursList == null)
                {
                    _hoursList = new int[24];
                    for (var i = 0; i < 24; i++)
                    {
                        _hoursList[i] = i;
                    }

                }
                return _hoursList;
            }
        }
        private static int[] _hoursList;

        public static int[] MinutesList
        {
            get
            {
                if(_minutesList == null)
                {
                    _minutesList = new int[60];
                    for (var i = 0; i < 60; i++)
                        _minutesList[i] = i;
                }
                return _minutesList;
            }
        }
        private static int[] _minutesList;

        public static int[] SecondsList
        {
            get
            {
                if(_secondsList == null)
                {
                    _secondsList = new int[60];
                    for (var i = 0; i < 60; i++)
                        _secondsList[i] = i;
                }
                return _secondsList;
            }
        }
        private static int[] _secondsList;
        #endregion // Properties

        #region Methods

        public void Localize()
        {
            // The label setters notify only on a real change, so calling Localize again raises
            // just the labels whose text differs.
            HoursLabel = Strings.Hours;
            MinutesLabel = Strings.Minutes;
            SecondsLabel = Strings.Seconds;
        }

        public static string HourString(int hours)
        {
            // Indexes the list, so hours outside 0 to 23 throw IndexOutOfRangeException. The h in
            // the custom format is copied literally, so 7 gives "07h".
            return HoursList[hours].ToString("00h");
        }

        public static string MinutesString(int minutes)
        {
            // Minutes outside 0 to 59 throw IndexOutOfRangeException. The m is copied literally,
            // so 5 gives "05m".
            return MinutesList[minutes].ToString("00m");
        }

        public static string SecondsString(int seconds)
        {
            // Seconds outside 0 to 59 throw IndexOutOfRangeException. The s is copied literally,
            // so 42 gives "42s".
            return SecondsList[seconds].ToString("00s");
        }

        #endregion // Methods 
    }
}
