/*
 * Tracked eye values, numbered 0 to 3 from None through Both.
 */
namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterTrackedEye
    {
        None,
        Left,
        Right,
        Both
    }
}
