/*
 * Gives the editor its view of a command that plays a video. The command is editable and
 * auto-pushed to a parameter editor built from GetCommandCopy and the parent title key, and it is
 * described by its video title.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// Command view model for PlayYouTubeVideo commands.
    /// </summary>
    public class PlayYouTubeVideoCommandViewModel : CommandViewModel<PlayYouTubeVideo>
    {
        /// <summary>
        /// Create an instance of this type.
        /// </summary>
        public PlayYouTubeVideoCommandViewModel(PlayYouTubeVideo playYouTubeVideoCommand, IPageSetEditor editor)
            : base(playYouTubeVideoCommand, editor)
        {
        }

        /// <inheritdoc/>
        public override bool CanEdit => true;

        /// <inheritdoc/>
        public override bool AutoPushToParameterViewModel => true;

        /// <inheritdoc/>
        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // languageModel and onDone are not passed to this editor.
            return new PlayYouTubeVideoParametersViewModel(GetCommandCopy(), parentTitleKey);
        }

        /// <inheritdoc/>
        protected override string GetDescriptionText()
        {
            // A null title gives an empty description instead of null.
            return Command.VideoDetails.VideoTitle ?? string.Empty;
        }
    }
}
