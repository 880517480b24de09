/*
 * Relays key-down, key-up and character input to subscribers. An optional KeyboardFilter can veto
 * each event, and with no filter set, every event is passed on.
 */
using System;

namespace Snap.Core.Services.Impl
{
    public class KeyboardService : IKeyboardService
    {
        public IKeyboardFilter KeyboardFilter { get; set; }
        public event EventHandler<IKeyEvent> KeyDownEvent;
        public event EventHandler<IKeyEvent> KeyUpEvent;
        public event EventHandler<ICharacterEvent> CharacterReceivedEvent;

        public void KeyDown(IKeyEvent args)
        {
            // A filter returning false drops the event for all subscribers.
            if (KeyboardFilter?.CanHandleKeyEvent(args) ?? true)
                KeyDownEvent?.Invoke(this, args);
        }

        public void KeyUp(IKeyEvent args)
        {
            if (KeyboardFilter?.CanHandleKeyEvent(args) ?? true)
                KeyUpEvent?.Invoke(this, args);
        }

        public void CharacterReceived(ICharacterEvent args)
        {
            if (KeyboardFilter?.CanHandleCharacterEvent(args) ?? true)
                CharacterReceivedEvent?.Invoke(this, args);
        }
    }
}
