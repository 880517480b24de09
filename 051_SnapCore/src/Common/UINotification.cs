/*
 * Immutable message with a display duration, created only through three factories that fix the
 * duration at 2, 5 or 10 seconds.
 */
using System;


namespace Snap.Core.Common
{
    public sealed class UINotification
    {
        /// <summary>
        /// Private, so every instance gets one of the fixed durations defined below.
        /// </summary>
        private UINotification(string message, TimeSpan timeToNotify)
        {
            MessageText = message;
            TimeToNotify = timeToNotify;
        }

        public string MessageText { get; }

        public TimeSpan TimeToNotify { get; }

        public static UINotification CreateShort(string message)
        {
            return new UINotification(message, TimeSpan.FromSeconds(ShortDuration));
        }

        public static UINotification Create(string message)
        {
            return new UINotification(message, TimeSpan.FromSeconds(NormalDuration));
        }

        public static UINotification CreateLong(string message)
        {
            return new UINotification(message, TimeSpan.FromSeconds(LongDuration));
        }

        /// <summary>
        /// These are whole seconds, converted with TimeSpan.FromSeconds in the factories.
        /// </summary>
        private const int ShortDuration = 2;

        private const int NormalDuration = 5;

        private const int LongDuration = 10;
    }
}
