using System;
using System.Collections.Generic;

using Snap.Core.Commands;
using Snap.Core.Locale;
using Snap.Core.ViewModels;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// Edits a VisualTimer command. Each setter writes straight to the command and raises a change
    /// only when the value differs.
    /// </summary>
    public class VisualTimerParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel, ILocalizable
    {
        /// <summary>
        /// With these bounds, MinuteOptions yields 1 to 60 inclusive, which is 60 values.
        /// TimeInMinutes itself is not clamped to this range.
        /// </summary>
        static readonly int MinMinutes = 1;
        static readonly int MaxMinutes = 60;
        static readonly int MinuteIncrement = 1;      

        readonly VisualTimer _command;
        readonly string _parentTitleKey;

        public VisualTimerParametersViewModel(VisualTimer visualTimerCommand, string parentTitleKey)
        {
            _command = visualTimerCommand;
            _parentTitleKey = parentTitleKey;
            Localize();
        }

        /// <summary>
        /// Gets the parent setting's title for display on this page
        /// </summary>
        public string ParentTitle { get; private set; }

        /// <summary>
        /// Gets text for a sound alarm toggle for when a timer expires
        /// </summary>
        public string PlayAlarmText { get; private set; }

        /// <summary>
        /// Gets/sets if a sound alarm should be played for when a timer expires
        /// </summary>
        public bool PlayAlarm
        {
            get => _command.PlayAlarm;
            set
            {
                if (PlayAlarm == value)
                    return;

                _command.PlayAlarm = value;
                RaisePropertyChanged(()=> PlayAlarm);
            }
        }

        /// <summary>
        /// Gets text for an ask for time toggle when a timer button is pressed
        /// </summary>
        public string AskForTimeText { get; private set; }

        /// <summary>
        /// Gets/sets if the user should be asked for the timer time when a timer button is pressed
        /// </summary>
        public bool AskForTime
        {
            get => _command.AskForTime;
            set
            {
                if (AskForTime == value)
                    return;

                _command.AskForTime = value;
                RaisePropertyChanged(()=> AskForTime);
            }
        }

        /// <summary>
        /// Gets/sets the default timer time in minutes
        /// </summary>
        public int TimeInMinutes
        {
            get => _command.TimeInMinutes;
            set
            {
                if (TimeInMinutes == value)
                    return;

                _command.TimeInMinutes = value;
                RaisePropertyChanged(()=> TimeInMinutes);
            }
        }

        /// <summary>
        /// Gets the list of minute options to select from
        /// </summary>
        public IEnumerable<int> MinuteOptions
        {
            get
            {
                // This is an iterator, so each read of MinuteOptions produces a fresh sequence.
                for (var minutes = MinMinutes; minutes <= MaxMinutes; minutes += MinuteIncrement)
                    yield return minutes;
            }
        }

        public CommandHandler Command => _command;

        public string PageTitleText { get; private set; }

        public Type ActualViewModelType => GetType();

        public void Localize()
        {
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            PageTitleText = Strings.VisualTimerCmdNameKey;
            PlayAlarmText = Strings.PlayAlarmWhenFinished;
            AskForTimeText = Strings.AskForTimeWhenButtonIsSelected;
        }
    }
}
