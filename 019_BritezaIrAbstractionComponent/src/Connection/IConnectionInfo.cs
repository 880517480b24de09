/*
 * Read-only description of a connection: which chip type on which port.
 */
using Briteza.IrAbstractionComponent.Routing;

namespace Briteza.IrAbstractionComponent.Connection
{
    public interface IConnectionInfo
    {
        ChipType ChipType { get; }
        int PortNumber { get; }
    }
}
