/*
 * A word button adds fixed text and language strings to the base button and keeps every base
 * visual and tap rule, so participation, masking and forcing decide its behaviour.
 */
using System;

namespace Snap.Core.Services.Impl
{
    public sealed class VocabPlannerWordButton : VocabPlannerButton, IVocabPlannerWordButton
    {
        public VocabPlannerWordButton(Guid buttonUniqueId, int buttonPlacementId, Guid pageUniqueId, string language,
            string text, bool isParticipating, bool isVisible)
            : base(buttonUniqueId, buttonPlacementId, pageUniqueId, isParticipating, isVisible)
        {
            Text = text;
            Language = language;
        }

        public string Text { get; }
        public string Language { get; }
    }
}
