using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    /// <summary>
    /// Input is the raw learned byte list; output is the editable signal string.
    /// </summary>
    internal interface IConstructLearnedSignalCommand
    {
        /// <summary>
        /// Construct a valid learned signal ready for editing
        /// </summary>
        Task<string> Execute(List<byte> initialSignal);
    }
}
