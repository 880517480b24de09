namespace Snap.Core.Common;

/// <summary>
/// Line thickness of the access method highlight; stored as a number (Medium, the default, is 1).
/// </summary>
public enum AccessMethodHighlightThickness
{
    Thin,
    Medium,
    Heavy
}
