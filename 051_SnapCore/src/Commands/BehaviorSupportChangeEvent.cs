using System.ComponentModel;

namespace Snap.Core.Commands
{
    /// <summary>
    /// The change notifications SwitchPageSet and VisualTimer raise, one shared instance per property name.
    /// </summary>
    internal static class BehaviorSupportChangeEvent
    {
        /// <summary>
        /// Shared instances, so raising a change allocates nothing. The names are string literals,
        /// not nameof, so renaming a property does not update them.
        /// </summary>
        public static readonly PropertyChangedEventArgs AskForTime = new PropertyChangedEventArgs("AskForTime");

        public static readonly PropertyChangedEventArgs CommandFlags = new PropertyChangedEventArgs("CommandFlags");

        public static readonly PropertyChangedEventArgs LanguageModel = new PropertyChangedEventArgs("LanguageModel");

        public static readonly PropertyChangedEventArgs PageSetId = new PropertyChangedEventArgs("PageSetId");

        public static readonly PropertyChangedEventArgs PlayAlarm = new PropertyChangedEventArgs("PlayAlarm");

        public static readonly PropertyChangedEventArgs TimeInMinutes = new PropertyChangedEventArgs("TimeInMinutes");
    }
}
