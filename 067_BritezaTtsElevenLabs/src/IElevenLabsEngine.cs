using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
///     Provides TTS synthesis implementation using the ElevenLabs streaming API.
///     Supports real-time audio streaming with voice customization and advanced audio processing features.
/// </summary>
[PublicAPI]
public interface IElevenLabsEngine : ITtsEngine
{
    /// <summary>
    ///     Validates the API key and tests connectivity to the ElevenLabs service.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A task that returns scopes if the API key is valid and credentials are accessible.</returns>
    /// <exception cref="InvalidOperationException">Thrown when authentication fails (invalid API key).</exception>
    /// <exception cref="HttpRequestException">Thrown when there are network connectivity issues.</exception>
    /// <remarks>
    ///     This method makes a lightweight API call to verify that the configured API key has sufficient privileges and
    ///     is valid with the ElevenLabs service. It uses the user endpoint which is available on all valid API keys.
    /// </remarks>
    Task<ElevenLabsApiScopes> ValidateApiKeyAsync(CancellationToken cancellationToken = default);

    /// <summary>
    ///     Gets information about the current user account including subscription details.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A task that returns the user information including usage statistics and subscription level.</returns>
    /// <exception cref="InvalidOperationException">Thrown when authentication fails or user data cannot be retrieved.</exception>
    /// <exception cref="HttpRequestException">Thrown when there are network connectivity issues.</exception>
    Task<IElevenLabsUserInfo> GetUserInfoAsync(CancellationToken cancellationToken = default);
}
