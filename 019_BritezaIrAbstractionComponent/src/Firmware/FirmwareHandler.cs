/*
 * Runs firmware queries and updates through a command factory. A version read is always preceded
 * by clearing the read buffer.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Commands;

namespace Briteza.IrAbstractionComponent.Firmware
{
    internal class FirmwareHandler : IFirmwareHandler
    {
        private readonly ICommandFactory _commandFactory;

        public FirmwareHandler(ICommandFactory commandFactory)
        {
            _commandFactory = commandFactory ?? throw new System.ArgumentNullException();
        }

        public async Task<string> GetFirmwareVersion()
        {
            // Clearing first keeps bytes left in the read buffer from being taken as part of the
            // version reply.
            await _commandFactory.CreateClearReadBufferCommand().Execute();
            return await _commandFactory.CreateGetFirmwareVersionCommand().Execute();
        }

        public async Task UpdateFirmware()
        {
            await _commandFactory.CreateUpdateFirmwareCommand().Execute();
        }
    }
}
