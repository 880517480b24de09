/*
 * Puts the Gewa device into learning mode by writing one frame built from the start-learn code. It
 * checks neither the port state nor any reply, so failures surface only from the wrapper's Write.
 * Collecting the learned data is left to a separate command such as
 * GewaRetrieveLearnedSignalCommand.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities.GewaIr;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaStartSignalLearningCommand : IStartSignalLearningCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;

        #region Construction

        public GewaStartSignalLearningCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
        }

        #endregion

        #region IStartSignalLearningCommand

        public async Task Execute()
        {
            var commandBytes = GewaCommandFrameCreator.CreateCommandFrame(GewaCommunicationConstants.StartLearnCommandCode);
            await _serialPortWrapper.Write(commandBytes);
        }

        #endregion
    }
}
