// Stand-in for the Tobii interaction library (device SDK): makes a library with no eye tracker behind it.
namespace Tobii.InteractionLib
{
    public static class InteractionLibFactory
    {
        public static IInteractionLib CreateInteractionLib(FieldOfUse fieldOfUse, LoggingCallback logger, LoggingLevel level)
        {
            return new DisconnectedInteractionLib();
        }
    }
}
