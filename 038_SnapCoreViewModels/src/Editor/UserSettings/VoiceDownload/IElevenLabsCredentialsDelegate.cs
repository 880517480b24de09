namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// The credentials delegate of the ElevenLabs voice account, resolved from the container so
    /// the account view model gets the registered one.
    /// </summary>
    public interface IElevenLabsCredentialsDelegate : ICredentialsDelegate
    {
    }
}
