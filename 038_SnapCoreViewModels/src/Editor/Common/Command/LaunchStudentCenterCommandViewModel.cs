/*
 * Editor view model for LaunchStudentCenter: it is edited through
 * LaunchStudentCenterParameterEditorViewModel and described by the command's ActivityName.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class LaunchStudentCenterCommandViewModel : CommandViewModel<LaunchStudentCenter>
    {
        public LaunchStudentCenterCommandViewModel(LaunchStudentCenter command, IPageSetEditor editor)
            : base(command, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new LaunchStudentCenterParameterEditorViewModel(GetCommandCopy(), parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            // No fallback text is applied: a null command or a null ActivityName makes the
            // description null rather than empty.
            return Command?.ActivityName;
        }
    }
}
