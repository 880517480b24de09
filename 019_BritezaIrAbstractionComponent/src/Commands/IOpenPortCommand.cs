/*
 * Contract for opening a serial port by number at a given baud rate.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    internal interface IOpenPortCommand
    {
        Task Execute(int portNumber, int baudRate);
    }
}
