/*
 * Declares keyboard input as three entry methods, KeyDown, KeyUp and CharacterReceived, paired by
 * argument type with three events, plus a settable filter.
 */
using System;

namespace Snap.Core.Services
{
    public interface IKeyboardService
    {
        event EventHandler<IKeyEvent> KeyDownEvent;
        event EventHandler<IKeyEvent> KeyUpEvent;
        event EventHandler<ICharacterEvent> CharacterReceivedEvent;
        IKeyboardFilter KeyboardFilter { get; set; }
        void KeyDown(IKeyEvent args);
        void KeyUp(IKeyEvent args);
        void CharacterReceived(ICharacterEvent args);
    }
}
