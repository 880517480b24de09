/*
 * Firmware update for the Gewa chip does nothing: Execute returns TaskUtilities.CompletedTask and
 * touches neither the port nor the device.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaUpdateFirmwareCommand : IUpdateFirmwareCommand
    {
        #region IUpdateFirmwareCommand

        public Task Execute()
        {
            return TaskUtilities.CompletedTask();
        }

        #endregion
    }
}
