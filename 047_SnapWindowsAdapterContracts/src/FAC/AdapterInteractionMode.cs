namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterInteractionMode
    {
        On,
        Off,
        Paused,
        Access = On,
    }
}
