/*
 * Contract for an argument-free asynchronous command that activates the chip.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IActivateChipCommand
    {
        Task Execute();
    }
}
