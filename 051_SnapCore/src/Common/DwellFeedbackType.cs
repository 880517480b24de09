namespace Snap.Core.Common;

/// <summary>
/// How a dwell selection shows its progress; the values match AdapterDwellFeedbackType.
/// </summary>
public enum DwellFeedbackType
{
    Invalid = -1,
    ShrinkingDot = 0,
    Clock = 1,
    Invisible = 2,
    Static = 3,
    GrowingRing = 4,
    WaterFilling = 5,
    None = 6,
}
