/*
 * Contract for connecting at a numbered port and optionally verifying the link afterwards.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IConnectAtPortCommand
    {
        Task Execute(int portNumber, bool testConnection);
    }
}
