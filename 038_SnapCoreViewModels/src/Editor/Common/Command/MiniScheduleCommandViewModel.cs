/*
 * Editor view model for MiniSchedule: it is edited through MiniScheduleParametersViewModel with
 * the editor's page set, and described by its title plus up to four labeled steps.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class MiniScheduleCommandViewModel : CommandViewModel<MiniSchedule>
    {
        public MiniScheduleCommandViewModel(MiniSchedule miniScheduleCommand, IPageSetEditor editor)
            : base(miniScheduleCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new MiniScheduleParametersViewModel(GetCommandCopy(), _editor.PageSet, parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            // Each non-empty label adds a localized prefix and the label, in First, Next, Then,
            // Last order; a separator goes in only when earlier text exists, so skipped steps
            // leave no stray commas.
            var action = string.Empty;

            // Unlike the FirstThen summary, a step is shown even when other labels are empty.
            if (!string.IsNullOrEmpty(Command.FirstButtonData.Label))
            {
                action += $"{Strings.First} {Command.FirstButtonData.Label}";
            }

            if (!string.IsNullOrEmpty(Command.NextButtonData.Label))
            {
                if (!string.IsNullOrEmpty(action))
                {
                    action += ", ";
                }
                action += $"{Strings.MiniScheduleNext} {Command.NextButtonData.Label}";
            }

            if (!string.IsNullOrEmpty(Command.ThenButtonData.Label))
            {
                if (!string.IsNullOrEmpty(action))
                {
                    action += ", ";
                }
                action += $"{Strings.MiniScheduleThen} {Command.ThenButtonData.Label}";
            }

            if (!string.IsNullOrEmpty(Command.LastButtonData.Label))
            {
                if (!string.IsNullOrEmpty(action))
                {
                    action += ", ";
                }
                action += $"{Strings.Last} {Command.LastButtonData.Label}";
            }

            // Example: title "Morning" with only First "Wash" and Last "Dress" gives "Morning:
            // <First> Wash, <Last> Dress"; with no title the step list alone is returned, which
            // may be empty.
            if (!string.IsNullOrEmpty(Command.Title) && !string.IsNullOrEmpty(action))
            {
                return Command.Title + ": " + action;
            }

            if (!string.IsNullOrEmpty(Command.Title))
            {
                return Command.Title;
            }

            return action;
        }
    }
}
