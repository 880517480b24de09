/*
 * Contract returning firmware version text; TestConnectionCommand treats any non-empty text as
 * connected.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IGetFirmwareVersionCommand
    {
        Task<string> Execute();
    }
}
