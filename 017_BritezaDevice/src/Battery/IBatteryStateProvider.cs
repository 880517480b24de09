/*
 * Disposable source of the current battery state, with an event carrying each new state.
 */
using System;

namespace Briteza.Device.Battery
{
    public interface IBatteryStateProvider : IDisposable
    {
        event EventHandler<IBatteryState> BatteryStateChanged;
        IBatteryState CurrentState { get; }
    }
}
