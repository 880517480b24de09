using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    /// <summary>
    /// Stops the current HBG operation by flooding the port. Nothing is read back.
    /// </summary>
    internal class HbgExitOperationCommand : IExitOperationCommand
    {
        // yields no response by the HBG card -> there's no way of knowing whether it has actually been executed
        private const int WaitBeforeExitSignalSending = 200;

        private readonly ISerialPortWrapper _serialPortWrapper;

        public HbgExitOperationCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
        }

        public async Task Execute()
        {
            // new byte[400] is all zeros. The delay that follows is the only pacing.
            await _serialPortWrapper.Write(new byte[400]);
            await Task.Delay(WaitBeforeExitSignalSending);
        }
    }
}
