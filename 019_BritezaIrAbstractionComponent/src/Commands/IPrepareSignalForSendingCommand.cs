/*
 * Contract that turns a signal string into the bytes that send commands accept.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IPrepareSignalForSendingCommand
    {
        Task<byte[]> Execute(string signal);
    }
}
