/*
 * Implements the SAPI notify sink by forwarding each Notify call to the ISink given at
 * construction, if any.
 */
namespace Briteza.Tts.Net
{
    internal class NetSapiNotifySink : Interop.SpeechLib.ISpNotifySink
    {
        public NetSapiNotifySink(ISink ddelegate)
        {
            _delegate = ddelegate;
        }

        public void Notify()
        {
            _delegate?.OnNotifySink();
        }

        private ISink _delegate;

        public interface ISink
        {
            void OnNotifySink();
        }
    }
}
