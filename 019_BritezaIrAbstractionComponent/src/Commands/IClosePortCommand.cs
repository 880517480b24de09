/*
 * Contract for closing the port; ClosePortCommand skips the close when the port is already closed.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IClosePortCommand
    {
        Task Execute();
    }
}
