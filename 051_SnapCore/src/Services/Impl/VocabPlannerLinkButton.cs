using System;
using Snap.Core.EntityModel;

namespace Snap.Core.Services.Impl
{
    public sealed class VocabPlannerLinkButton : VocabPlannerButton, IVocabPlannerLinkButton
    {
        public VocabPlannerLinkButton(Guid buttonUniqueId, int buttonPlacementId, Guid pageUniqueId, Guid targetPageUniqueId,
            bool isParticipating, bool isVisible)
            : base(buttonUniqueId, buttonPlacementId, pageUniqueId, isParticipating, isVisible)
        {
            TargetPageUniqueId = targetPageUniqueId;
        }

        public Guid TargetPageUniqueId { get; }

        /// <summary>
        /// Ignores participation and forced-visible, so a visible link stays fully interactable
        /// in edit mode too. Only in Use mode does masking, which hides it, disable taps.
        /// </summary>
        public override ButtonInteractionStateFlags GetButtonInteractionStateFlagsForMode(PageSetMode mode)
        {
            return IsVisible && !(mode == PageSetMode.Use && IsMasked)
                ? ButtonInteractionStateFlags.FullyInteractable
                : ButtonInteractionStateFlags.TapDisabled;
        }
    }
}
