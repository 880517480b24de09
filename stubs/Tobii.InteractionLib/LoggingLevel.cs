// Stand-in for the Tobii interaction library (device SDK): levels of its log messages.
namespace Tobii.InteractionLib
{
    public enum LoggingLevel
    {
        Error,
        Warning,
        Info,
        Debug,
        Trace
    }
}
