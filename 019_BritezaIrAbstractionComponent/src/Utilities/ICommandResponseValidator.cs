/*
 * Checks the reply to a just-written command on the given port wrapper; GewaSendSignalCommand
 * calls it right after writing.
 */
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Utilities
{
    internal interface ICommandResponseValidator
    {
        Task ValidateCommandResponse(ISerialPortWrapper serialPortWrapper, CancellationToken ct = default);
    }
}
