/*
 * Contract for discarding pending serial input; ClearReadBufferCommand does this with one read.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IClearReadBufferCommand
    {
        Task Execute();
    }
}
