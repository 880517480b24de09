/*
 * Windows control modes. None aliases Unknown (0) and Touch aliases GazeSelection (2).
 */
namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterWindowsControlMode
    {
        Unknown,
        MouseEmulation,
        GazeSelection,
        None = Unknown,
        Touch = GazeSelection,
    }
}
