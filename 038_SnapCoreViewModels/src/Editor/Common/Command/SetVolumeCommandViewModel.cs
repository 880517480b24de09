/*
 * Editor view model for SetVolume: it is edited through SetVolumeParametersViewModel and described
 * as the volume percentage.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class SetVolumeCommandViewModel : CommandViewModel<SetVolume>
    {
        public SetVolumeCommandViewModel(SetVolume setVolumeCommand, IPageSetEditor editor)
            : base(setVolumeCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new SetVolumeParametersViewModel(GetCommandCopy(), parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            // Example: VolumePercent 75 yields "75%"; the value is shown as stored, with no
            // clamping to a range.
            return GetVolumeString(Command.VolumePercent) + "%";
        }

        /// <summary>
        /// Formats the integer with the current culture through string interpolation.
        /// </summary>
        private static string GetVolumeString(int volume)
        {
            return $"{volume}";
        }
    }
}
