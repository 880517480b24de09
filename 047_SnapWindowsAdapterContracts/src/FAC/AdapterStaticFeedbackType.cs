/*
 * Static feedback kinds. Normal aliases PulsatingDot (1) and Subtle aliases Invisible (0).
 */
namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterStaticFeedbackType
    {
        Invalid = -1,
        Invisible = 0,
        PulsatingDot = 1,
        Normal = PulsatingDot,
        Subtle = Invisible,
    }
}
