using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// How the keyboard's control state acts on typed or inserted text.
    /// </summary>
    public static class KeyboardControlStateExtensions
    {
        extension(KeyboardControlState state)
        {
            /// <summary>
            /// Shift capitalizes what follows; the other modifiers pick other key sets and change
            /// no text attribute.
            /// </summary>
            public TextAttribute TransformAttribute =>
                state.HasFlag(KeyboardControlState.Shift) ? TextAttribute.Autocapitalize : TextAttribute.None;
        }

        /// <summary>
        /// The state with its one-shot modifiers (Shift, Modifier1, Modifier2) released.
        /// </summary>
        public static KeyboardControlState WithoutModifiers(this KeyboardControlState state)
        {
            return state & ~(KeyboardControlState.Shift | KeyboardControlState.Modifier1 | KeyboardControlState.Modifier2);
        }
    }
}
