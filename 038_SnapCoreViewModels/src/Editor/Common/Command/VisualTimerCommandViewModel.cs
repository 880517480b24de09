/*
 * Editor view model for VisualTimer: it is edited through VisualTimerParametersViewModel and
 * summarized from its duration setting and alarm flag.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class VisualTimerCommandViewModel : CommandViewModel<VisualTimer>
    {
        public VisualTimerCommandViewModel(VisualTimer visualTimerCommand, IPageSetEditor editor)
            : base(visualTimerCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new VisualTimerParametersViewModel(GetCommandCopy(), parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            // When AskForTime is set, the fixed TimeInMinutes is not shown; the ask-for-time text
            // replaces it.
            string desc = Command.AskForTime
                ? Strings.AskForTimeWhenButtonIsSelected
                : GetMinutesString(Command.TimeInMinutes);
            // PlayAlarm appends the alarm notice after a comma, for example "5 <Minutes>, <alarm
            // text>".
            return Command.PlayAlarm 
                ? desc + ", " + Strings.PlayAlarmWhenFinished 
                : desc;
        }

        private static string GetMinutesString(int minutes)
        {
            // Only exactly 1 takes the singular word; 0 and every other value, including
            // negatives, use the plural.
            return minutes == 1
                ? $"{minutes} {Strings.Minute}"
                : $"{minutes} {Strings.Minutes}";
        }
    }
}
