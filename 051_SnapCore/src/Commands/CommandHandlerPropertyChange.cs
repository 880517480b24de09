using System.ComponentModel;

namespace Snap.Core.Commands
{
    /// <summary>
    /// The change notifications FirstThen, LaunchApplication and LaunchStudentCenter raise, one shared instance per property name.
    /// </summary>
    internal static class CommandHandlerPropertyChange
    {
        /// <summary>
        /// Shared instances reused on each raise. The literal names must match the properties they
        /// report.
        /// </summary>
        public static readonly PropertyChangedEventArgs ActivityName = new PropertyChangedEventArgs("ActivityName");

        public static readonly PropertyChangedEventArgs Application = new PropertyChangedEventArgs("Application");

        public static readonly PropertyChangedEventArgs FirstButtonData = new PropertyChangedEventArgs("FirstButtonData");

        public static readonly PropertyChangedEventArgs LanguageModel = new PropertyChangedEventArgs("LanguageModel");

        public static readonly PropertyChangedEventArgs LaunchActivity = new PropertyChangedEventArgs("LaunchActivity");

        public static readonly PropertyChangedEventArgs SpeakHeaders = new PropertyChangedEventArgs("SpeakHeaders");

        public static readonly PropertyChangedEventArgs ThenButtonData = new PropertyChangedEventArgs("ThenButtonData");

        public static readonly PropertyChangedEventArgs Title = new PropertyChangedEventArgs("Title");
    }
}
