/*
 * Current network state plus an event carrying each new state; not disposable.
 */
using System;

namespace Briteza.Device.Network
{
    public interface INetworkStateProvider
    {
        event EventHandler<INetworkConnectionState> NetworkStateChanged;
        INetworkConnectionState CurrentState { get; }
    }
}
