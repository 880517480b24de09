using System;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Button
{
    /// <summary>
    /// The popover that describes a button type
    /// </summary>
    public class ButtonEditorTypeDescriptionViewModel : TextPopoverViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonEditorTypeDescriptionViewModel" /> class.
        /// </summary>
        /// <param name="buttonTypeInfo">The information about the selected button type</param>
        /// <param name="onClose">The action to call when the editor is closed</param>
        public ButtonEditorTypeDescriptionViewModel(ButtonTypeInfo buttonTypeInfo, Action onClose)
            : base(buttonTypeInfo.Description, onClose)
        {
            // Kept so the view knows which type is described. The base class only receives the
            // description text.
            ButtonTypeInfo = buttonTypeInfo;
        }

        /// <summary>The type of button this info is about</summary>
        public ButtonTypeInfo ButtonTypeInfo { get; }
    }
}
