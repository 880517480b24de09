using System.Threading.Tasks;

namespace Snap.Core.Tts
{
    /// <summary>
    /// Adds an Welderia MOV login to the shared voice account client contract.
    /// </summary>
    public interface IWelderiaMovClient : IVoiceAccountClient
    {
        Task<WelderiaMovLoginResult> TryLoginAsync(string username, string password);
    }
}
