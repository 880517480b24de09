using Briteza.IrAbstractionComponent.Firmware;
using Briteza.IrAbstractionComponent.SignalLearning;
using Briteza.IrAbstractionComponent.SignalLookup;
using Briteza.IrAbstractionComponent.SignalSending;

namespace Briteza.IrAbstractionComponent.IrHandler
{
    /// <summary>
    /// Public entry point: the chip operations of the router plus the signal library lookups.
    /// </summary>
    public interface IIrHandler : ISignalLearner, ISignalSender, IContinuousSignalSender, IFirmwareHandler, ISignalLibrary
    {
    }
}
