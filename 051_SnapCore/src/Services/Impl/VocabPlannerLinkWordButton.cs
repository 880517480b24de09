using System;
using Snap.Core.EntityModel;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Counts as both a word and a link. Its tap rule is the link one, so IsVisible, and in Use
    /// mode masking, decide interaction and participation never disables taps.
    /// </summary>
    public sealed class VocabPlannerLinkWordButton : VocabPlannerButton, IVocabPlannerWordButton, IVocabPlannerLinkButton
    {
        public VocabPlannerLinkWordButton(Guid buttonUniqueId, int buttonPlacementId, Guid pageUniqueId, string language, string text,
            Guid targetPageUniqueId, bool isParticipating, bool isVisible)
            : base(buttonUniqueId, buttonPlacementId, pageUniqueId, isParticipating, isVisible)
        {
            Text = text;
            Language = language;
            TargetPageUniqueId = targetPageUniqueId;
        }

        public Guid TargetPageUniqueId { get; }
        public string Text { get; }
        public string Language { get; }

        public override ButtonInteractionStateFlags GetButtonInteractionStateFlagsForMode(PageSetMode mode)
        {
            return IsVisible && !(mode == PageSetMode.Use && IsMasked)
                ? ButtonInteractionStateFlags.FullyInteractable
                : ButtonInteractionStateFlags.TapDisabled;
        }
    }
}
