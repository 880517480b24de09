/*
 * Completes at once without touching the port, so callers can always run an activate step.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaActivateChipCommand : IActivateChipCommand
    {
        public Task Execute()
        {
            return TaskUtilities.CompletedTask();  // not supported for GewaIr
        }
    }
}
