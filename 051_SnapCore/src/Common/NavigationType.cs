namespace Snap.Core.Common;

/// <summary>
/// How a touch user moves between the screens of a page.
/// </summary>
public enum NavigationType
{
    None,
    Swipe,
    NavigationButtons,
    Both
}
