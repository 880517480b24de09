/*
 * An item that can be selected, optionally with a post-selection action, and that has caregiver
 * and pause accessibility flags.
 */
using System;

namespace Briteza.Access
{
    public interface IAccessibilitySelectable : IAccessibilityItem
    {
        bool CaregiverAccessible { get; }
        bool PauseAccessible { get; }

        void AccessibilitySelect(bool animateSelection, Action postSelectionAction = null);
    }
}
