using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;

namespace Briteza.IrAbstractionComponent.SignalSending
{
    /// <summary>
    /// Signals are space-separated Pronto codes. SendSignal, SendSignalRepeated and SendSignalMacro
    /// document PortClosedOrUnavailableException; SendDelay documents no exception. Every call
    /// takes an optional cancellation token, and disposal goes through this package's own
    /// IAsyncDisposable.
    /// </summary>
    public interface ISignalSender : IAsyncDisposable
    {
        /// <summary>
        /// Sends an IR signal.
        /// </summary>
        /// <param name="signal">
        /// Space separated pronto code.
        /// </param>
        /// <exception cref="PortClosedOrUnavailableException"></exception>
        Task SendSignal(string signal, CancellationToken ct = default);

        /// <summary>
        /// Sends an IR signal repeatedly synchronously.
        /// </summary>
        /// <param name="signal">
        /// Space separated pronto code.
        /// </param>
        /// <param name="repeatCount">The number of times to repeat sending the signal.</param>
        /// <exception cref="PortClosedOrUnavailableException"></exception>
        Task SendSignalRepeated(string signal, int repeatCount, CancellationToken ct = default);

        /// <summary>
        /// Transmit multiple signals to the connected BRITEZA-Micro IC.
        /// </summary>
        /// <param name="signals">List of Pronto codes to transmit</param>
        /// <exception cref="PortClosedOrUnavailableException"></exception>
        Task SendSignalMacro(IEnumerable<string> signals, CancellationToken ct = default);

        /// <summary>
        /// Send a delay to the device. This adds a pause of the specified duration between signals being sent. 
        /// </summary>
        /// <param name="delayMs">The duration of the delay.</param>
        Task SendDelay(int delayMs, CancellationToken ct = default);
    }
}
