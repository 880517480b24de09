namespace Snap.Core.Common;

/// <summary>
/// How the item under the access method is highlighted; the same order as BritezaAtlasAccessHighlightType.
/// </summary>
public enum AccessMethodHighlightType
{
    None = 0,
    Outline,
    Overlay,
    Invert,
    Fill,
}
