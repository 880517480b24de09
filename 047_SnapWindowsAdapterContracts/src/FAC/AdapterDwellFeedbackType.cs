namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterDwellFeedbackType
    {
        Invalid = -1,
        ShrinkingDot = 0,
        Clock = 1,
        Invisible = 2,
        Static = 3,
        GrowingRing = 4,
        WaterFilling = 5,
    }
}
