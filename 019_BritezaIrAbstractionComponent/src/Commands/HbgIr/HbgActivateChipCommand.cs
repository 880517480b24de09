/*
 * Writes a single zero byte to the HBG device and then waits 50 ms. The HBG firmware, send and
 * learning commands run this before writing their own frames.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgActivateChipCommand : IActivateChipCommand
    {
        /// <summary>
        /// Milliseconds passed to Task.Delay after the zero byte is written.
        /// </summary>
        private const int AfterActivationWaitTime = 50;

        private readonly ISerialPortWrapper _serialPortWrapper;

        public HbgActivateChipCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
        }

        public async Task Execute()
        {
            await _serialPortWrapper.Write(new byte[] { 0x00 });
            await Task.Delay(AfterActivationWaitTime);
        }
    }
}
