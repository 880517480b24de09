/*
 * Finishes at once without touching the port; updating firmware does nothing for HBG.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgUpdateFirmwareCommand : IUpdateFirmwareCommand
    {
        public Task Execute()
        {
            return TaskUtilities.CompletedTask();
        }
    }
}
