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
        /// Ignores mode, participation and forced-visible, so a visible link stays fully
        /// interactable in edit mode too.
        /// </summary>
        public override ButtonInteractionStateFlags GetButtonInteractionStateFlagsForMode(PageSetMode mode)
        {
            return IsVisible
                ? ButtonInteractionStateFlags.FullyInteractable
                : ButtonInteractionStateFlags.TapDisabled;
        }
    }
}
