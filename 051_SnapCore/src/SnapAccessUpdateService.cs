/*
 * Runs an access update callback repeatedly through a single UITimer bound to the main thread
 * dispatcher.
 */
namespace Snap.Core
{
    public class SnapAccessUpdateService : Briteza.Access.IBritezaAccessUpdateService
    {
        private readonly Snap.Core.Services.IMainThreadDispatcher _mainThreadDispatcher;
        private Snap.Core.Common.UITimer _timer;

        public SnapAccessUpdateService(Snap.Core.Services.IMainThreadDispatcher mainThreadDispatcher)
        {
            this._mainThreadDispatcher = mainThreadDispatcher;
        }

        public void Start(System.Action update)
        {
            // The timer is created on the first Start and reused after that. Calling Stop before
            // any Start does nothing.
            if (this._timer == null)
                this._timer = new Snap.Core.Common.UITimer(this._mainThreadDispatcher);
            this._timer?.Start(100, update);
        }

        public void Stop()
        {
            this._timer?.Stop();
        }

        protected virtual void OnUpdate()
        {
        }
    }
}
