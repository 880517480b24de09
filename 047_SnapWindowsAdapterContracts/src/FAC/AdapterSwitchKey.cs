/*
 * Switch keys are numbered implicitly from Up as 0 to F12 as 17, so declaration order fixes each
 * value.
 */
namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterSwitchKey
    {
        Up,
        Down,
        Left,
        Right,
        Tab,
        Space,
        Enter,
        Zero,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        F12,
    }
}
