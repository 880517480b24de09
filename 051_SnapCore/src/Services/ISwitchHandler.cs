/*
 * Receives a switch event as an int id and pressed flag.
 */
namespace Snap.Core.Services
{
    public interface ISwitchHandler
    {
        void OnSwitchEvent(int id, bool pressed);
    }
}
