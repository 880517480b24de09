/*
 * Passes each switch press or release, with its id, to any SwitchEvent subscribers; none means
 * no-op.
 */
namespace Snap.Core.Services.Impl
{
    public class SwitchService : ISwitchHandler, ISwitchService
    {
        public event SwitchEventHandler SwitchEvent;

        public void OnSwitchEvent(int id, bool pressed)
        {
            SwitchEvent?.Invoke(id, pressed);
        }
    }
}
