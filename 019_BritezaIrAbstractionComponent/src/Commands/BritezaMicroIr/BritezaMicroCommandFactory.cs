/*
 * Builds the command objects for a BritezaMicro chip, all bound to the same serial port wrapper.
 * One signal format converter and one response validator are created per factory and shared by
 * every command that needs them. The common connect and test commands also receive the factory
 * itself. Continuous sending is not offered for this chip type.
 */
using System;
using Briteza.IrAbstractionComponent.Commands.CommonImpl;
using Briteza.IrAbstractionComponent.Commands.BritezaMicroIr;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    internal class BritezaMicroCommandFactory : ICommandFactory
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ISignalFormatConverter _signalFormatConverter;
        private readonly ICommandResponseValidator _commandResponseValidator;
        private readonly ILogger _logger;

        public BritezaMicroCommandFactory(ISerialPortWrapper serialPortWrapper, ILogger logger)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _logger = logger;
            // Created once here rather than per command, so every command from this factory shares
            // the same converter and validator instances.
            _signalFormatConverter = new BritezaMicroSignalFormatConverter();
            // The validator gets the logger, which may be null, because the constructor does not
            // check it.
            _commandResponseValidator = new BritezaMicroCommandResponseValidator(_logger);
        }

        public IActivateChipCommand CreateActivateChipCommand()
        {
            return new BritezaMicroActivateChipCommand(_serialPortWrapper, _commandResponseValidator);
        }

        public IClosePortCommand CreateClosePortCommand()
        {
            return new ClosePortCommand(_serialPortWrapper);
        }

        public IClearReadBufferCommand CreateClearReadBufferCommand()
        {
            return new ClearReadBufferCommand(_serialPortWrapper);
        }

        public IPrepareSignalForSendingCommand CreatePrepareSignalForSending()
        {
            return new BritezaMicroPrepareSignalForSendingCommand(_signalFormatConverter);
        }

        public IConnectAtPortCommand CreateConnectAtPortCommand()
        {
            // The connect command receives this factory and the fixed value 19200, so it builds
            // its follow-up commands for the same chip type.
            return new ConnectAtPortCommand(_serialPortWrapper, this, 19200);
        }

        public IConstructLearnedSignalCommand CreateConstructLearnedSignalCommand()
        {
            // Takes no port or validator; of the learning commands, only StartSignalLearning works
            // through the serial port.
            return new BritezaMicroConstructLearnedSignalCommand();
        }

        public IExitOperationCommand CreateExitOperationCommand()
        {
            // Exit is the only BritezaMicro command here that also receives the logger.
            return new BritezaMicroExitOperationCommand(_serialPortWrapper, _commandResponseValidator, _logger);
        }

        public IGetFirmwareVersionCommand CreateGetFirmwareVersionCommand()
        {
            return new BritezaMicroGetFirmwareVersionCommand(_serialPortWrapper);
        }

        public IOpenPortCommand CreateOpenPortCommand()
        {
            return new OpenPortCommand(_serialPortWrapper);
        }

        public IRetrieveLearnedSignalCommand CreateRetrieveLearnedSignalCommand()
        {
            return new BritezaMicroRetrieveLearnedSignalCommand();
        }

        public ISendSignalCommand CreateSendSignalCommand()
        {
            return new BritezaMicroSendSignalCommand(_serialPortWrapper, _commandResponseValidator);
        }

        public IStartSendContinuousCommand CreateStartSendContinuousCommand()
        {
            // Throws whenever it is called, so callers must not request continuous sending for
            // this chip type.
            throw new NotImplementedException($"{nameof(CreateStartSendContinuousCommand)} should not be used for BritezaMicro");
        }

        public IStartSignalLearningCommand CreateStartSignalLearningCommand()
        {
            return new BritezaMicroStartSignalLearningCommand(_serialPortWrapper, _commandResponseValidator);
        }

        public ITestConnectionCommand CreateTestConnectionCommand()
        {
            // Like the connect command, the test command gets this factory so it uses the
            // BritezaMicro variants of other commands.
            return new TestConnectionCommand(_serialPortWrapper, this);
        }

        public IUpdateFirmwareCommand CreateUpdateFirmwareCommand()
        {
            return new BritezaMicroUpdateFirmwareCommand(_serialPortWrapper, _commandResponseValidator);
        }
    }
}
