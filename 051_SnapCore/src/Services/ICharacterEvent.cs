namespace Snap.Core.Services
{
    /// <summary>
    /// A character typed on a keyboard (or injected), with the modifier keys held.
    /// </summary>
    public interface ICharacterEvent
    {
        string Character { get; }

        KeyModifier Modifiers { get; }

        bool Repeat { get; }

        /// <summary>
        /// False for control characters.
        /// </summary>
        bool Printable { get; }
    }
}
