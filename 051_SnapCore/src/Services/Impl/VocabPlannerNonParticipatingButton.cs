/*
 * Defines three fixed kinds of planner button on top of VocabPlannerButton, each fixing
 * participation in its constructor. The non-participating button changes only how it looks: it is
 * hidden when invisible, Restricted in edit mode and Normal otherwise, so masking never changes
 * its visuals. The go-home and go-back buttons keep the base visuals, but their taps depend only
 * on IsVisible. As a result, masking, forced visibility and the participation value passed to the
 * base (false for home, true for back) never disable their taps.
 */
using System;
using Snap.Core.EntityModel;

namespace Snap.Core.Services.Impl
{
    public sealed class VocabPlannerNonParticipatingButton : VocabPlannerButton
    {
        public VocabPlannerNonParticipatingButton(Guid buttonUniqueId, int buttonPlacementId, Guid pageUniqueId,
            bool isVisible)
            : base(buttonUniqueId, buttonPlacementId, pageUniqueId, false, isVisible)
        {
        }

        public override ButtonVisualStateFlags GetButtonVisualStateFlagsForMode(PageSetMode mode)
        {
            if (!IsVisible) return ButtonVisualStateFlags.Invisible;
            // Masking is ignored here. For example, a masked visible button in Use mode still
            // returns Normal, where the base would return Invisible.
            if (mode == PageSetMode.VocabPlannerEdit) return ButtonVisualStateFlags.Restricted;
            return ButtonVisualStateFlags.Normal;
        }
    }

    public sealed class VocabPlannerGoHomeButton : VocabPlannerButton
    {
        public VocabPlannerGoHomeButton(Guid buttonUniqueId, int buttonPlacementId, Guid pageUniqueId,
            bool isVisible)
            : base(buttonUniqueId, buttonPlacementId, pageUniqueId, false, isVisible)
        {
        }

        public override ButtonInteractionStateFlags GetButtonInteractionStateFlagsForMode(PageSetMode mode)
        {
            return IsVisible
                ? ButtonInteractionStateFlags.FullyInteractable
                : ButtonInteractionStateFlags.TapDisabled;
        }
    }

    public sealed class VocabPlannerGoBackButton : VocabPlannerButton
    {
        public VocabPlannerGoBackButton(Guid buttonUniqueId, int buttonPlacementId, Guid pageUniqueId,
            bool isVisible)
            : base(buttonUniqueId, buttonPlacementId, pageUniqueId, true, isVisible)
        {
        }

        public override ButtonInteractionStateFlags GetButtonInteractionStateFlagsForMode(PageSetMode mode)
        {
            return IsVisible
                ? ButtonInteractionStateFlags.FullyInteractable
                : ButtonInteractionStateFlags.TapDisabled;
        }
    }
}
