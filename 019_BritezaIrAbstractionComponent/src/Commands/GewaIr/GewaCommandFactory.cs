/*
 * Builds the Gewa variant of every command behind ICommandFactory. All port-based commands share
 * the one serial port wrapper given to the constructor. The constructor also creates one
 * GewaSignalFormatConverter and one GewaCommandResponseValidator, which every command built here
 * reuses. The exit, connect and test-connection commands receive the factory itself so they can
 * create further commands. Every Create call returns a new instance, except
 * CreateStartSendContinuousCommand, which throws.
 */
using System;
using Briteza.IrAbstractionComponent.Commands.CommonImpl;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.GewaIr;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaCommandFactory : ICommandFactory
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ISignalFormatConverter _signalFormatConverter;
        private readonly ICommandResponseValidator _commandResponseValidator;
        /// <summary>
        /// Optional; no null check is made. It is forwarded to the validator and to the exit
        /// command.
        /// </summary>
        private readonly ILogger _logger;

        public GewaCommandFactory(ISerialPortWrapper serialPortWrapper, ILogger logger)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
            _logger = logger;
            _signalFormatConverter = new GewaSignalFormatConverter();
            // Created once here, so every send command from this factory shares the same validator
            // instance.
            _commandResponseValidator = new GewaCommandResponseValidator(_logger);
        }

        public IActivateChipCommand CreateActivateChipCommand()
        {
            return new GewaActivateChipCommand();  // not used by GewaIr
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
            // The exit command gets this factory, so its confirmation polls use
            // CreateGetFirmwareVersionCommand from here.
            return new GewaExitOperationCommand(this, _logger);
        }

        public ISendSignalCommand CreateSendSignalCommand()
        {
            return new GewaSendSignalCommand(_serialPortWrapper, _commandResponseValidator);
        }

        public IStartSendContinuousCommand CreateStartSendContinuousCommand()
        {
            // Throws NotImplementedException; no code path for Gewa may call this.
            throw new NotImplementedException("CreateStartSendContinuousCommand should not be used for Gewa");
        }

        public IPrepareSignalForSendingCommand CreatePrepareSignalForSending()
        {
            return new GewaPrepareSignalForSendingCommand(_signalFormatConverter);
        }

        public IConnectAtPortCommand CreateConnectAtPortCommand()
        {
            // Gewa connects with 9600 where the HBG factory passes 19200. The factory is also
            // passed along so the connect command can build more commands.
            return new ConnectAtPortCommand(_serialPortWrapper, this, 9600);
        }

        public ITestConnectionCommand CreateTestConnectionCommand()
        {
            // Gets this factory for building the commands the test runs.
            return new TestConnectionCommand(_serialPortWrapper, this);
        }

        public IGetFirmwareVersionCommand CreateGetFirmwareVersionCommand()
        {
            return new GewaGetFirmwareVersionCommand(_serialPortWrapper);
        }

        public IStartSignalLearningCommand CreateStartSignalLearningCommand()
        {
            return new GewaStartSignalLearningCommand(_serialPortWrapper);
        }

        public IConstructLearnedSignalCommand CreateConstructLearnedSignalCommand()
        {
            // Needs no port, because it only decodes bytes it is given.
            return new GewaConstructLearnedSignalCommand();
        }

        public IRetrieveLearnedSignalCommand CreateRetrieveLearnedSignalCommand()
        {
            // Unlike the HBG and BritezaMicro versions, retrieving a learned signal needs the
            // port.
            return new GewaRetrieveLearnedSignalCommand(_serialPortWrapper);
        }

        public IUpdateFirmwareCommand CreateUpdateFirmwareCommand()
        {
            return new GewaUpdateFirmwareCommand();  // not used by GewaIr
        }
    }
}
