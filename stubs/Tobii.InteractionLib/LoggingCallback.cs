// Stand-in for the Tobii interaction library (device SDK): receives the library's log messages.
namespace Tobii.InteractionLib
{
    public delegate void LoggingCallback(LoggingLevel level, string text);
}
