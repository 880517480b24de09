/*
 * Asynchronously checks installation requirements for a downloadable TTS voice.
 */
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    public interface IVoiceInstallationRequirements
    {
        Task<bool> CheckAsync(IDownloadableTtsVoiceInfo ttsVoiceInfo);
    }
}
