/*
 * Builds a content-type editor for common-message buttons that hosts a
 * ButtonContentSubEditorViewModel over the same selections, passing no parent editor to the base.
 */
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.Button.Content
{
    public class CommonMessageButtonEditorViewModel : ContentTypeEditorViewModelBase
    {
        /// <summary>
        /// By default the sub-editor edits both the label and the audio cue.
        /// </summary>
        public CommonMessageButtonEditorViewModel(IPageSetEditor editor, ButtonSelections buttonSelections, ContentEditorConfiguration editorConfiguration = (ContentEditorConfiguration.Label | ContentEditorConfiguration.AudioCue))
            : base(editor, buttonSelections, null)
        {
            ButtonContentSubEditorViewModel =
                new ButtonContentSubEditorViewModel(editor, buttonSelections, editorConfiguration);

            Localize();
        }

        public ButtonContentSubEditorViewModel ButtonContentSubEditorViewModel { get; }
    }
}
