/*
 * Contract for starting continuous sending of a prepared signal byte array.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IStartSendContinuousCommand
    {
        Task Execute(byte[] preparedSignal);
    }
}
