using System;
using Snap.Core.EntityModel;

namespace Snap.Core.Services
{
    /// <summary>
    /// Decides how a button looks and reacts in each page set mode (e.g. while planning vocabulary).
    /// </summary>
    public interface IButtonModeStateDelegate
    {
        ButtonVisualStateFlags GetButtonVisualStateFlagsForMode(PageSetMode mode);

        ButtonInteractionStateFlags GetButtonInteractionStateFlagsForMode(PageSetMode mode);

        /// <summary>
        /// Raised when the button's state flags may have changed.
        /// </summary>
        event EventHandler ButtonModeStateUpdated;
    }
}
