/*
 * Activation methods. None aliases Invalid (-1) and SelectOnGaze aliases Switch (1).
 */
namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterActivationMethod
    {
        Invalid = -1,
        Dwell = 0,
        Switch = 1,
        Blink = 2,
        None = Invalid,
        SelectOnGaze = Switch,
    }
}
