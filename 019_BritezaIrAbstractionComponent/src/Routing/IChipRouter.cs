using Briteza.IrAbstractionComponent.Firmware;
using Briteza.IrAbstractionComponent.SignalLearning;
using Briteza.IrAbstractionComponent.SignalSending;

namespace Briteza.IrAbstractionComponent.Routing
{
    /// <summary>
    /// Learning, sending, continuous sending and firmware operations, each passed on to the handler
    /// built for the connected chip.
    /// </summary>
    internal interface IChipRouter : ISignalLearner, ISignalSender, IContinuousSignalSender, IFirmwareHandler
    {
    }
}
