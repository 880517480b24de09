/*
 * Defines the layout choices for a cell that holds a text child and an image child, along with the
 * delegate a layout routine works through. The delegate exposes alignment, layout, spacing and
 * image settings. It measures each child within an available size, adds or removes a child, and
 * places a child in a rectangle.
 */
using Snap.Core.Common;
using Briteza.DataStructures;

namespace Snap.Core.Common;

/// <summary>
/// Selects which child a measure, add/remove or position call acts on.
/// </summary>
public enum SmartSymChild
{
    Text,
    Image
}

public enum SmartSymLayout
{
    TextTopImageBottom,
    TextBottomImageTop,
    TextLeftImageRight,
    TextRightImageLeft,
    TextOnly,
    ImageOnly,
    ContentOnly,
    Caption,
    ImagePreferred
}

public enum RelativeElementPlacement
{
    Beginning,
    Middle,
    End,
    NearBorder
}

public interface ISmartSymLayoutProperties
{
    BritezaHorizontalAlignment HorizontalAlignment { get; }
    BritezaVerticalAlignment VerticalAlignment { get; }

    SmartSymLayout SmartSymLayout { get; }
    RelativeElementPlacement RelativeElementPlacement { get; }

    float Spacing { get; }
    float ImageRatio { get; }
    float ImagePadding { get; }

    bool HasText { get; }
    bool HasImage { get; }
}

public interface ISmartSymLayoutDelegate : ISmartSymLayoutProperties
{
    BritezaSize MeasureText(BritezaSize availableSize, out bool autosized);
    BritezaSize MeasureImage(BritezaSize availableSize);
    void AddRemoveChild(SmartSymChild child, bool add);
    void PositionChild(SmartSymChild child, BritezaRect rect);
}
