using Snap.Core.DataModel;
using Snap.Core.Common;
using Snap.Core.Services;

namespace Snap.Core.EntityModel
{
    public static class ElementPlacementExtensions
    {
        public static Button GetButton(this ElementPlacement elementPlacement)
        {
            // A null placement or null element yields null. Only an exact Button matches (see
            // GetAs).
            return elementPlacement?.Element.GetAs<Button>();
        }

        /// <summary>
        /// Returns true if the specified <see cref="elementPlacement"/> is visible for the state indicated
        /// by <see cref="mode"/>, false otherwise.
        /// </summary>
        /// <param name="elementPlacement">The instance to query</param>
        /// <param name="mode">The mode state</param>
        /// <returns>True if <see cref="elementPlacement"/> is visible for the mode indicated by
        /// <see cref="mode"/>.</returns>
        public static bool IsVisibleForMode(this ElementPlacement elementPlacement, PageSetMode mode)
        {
            // A null placement is never visible.
            if (elementPlacement == null)
            {
                return false;
            }

            // Hidden placements still occupy their cells. They are shown in Edit, Search and
            // CopyTo and hidden in every other mode.
            if (!elementPlacement.Visible)
            {
                // Not visible elements still take up space.
                return mode == PageSetMode.Edit 
                       || mode == PageSetMode.Search 
                       || mode == PageSetMode.CopyTo;
            }

            // Handle the case where the elements ButtonState expresses visibility in certain modes.
            var buttonModeStateDelegateOwner = elementPlacement.PageLayout.Page.PageSet.ButtonModeStateDelegateOwner;
            // Without a delegate owner, or for a non-button, the Visible flag alone decides.
            if (buttonModeStateDelegateOwner == null)
            {
                return true;
            }

            var button = elementPlacement.GetButton();
            if (button == null)
            {
                return true;
            }

            var buttonState = buttonModeStateDelegateOwner.GetButtonModeStateDelegate(button);
            var buttonVisualStateFlags = buttonState?.GetButtonVisualStateFlagsForMode(mode) ??
                                         ButtonVisualStateFlags.None;
            // The Invisible flag hides a button only in Use mode. A missing delegate gives None,
            // which leaves it visible.
            return mode != PageSetMode.Use || !buttonVisualStateFlags.HasFlag(ButtonVisualStateFlags.Invisible);
        }
    }
}
