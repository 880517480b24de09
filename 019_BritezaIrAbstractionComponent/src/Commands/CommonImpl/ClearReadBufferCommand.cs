/*
 * Drains pending serial input by doing one read through the wrapper and throwing away whatever it
 * returns, so later replies are not mixed with leftover bytes.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Commands.CommonImpl
{
    internal class ClearReadBufferCommand : IClearReadBufferCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;

        #region Construction

        public ClearReadBufferCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
        }

        #endregion

        #region IClearReadBufferCommand

        public async Task Execute()
        {
            try
            {
                // The returned bytes are discarded, and any exception from the read is swallowed,
                // so this command never fails, even on a closed port or an empty buffer.
                await _serialPortWrapper.Read();
            }
            catch
            {
                // ignored
            }
        }

        #endregion
    }
}
