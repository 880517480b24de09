using System;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// A button taking part in vocabulary planning.
    /// </summary>
    public interface IVocabPlannerButton : IButtonModeStateDelegate
    {
        Guid ButtonUniqueId { get; }

        int ButtonPlacementId { get; }

        Guid PageUniqueId { get; }

        bool IsMasked { get; }

        bool IsForcedVisible { get; }

        bool IsParticipating { get; }

        bool IsVisible { get; }

        /// <summary>
        /// Only the masked and forced-visible flags are settable through this interface;
        /// IsParticipating and IsVisible have no setter here.
        /// </summary>
        void SetMasked(bool masked);

        void SetForcedVisible(bool forcedVisible);
    }

    /// <summary>
    /// A vocabulary planning button that links to a page.
    /// </summary>
    public interface IVocabPlannerLinkButton : IVocabPlannerButton
    {
        /// <summary>
        /// The page this button links to, distinct from PageUniqueId.
        /// </summary>
        Guid TargetPageUniqueId { get; }
    }

    /// <summary>
    /// A vocabulary planning button that holds a word.
    /// </summary>
    public interface IVocabPlannerWordButton : IVocabPlannerButton
    {
        string Text { get; }

        string Language { get; }
    }
}
