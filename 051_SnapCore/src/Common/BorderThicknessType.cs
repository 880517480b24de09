namespace Snap.Core.Common;

/// <summary>
/// The border widths a button offers (BorderThicknessHelper gives their sizes).
/// </summary>
public enum BorderThicknessType
{
    None,
    Thin,
    Medium,
    Heavy
}
