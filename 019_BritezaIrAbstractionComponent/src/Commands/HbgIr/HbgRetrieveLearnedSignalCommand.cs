/*
 * Returns the learned bytes unchanged as an already completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgRetrieveLearnedSignalCommand : IRetrieveLearnedSignalCommand
    {
        public Task<List<byte>> Execute(List<byte> signal)
        {
            return Task.FromResult(signal);
        }
    }
}
