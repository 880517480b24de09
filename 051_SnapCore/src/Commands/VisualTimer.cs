/*
 * A behavior-support command that starts the current user's visual timer for TimeInMinutes, with
 * or without an alarm. When AskForTime is set, it does not start the timer; instead it makes
 * itself the page set's ActiveBehaviorSupport, which is also why WillChangeScreen reports true.
 * Each property setter raises its change event only on a real change. The language model from the
 * last Execute is kept in LanguageModel, which is not serialized. Helpers build localized labels
 * such as the number of minutes followed by the word for minute or minutes.
 */
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using System;
using System.Globalization;
using Briteza.LanguageModel.Core;
using VisualTimerModel = Snap.Core.EntityModel.VisualTimerModel;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.VisualTimerCmdNameKey), nameof(Strings.VisualTimerCmdDescKey), CommandCategoryType.BehaviorSupports, false, CommandScope.PageSet)]
    public class VisualTimer : CommandHandler<ILanguageModel>, IButtonAutoPopulator, IBehaviorSupport
    {
        /// <summary>
        /// Passed to pageSet.GetImage as the library symbol id, with page-set image id 0, for the
        /// auto-populated image.
        /// </summary>
        static readonly int TimerSymbolId = 43471;

        /// <summary>
        /// Defaults are alarm on, no prompt and 5 minutes. Going through the setters raises events
        /// for PlayAlarm and TimeInMinutes, whose values change from the field defaults; AskForTime
        /// is already false, so it raises none.
        /// </summary>
        public VisualTimer()
        {
            PlayAlarm = true;
            AskForTime = false;
            TimeInMinutes = 5;
        }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return false; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return false; } }

        private bool _playAlarm;
        private bool _askForTime;
        private int _timeInMinutes;

        public bool PlayAlarm { get { return _playAlarm; } set { if (_playAlarm == value) { return; } _playAlarm = value; OnPropertyChanged(BehaviorSupportChangeEvent.PlayAlarm); } }
        public bool AskForTime { get { return _askForTime; } set { if (_askForTime == value) { return; } _askForTime = value; OnPropertyChanged(BehaviorSupportChangeEvent.AskForTime); } }

        /// <summary>
        /// No range check is made, so zero or negative minutes are stored as given.
        /// </summary>
        public int TimeInMinutes { get { return _timeInMinutes; } set { if (_timeInMinutes == value) { return; } _timeInMinutes = value; OnPropertyChanged(BehaviorSupportChangeEvent.TimeInMinutes); } }

        private ILanguageModel _languageModel;

        /// <summary>
        /// Excluded from JSON and set only by Execute through the private setter. Equals(object,
        /// object) handles nulls on either side.
        /// </summary>
        [JsonIgnore]
        public ILanguageModel LanguageModel
        {
            get { return _languageModel; }
            private set { if (Equals(_languageModel, value)) { return; } _languageModel = value; OnPropertyChanged(BehaviorSupportChangeEvent.LanguageModel); }
        }

        /// <inheritdoc/>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // With AskForTime, the label is the generic command name; otherwise it is the
            // duration, for example "5" followed by the localized plural word for minutes.
            return AskForTime ? (Localizer.Instance.Localize("VisualTimerCmdNameKey", languageModel.CultureInfo)) : GetMinutesStringIncludingMinutes(TimeInMinutes, languageModel.CultureInfo);
        }

        /// <inheritdoc/>
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return pageSet.GetImage(0, TimerSymbolId);
        }

        public override bool WillChangeScreen(Button button)
        {
            // Matches Execute, which hands over to the page set's active behavior support exactly
            // when AskForTime is true.
            return AskForTime;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            // Any other destination type is ignored. LanguageModel is not copied, because it
            // belongs to an execution rather than to the configuration.
            var copy = dstCommandHandler as VisualTimer;
            if (copy == null)
            {
                return;
            }
            copy.PlayAlarm = PlayAlarm;
            copy.AskForTime = AskForTime;
            copy.TimeInMinutes = TimeInMinutes;
        }

        public override void Execute(ILanguageModel languageModel)
        {
            var userService = CoreIoc.Provider.Resolve<Snap.Core.Services.IUserService>();
            var user = userService.CurrentUser;
            // The page set must be the concrete PageSet type; with no user, or another
            // implementation, the command returns before storing the language model.
            var pageSet = user?.PageSet as PageSet;

            if (pageSet == null)
            {
                return;
            }

            // Stored before the branch, so both the prompt path and the direct start have the
            // language model available.
            LanguageModel = languageModel;

            if (AskForTime)
            {
                pageSet.ActiveBehaviorSupport = this;
                return;
            }

            // A null VisualTimer on the user makes StartTimer a no-op.
            var visualTimer = user?.VisualTimer;
            StartTimer(visualTimer, TimeInMinutes);
        }

        /// <summary>
        /// Gets a localized visual timer string: the number of minutes in numerals followed by the localized unit.
        /// </summary>
        public static string GetMinutesStringIncludingMinutes(int minutes, CultureInfo cultureInfo = null)
        {
            // For example, 1 gives "1" followed by the singular word, and 5 gives "5" followed by
            // the plural word.
            return $"{minutes} {GetMinutesString(minutes, cultureInfo)}";
        }

        /// <summary>
        /// Gets the localized singular or plural word for minutes, in the specified language.
        /// </summary>
        public static string GetMinutesString(int minutes, CultureInfo cultureInfo = null)
        {
            // With no culture given, Strings.Culture is used.
            if (cultureInfo == null)
            {
                cultureInfo = Strings.Culture;
            }

            // Only exactly 1 is singular; 0 and negative values take the plural word.
            return minutes == 1 ? Localizer.Instance.Localize("Minute", cultureInfo) : Localizer.Instance.Localize("Minutes", cultureInfo);
        }

        private void StartTimer(VisualTimerModel visualTimer, int minutes)
        {
            // Minutes above 59 roll into hours; for example, 90 gives 1 hour 30 minutes. PlayAlarm
            // is read at the moment the timer starts.
            visualTimer?.StartTimer(new TimeSpan(hours: 0, minutes: minutes, seconds: 0), PlayAlarm);
        }

        public override bool Equals(CommandHandler other)
        {
            var otherTimer = other as VisualTimer;

            // If other is null or not a VisualTimer, the null-conditional yields null, the first
            // comparison is false, and the short-circuit skips otherTimer.AskForTime. When
            // AskForTime is set, TimeInMinutes is ignored, because the minutes are not used.
            return PlayAlarm == otherTimer?.PlayAlarm && AskForTime == otherTimer.AskForTime &&
                   (AskForTime || TimeInMinutes == otherTimer.TimeInMinutes);
        }
    }
}
