using System.ComponentModel;

namespace Snap.Core.Commands
{
    /// <summary>
    /// The change notifications OpenKeyboard, PlayYouTubeVideo and Script raise, one shared instance per property name.
    /// </summary>
    internal static class ButtonDataproperty
    {
        /// <summary>
        /// Shared so that raising a change allocates nothing. The names are literals, so renaming a
        /// property leaves them stale.
        /// </summary>
        public static readonly PropertyChangedEventArgs CommandFlags = new PropertyChangedEventArgs("CommandFlags");

        public static readonly PropertyChangedEventArgs EndTime = new PropertyChangedEventArgs("EndTime");

        public static readonly PropertyChangedEventArgs IsVisit = new PropertyChangedEventArgs("IsVisit");

        public static readonly PropertyChangedEventArgs LanguageModel = new PropertyChangedEventArgs("LanguageModel");

        /// <summary>
        /// Raised for the script text, one shared instance like the rest.
        /// </summary>
        public static readonly PropertyChangedEventArgs ScriptLines = new PropertyChangedEventArgs("ScriptLines");

        public static readonly PropertyChangedEventArgs StartTime = new PropertyChangedEventArgs("StartTime");

        public static readonly PropertyChangedEventArgs Title = new PropertyChangedEventArgs("Title");

        public static readonly PropertyChangedEventArgs Url = new PropertyChangedEventArgs("Url");

        public static readonly PropertyChangedEventArgs VideoCompleteAction = new PropertyChangedEventArgs("VideoCompleteAction");

        public static readonly PropertyChangedEventArgs VideoDetails = new PropertyChangedEventArgs("VideoDetails");

        public static readonly PropertyChangedEventArgs VideoId = new PropertyChangedEventArgs("VideoId");
    }
}
