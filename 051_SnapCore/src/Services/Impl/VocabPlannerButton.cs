/*
 * Holds the state a vocabulary-planner page keeps for one button and turns it into visual and tap
 * flags for the current page-set mode. Identity, placement, page, participation and visibility are
 * fixed at construction. Masking and forced visibility change only through SetMasked and
 * SetForcedVisible, and each call raises ButtonModeStateUpdated so listeners can query the flag
 * methods again. Subclasses override the two flag methods to change the rules for their kind of
 * button.
 */
using System;
using PropertyChanged;
using Snap.Core.EntityModel;

namespace Snap.Core.Services.Impl
{
    [AddINotifyPropertyChangedInterface]
    public abstract class VocabPlannerButton : IVocabPlannerButton, IEquatable<VocabPlannerButton>
    {
        protected VocabPlannerButton(Guid buttonUniqueId, int buttonPlacementId, Guid pageUniqueId, bool isParticipating, bool isVisible)
        {
            ButtonUniqueId = buttonUniqueId;
            ButtonPlacementId = buttonPlacementId;
            PageUniqueId = pageUniqueId;
            IsParticipating = isParticipating;
            IsVisible = isVisible;
        }

        public bool Equals(VocabPlannerButton other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The runtime type must match, so a word button and a link button with the same id are
            // not equal. GetHashCode uses the id alone, which stays consistent because equal
            // objects always share it.
            return GetType() == other.GetType()
                && ButtonUniqueId == other.ButtonUniqueId;
        }

        public Guid ButtonUniqueId { get; }
        public int ButtonPlacementId { get; }
        public Guid PageUniqueId { get; }

        public bool IsMasked { get; private set; }

        public bool IsParticipating { get; }

        public bool IsForcedVisible { get; private set; }

        public bool IsVisible { get; }

        public void SetMasked(bool masked)
        {
            // Masking and forcing exclude each other: each setter clears the other flag, so both
            // are never true at once. Even SetMasked(false) clears forced visibility.
            IsMasked = masked;
            IsForcedVisible = false;
            // Raised only after both flags are written, with null event args, so handlers read a
            // consistent pair.
            ButtonModeStateUpdated?.Invoke(this, null);
        }

        public void SetForcedVisible(bool forceVisible)
        {
            IsMasked = false;
            IsForcedVisible = forceVisible;
            ButtonModeStateUpdated?.Invoke(this, null);
        }

        public virtual ButtonVisualStateFlags GetButtonVisualStateFlagsForMode(PageSetMode mode)
        {
            if (!IsVisible)
            {
                return ButtonVisualStateFlags.Invisible;
            }

            var result = ButtonVisualStateFlags.Normal;
            // In edit mode the flags combine. A masked button yields Normal|Disabled, and a forced
            // button yields Normal|ForcedVisible.
            if (mode == PageSetMode.VocabPlannerEdit)
            {
                if (IsMasked)
                {
                    result = result | ButtonVisualStateFlags.Disabled;
                }

                if (IsForcedVisible)
                {
                    result = result | ButtonVisualStateFlags.ForcedVisible;
                }

                return result;
            }

            // Outside edit mode a masked button is hidden, and forced visibility has no effect.
            return IsMasked
                ? ButtonVisualStateFlags.Invisible
                : ButtonVisualStateFlags.Normal;
        }

        public virtual ButtonInteractionStateFlags GetButtonInteractionStateFlagsForMode(PageSetMode mode)
        {
            switch (mode)
            {
                case PageSetMode.Use:
                    return IsVisible && !IsMasked
                        ? ButtonInteractionStateFlags.FullyInteractable
                        : ButtonInteractionStateFlags.TapDisabled;

                case PageSetMode.VocabPlannerEdit:
                    // Here a button accepts taps only if it participates and is not forced
                    // visible. For example, a visible, participating, forced button gets
                    // TapDisabled.
                    return IsVisible && IsParticipating && !IsForcedVisible
                        ? ButtonInteractionStateFlags.FullyInteractable
                        : ButtonInteractionStateFlags.TapDisabled;
            }

            // Any mode other than Use and VocabPlannerEdit leaves the button fully interactable.
            return ButtonInteractionStateFlags.FullyInteractable;
        }

        public event EventHandler ButtonModeStateUpdated;

        public override bool Equals(object obj)
        {
            return Equals(obj as VocabPlannerButton);
        }

        public override int GetHashCode()
        {
            return ButtonUniqueId.GetHashCode();
        }
    }
}
