/*
 * Publishes switch events to subscribers through a single event.
 */
namespace Snap.Core.Services
{
    public interface ISwitchService
    {
        event SwitchEventHandler SwitchEvent;
    }
}
