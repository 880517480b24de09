using Briteza.Tts;

namespace Snap.Core.Services
{
    /// <summary>
    /// A voice that can be downloaded, from the voice catalogue or a voice account.
    /// </summary>
    public interface IDownloadableTtsVoiceInfo : IDownloadableItemInfo
    {
        string EngineId { get; }

        string LanguageCode { get; }

        string VersionId { get; }

        VoiceAge Age { get; }

        VoiceGender Gender { get; }
    }
}
