namespace Snap.Core.Commands
{
    /// <summary>
    /// Something a button does that may take part in visit mode (a visit to another page that
    /// returns after one selection) or extend it.
    /// </summary>
    public interface IVisitModeAction
    {
        bool ExtendsVisitMode { get; }

        bool ParticipatesInVisitMode { get; }
    }
}
