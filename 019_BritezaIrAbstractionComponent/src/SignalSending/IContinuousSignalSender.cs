using System.Threading;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.SignalSending
{
    /// <summary>
    /// Start and Stop form a pair, so sending continues until Stop is called. SendSignalForDuration
    /// needs no Stop and also takes a cancellation token.
    /// </summary>
    public interface IContinuousSignalSender : IAsyncDisposable
    {
        /// <summary>
        /// Start continuously sending a signal until the StopContinuousSending method is called.
        /// </summary>
        /// <param name="signal">Ir signal to send.</param>
        Task StartContinuousSending(string signal);

        /// <summary>
        /// Stop continuously sending the signal.
        /// </summary>
        Task StopContinuousSending();

        /// <summary>
        /// Send signal for specified duration.
        /// </summary>
        /// <param name="signal">The signal to be sent.</param>
        /// <param name="sendDurationMs">The signal will be sent for this duration.</param>
        Task SendSignalForDuration(string signal, int sendDurationMs, CancellationToken ct = default);
    }
}
