/*
 * Editor view model for the Script command: it is edited through ScriptParametersViewModel with
 * the editor's page set and described by the command's Title.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class ScriptCommandViewModel : CommandViewModel<Commands.Script>
    {
        public ScriptCommandViewModel(Commands.Script scriptCommand, IPageSetEditor editor)
            : base(scriptCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new ScriptParametersViewModel(GetCommandCopy(), _editor.PageSet, parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            // The title is returned unchanged, so an empty or null title means an empty or null
            // summary.
            return Command.Title;
        }
    }
}
