/*
 * Editor view model for FirstThen: it is edited through FirstThenParametersViewModel with the
 * editor's page set, and summarized from the optional title and the two button labels.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class FirstThenCommandViewModel : CommandViewModel<FirstThen>
    {
        public FirstThenCommandViewModel(FirstThen firstThenCommand, IPageSetEditor editor)
            : base(firstThenCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new FirstThenParametersViewModel(GetCommandCopy(), _editor.PageSet, parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            // The First/Then phrase appears only when both labels are non-empty; if either label
            // is missing, the whole phrase is dropped.
            var action = 
                !string.IsNullOrEmpty(Command.FirstButtonData.Label) && !string.IsNullOrEmpty(Command.ThenButtonData.Label)
                    ? $"{Strings.First} {Command.FirstButtonData.Label}, {Strings.Then} {Command.ThenButtonData.Label}"
                    : string.Empty;

            // Example: title "Snack" with labels "Apple" and "Juice" gives "Snack: <First> Apple,
            // <Then> Juice"; a title alone gives the title, and neither gives an empty string.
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
