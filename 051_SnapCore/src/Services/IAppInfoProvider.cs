namespace Snap.Core.Services
{
    /// <summary>
    /// The platform's id of the installed app.
    /// </summary>
    public interface IAppInfoProvider
    {
        string AppId { get; }
    }
}
