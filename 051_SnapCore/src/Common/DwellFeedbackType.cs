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
    Static = Invisible,
    GrowingRing = ShrinkingDot,
    WaterFilling = Clock,
    None = Invalid,
}
