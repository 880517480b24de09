/*
 * Audio jack states with fixed values 0 to 3, starting with Unknown.
 */
namespace Snap.Windows.Adapter.Contracts.I110
{
    public enum AdapterAudioJackState
    {
        Unknown = 0,
        Unplugged = 1,
        Plugged = 2,
        Disabled = 3,
    }
}
