/*
 * Reports which access method types exist and which can be used right now, and raises a change
 * event whenever the eye tracker's connection state changes. Only GazeSelection depends on the eye
 * tracker for its availability. The wrapper is resolved from CoreIoc on first use and is shared by
 * the availability check and the event wiring.
 */
namespace Snap.Core
{
    public class AccessMethodTypeService : IAccessMethodTypeService
    {
        private System.EventHandler _availableAccessMethodsChanged;
        private Snap.Core.Services.IEyeControlWrapper _eyeControlWrapper;

        private Snap.Core.Services.IEyeControlWrapper EyeControlWrapper => this._eyeControlWrapper ?? (this._eyeControlWrapper = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Services.IEyeControlWrapper>());

        /// <summary>
        /// Each add also hooks the wrapper's connection event and each remove unhooks it, so the
        /// wrapper subscription stays paired with each subscriber.
        /// </summary>
        public event System.EventHandler OnAvailableAccessMethodsChanged
        {
            add
            {
                this._availableAccessMethodsChanged += value;
                this.EyeControlWrapper.OnEyeTrackerConnectionStateChanged += this.OnEyeTrackerOnConnectionStateChanged;
            }
            remove
            {
                this._availableAccessMethodsChanged -= value;
                this.EyeControlWrapper.OnEyeTrackerConnectionStateChanged -= this.OnEyeTrackerOnConnectionStateChanged;
            }
        }

        public virtual System.Collections.Generic.IEnumerable<Briteza.Access.AccessMethodType> GetAllAccessMethods()
        {
            // Yields the enum value 0 first, then six named types, in this fixed order.
            yield return 0;
            yield return Briteza.Access.AccessMethodType.TouchEnter;
            yield return Briteza.Access.AccessMethodType.TouchExit;
            yield return Briteza.Access.AccessMethodType.MouseDwell;
            yield return Briteza.Access.AccessMethodType.Scanning;
            yield return Briteza.Access.AccessMethodType.GazeSelection;
            yield return Briteza.Access.AccessMethodType.AuditoryTouch;
        }

        public virtual bool IsAccessMethodAvailable(Briteza.Access.AccessMethodType accessMethod)
        {
            return accessMethod != Briteza.Access.AccessMethodType.GazeSelection || this.EyeControlWrapper.IsEyeTrackerConnected;
        }

        /// <summary>
        /// The connection flag and sender are ignored. Listeners get a null sender and empty args
        /// and must call IsAccessMethodAvailable again to learn the new state.
        /// </summary>
        private void OnEyeTrackerOnConnectionStateChanged(object sender, bool e)
        {
            this._availableAccessMethodsChanged?.Invoke(null, System.EventArgs.Empty);
        }
    }
}
