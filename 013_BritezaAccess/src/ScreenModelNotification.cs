/*
 * Bit flags for screen-model events, backed by uint; several can arrive in one value. The touch
 * methods test them with HasFlag, treating the Started, Opening and Closing members as the start
 * of a screen change and the Ended, Opened and Closed members as its end.
 */
using System;

namespace Briteza.Access
{
    [Flags]
    public enum ScreenModelNotification : uint
    {
        None = 0,
        PageChangeStarted = (1 << 0),
        PageChangeEnded = (1 << 1),
        ScrollStarted = (1 << 2),
        ScrollEnded = (1 << 3),
        SpeechStarted = (1 << 4),
        SpeechEnded = (1 << 5),
        AccessibleModalOpening = (1 << 6),
        AccessibleModalOpened = (1 << 7),
        AccessibleModalClosing = (1 << 8),
        AccessibleModalClosed = (1 << 9),
        CommandsFinished = (1 << 10),
        SystemButtonSelected = (1 << 11),
        AccessibleItemSelected = (1 << 12),
        RotationStarted = (1 << 13),
        RotationEnded = (1 << 14),
        SizingStarted = (1 << 15),
        SizingEnded = (1 << 16),
        ButtonAccessibilityChanged = (1 << 17),
        ModeChangeStarted = (1 << 18),
        ModeChangeEnded = (1 << 19),
        /// <summary>
        /// All sets every bit, so it also covers the members declared after it.
        /// </summary>
        All = uint.MaxValue,
        AccessPointActivateStringInVocab = (1 << 20),
        ScreenLayoutRootElementHidden = (1 << 21),
        CopyToChanged = (1 << 22),
        TopBarActivityTimerStarted = (1 << 23),
        TopBarActivityTimerEnded = (1 << 24),
    }
}
