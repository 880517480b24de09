/*
 * Puts the HBG device into learning mode by activating the chip and then writing a command-6
 * frame. It does not read a reply, so success only means the writes finished.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities.HbgIr;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgStartSignalLearningCommand : IStartSignalLearningCommand
    {
        private readonly ICommandFactory _commandFactory;
        private readonly ISerialPortWrapper _serialPortWrapper;

        public HbgStartSignalLearningCommand(ISerialPortWrapper serialPortWrapper, ICommandFactory commandFactory)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _commandFactory = commandFactory ?? throw new ArgumentNullException();
        }

        public async Task Execute()
        {
            await _commandFactory.CreateActivateChipCommand().Execute();
            // Command 6 with no payload.
            byte[] startSignalLearning = HbgCommandFrameCreator.CreateCommandFrame(6);
            await _serialPortWrapper.Write(startSignalLearning);
        }
    }
}
