using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    /// <summary>
    /// The Gewa implementation returns null on every failure instead of throwing.
    /// </summary>
    internal interface IRetrieveLearnedSignalCommand
    {
        /// <summary>
        /// Get "raw" signal while in learning mode
        /// </summary>
        Task<List<byte>> Execute(List<byte> signal);
    }
}
