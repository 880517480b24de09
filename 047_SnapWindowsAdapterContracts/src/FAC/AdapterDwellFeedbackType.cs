/*
 * Dwell feedback kinds run from -1 to 2. Static, GrowingRing and WaterFilling alias Invisible,
 * ShrinkingDot and Clock.
 */
namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterDwellFeedbackType
    {
        Invalid = -1,
        ShrinkingDot = 0,
        Clock = 1,
        Invisible = 2,
        Static = Invisible,
        GrowingRing = ShrinkingDot,
        WaterFilling = Clock,
    }
}
