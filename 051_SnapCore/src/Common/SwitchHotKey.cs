namespace Snap.Core.Common;

/// <summary>
/// The input a switch is read from; the same order as BritezaAtlasSwitchHotKey, which the value is cast to.
/// </summary>
public enum SwitchHotKey
{
    Screen = 0,
    UpArrow,
    DownArrow,
    LeftArrow,
    RightArrow,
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
    LeftMouseButton,
    RightMouseButton
}
