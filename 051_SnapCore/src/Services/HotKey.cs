/*
 * Immutable pairing of a key code with its modifiers, both fixed at construction.
 */
namespace Snap.Core.Services
{
    public class HotKey
    {
        public HotKey(KeyCode key, KeyModifier modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public KeyCode Key { get; }
        public KeyModifier Modifiers { get; }
    }
}
