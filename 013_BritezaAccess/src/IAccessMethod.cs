/*
 * Contract for an access method: its type and current state, a StateChanged event carrying the
 * previous and new state, Start, Pause and Stop calls, handlers for switch input and screen-model
 * notifications, and disposal.
 */
using System;

namespace Briteza.Access
{
    public delegate void BritezaAccessMethodStateChange(AccessMethodState prevState, AccessMethodState newState);

    public interface IAccessMethod : IDisposable
    {
        AccessMethodType Type { get; }
        AccessMethodState State { get; }

        event BritezaAccessMethodStateChange StateChanged;

        void Start();
        void Pause();
        void Stop();

        void OnSwitchEvent(SwitchInfo switchInfo);
        void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier);
    }
}
