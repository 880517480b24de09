/*
 * Adds Info and Error helpers to any logger; they drop messages below one shared level before
 * calling Log. The level is static, so calling SetLogLevel on any logger changes it for all of
 * them. It starts at Error, so Info output is dropped until the level is set to Verbose.
 */
namespace Briteza.AccessIt
{
    public enum AccessItLogLevel
    {
        Verbose,
        Error
    }

    public interface IAccessItLogger
    {
        void Log(string message);
    }

    public static class IAccessItLoggerExtensions
    {
        static AccessItLogLevel LogLevel { get; set; } = AccessItLogLevel.Error;

        public static void SetLogLevel(this IAccessItLogger logger, AccessItLogLevel level)
        {
            LogLevel = level;
        }

        public static void Info(this IAccessItLogger logger, string message)
        {
            logger.TryLog(message, AccessItLogLevel.Verbose);
        }
        public static void Error(this IAccessItLogger logger, string message)
        {
            logger.TryLog(message, AccessItLogLevel.Error);
        }

        private static void TryLog(this IAccessItLogger logger, string message, AccessItLogLevel level)
        {
            if (logger == null)
                return;

            // Verbose sorts before Error, so Error messages pass at either level; a null logger is
            // skipped.
            if (level < LogLevel)
                return;

            logger.Log(message);
        }
    }
}
