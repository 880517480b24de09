/*
 * Factory through which commands obtain other commands. For example, ConnectAtPortCommand gets its
 * open, clear-buffer, test and close commands here, and TestConnectionCommand gets the firmware
 * version command. Each method returns a command for one device or serial operation. Whether each
 * call returns a fresh instance or a shared one is decided by the implementation, not by this
 * contract.
 */
namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface ICommandFactory
    {
        IActivateChipCommand CreateActivateChipCommand();

        IOpenPortCommand CreateOpenPortCommand();

        IClosePortCommand CreateClosePortCommand();

        IClearReadBufferCommand CreateClearReadBufferCommand();

        IExitOperationCommand CreateExitOperationCommand();

        ISendSignalCommand CreateSendSignalCommand();

        IStartSendContinuousCommand CreateStartSendContinuousCommand();

        IPrepareSignalForSendingCommand CreatePrepareSignalForSending();

        IConnectAtPortCommand CreateConnectAtPortCommand();

        ITestConnectionCommand CreateTestConnectionCommand();

        IStartSignalLearningCommand CreateStartSignalLearningCommand();

        IConstructLearnedSignalCommand CreateConstructLearnedSignalCommand();

        IRetrieveLearnedSignalCommand CreateRetrieveLearnedSignalCommand();

        IGetFirmwareVersionCommand CreateGetFirmwareVersionCommand();

        IUpdateFirmwareCommand CreateUpdateFirmwareCommand();
    }
}
