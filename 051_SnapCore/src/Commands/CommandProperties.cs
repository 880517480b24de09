using System.ComponentModel;

namespace Snap.Core.Commands
{
    /// <summary>
    /// The change notifications ConditionalNavigation, CopyMessageWindowToButton, DebugCommand and DoMessage raise, one shared instance per property name.
    /// </summary>
    internal static class CommandProperties
    {
        public static readonly PropertyChangedEventArgs CommandFlags = new PropertyChangedEventArgs("CommandFlags");

        public static readonly PropertyChangedEventArgs ConditionalActions = new PropertyChangedEventArgs("ConditionalActions");

        public static readonly PropertyChangedEventArgs CopyToActionsOption = new PropertyChangedEventArgs("CopyToActionsOption");

        public static readonly PropertyChangedEventArgs DebugMessage = new PropertyChangedEventArgs("DebugMessage");

        public static readonly PropertyChangedEventArgs MessageAction = new PropertyChangedEventArgs("MessageAction");
    }
}
