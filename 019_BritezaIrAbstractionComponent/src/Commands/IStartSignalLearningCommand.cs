/*
 * Contract for putting the device into signal learning mode, asynchronously.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IStartSignalLearningCommand
    {
        Task Execute();
    }
}
