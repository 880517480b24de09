/*
 * Immutable record of which chip type was connected on which port number.
 */
using Briteza.IrAbstractionComponent.Routing;

namespace Briteza.IrAbstractionComponent.Connection
{
    public class ConnectionInfo : IConnectionInfo
    {
        public ConnectionInfo(ChipType chipType, int portNumber)
        {
            ChipType = chipType;
            PortNumber = portNumber;
        }

        /// <summary>
        /// Leaves ChipType and PortNumber at their defaults.
        /// </summary>
        internal ConnectionInfo() { }

        public ChipType ChipType { get; }
        public int PortNumber { get; }
    }
}
