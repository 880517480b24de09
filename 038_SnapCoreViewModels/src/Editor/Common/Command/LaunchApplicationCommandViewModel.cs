/*
 * Editor view model for LaunchApplication that edits it through
 * LaunchApplicationParameterEditorViewModel, which takes neither the editor nor onDone.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class LaunchApplicationCommandViewModel : CommandViewModel<LaunchApplication>
    {
        public LaunchApplicationCommandViewModel(LaunchApplication launchApplication, IPageSetEditor editor)
            : base(launchApplication, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new LaunchApplicationParameterEditorViewModel(GetCommandCopy(), parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            // The summary comes from the Application object itself; a null command, a null
            // Application or a null result all become an empty string.
            return Command?.Application?.GetDescriptionText() ?? "";
        }
    }
}
