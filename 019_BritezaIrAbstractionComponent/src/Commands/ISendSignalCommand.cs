/*
 * Contract for sending prepared signal bytes, with an optional cancellation token that defaults to
 * none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface ISendSignalCommand
    {
        Task Execute(byte[] preparedSignal, CancellationToken ct = default);
    }
}
