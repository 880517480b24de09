/*
 * Contract for an argument-free asynchronous command that exits an operation.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IExitOperationCommand
    {
        Task Execute();
    }
}
