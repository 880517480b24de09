/*
 * Exposes one key event: key code, modifier flags and repeat flag.
 */
namespace Snap.Core.Services
{
    public interface IKeyEvent
    {
        KeyCode Key { get; }
        KeyModifier Modifiers { get; }
        bool Repeat { get; }
    }
}
