/*
 * Contract for firmware update; the Gewa implementation completes without doing anything.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IUpdateFirmwareCommand
    {
        Task Execute();
    }
}
