namespace PelteMex.AtlasCore.Services.Logging.Perf
{
    /// <summary>
    /// A receiver of the app's performance events, added to the app's perf event manager at
    /// start-up.
    /// </summary>
    public interface IPerfEventHandler
    {
    }
}
