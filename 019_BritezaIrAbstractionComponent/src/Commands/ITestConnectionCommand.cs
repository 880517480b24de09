using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Commands
{
    /// <summary>
    /// The implementation returns false, rather than throwing, when the port is closed or the chip
    /// gives no version.
    /// </summary>
    internal interface ITestConnectionCommand
    {
        /// <summary>
        /// Tests a connection on a given COM port.
        /// </summary>
        /// <returns>
        /// If the connection test is successful the port is left open. Otherwise the port will be closed.
        /// </returns>
        Task<bool> Execute();
    }
}
