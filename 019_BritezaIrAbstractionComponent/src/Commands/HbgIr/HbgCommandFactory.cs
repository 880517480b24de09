/*
 * Builds the HBG variant of every command behind ICommandFactory, all sharing one serial port
 * wrapper and one HbgSignalFormatConverter. No response validator exists here, since the HBG
 * commands shown check replies themselves or not at all. Several commands receive the factory so
 * they can run an activate-chip step first or chain into other commands. Every Create call returns
 * a new instance.
 */
using Briteza.IrAbstractionComponent.Commands.CommonImpl;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.HbgIr;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgCommandFactory : ICommandFactory
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ISignalFormatConverter _signalFormatConverter;

        public HbgCommandFactory(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
            // Created once and shared by every prepare command this factory makes.
            _signalFormatConverter = new HbgSignalFormatConverter();
        }

        public IActivateChipCommand CreateActivateChipCommand()
        {
            return new HbgActivateChipCommand(_serialPortWrapper);
        }

        public IOpenPortCommand CreateOpenPortCommand()
        {
            return new OpenPortCommand(_serialPortWrapper);
        }

        public IClosePortCommand CreateClosePortCommand()
        {
            return new ClosePortCommand(_serialPortWrapper);
        }

        public IClearReadBufferCommand CreateClearReadBufferCommand()
        {
            return new ClearReadBufferCommand(_serialPortWrapper);
        }

        public IExitOperationCommand CreateExitOperationCommand()
        {
            // This exit writes 400 zero bytes and waits; it reads no reply.
            return new HbgExitOperationCommand(_serialPortWrapper);
        }

        public ISendSignalCommand CreateSendSignalCommand()
        {
            // Sending is built from other factory commands: start continuous send, a delay, then
            // exit.
            return new HbgSendSignalCommand(this);
        }

        public IPrepareSignalForSendingCommand CreatePrepareSignalForSending()
        {
            return new HbgPrepareSignalForSendingCommand(_signalFormatConverter);
        }

        public IConnectAtPortCommand CreateConnectAtPortCommand()
        {
            // HBG passes 19200 where Gewa passes 9600.
            return new ConnectAtPortCommand(_serialPortWrapper, this, 19200);
        }

        public ITestConnectionCommand CreateTestConnectionCommand()
        {
            return new TestConnectionCommand(_serialPortWrapper, this);
        }

        public IStartSignalLearningCommand CreateStartSignalLearningCommand()
        {
            // Gets the factory so it can activate the chip before writing the learning frame.
            return new HbgStartSignalLearningCommand(_serialPortWrapper, this);
        }

        public IConstructLearnedSignalCommand CreateConstructLearnedSignalCommand()
        {
            return new HbgConstructLearnedSignalCommand();
        }

        public IRetrieveLearnedSignalCommand CreateRetrieveLearnedSignalCommand()
        {
            // Needs no port, because learned bytes pass through unchanged.
            return new HbgRetrieveLearnedSignalCommand();
        }

        public IGetFirmwareVersionCommand CreateGetFirmwareVersionCommand()
        {
            // Gets the factory for the activate-chip step before the request.
            return new HbgGetFirmwareVersionCommand(_serialPortWrapper, this);
        }

        public IStartSendContinuousCommand CreateStartSendContinuousCommand()
        {
            // Supported for HBG, unlike Gewa, whose factory throws here.
            return new HbgStartSendContinuousCommand(_serialPortWrapper, this);
        }

        public IUpdateFirmwareCommand CreateUpdateFirmwareCommand()
        {
            return new HbgUpdateFirmwareCommand();
        }
    }
}
