/*
 * Decides whether ElevenLabs voices can be used right now, based on web connectivity and the
 * stored credentials.
 */
using Snap.Core.Common;
using Snap.Core.Services;

namespace Snap.Core.Tts;

public sealed class ElevenLabsVoiceUsagePolicy : IElevenLabsVoiceUsagePolicy
{
    private readonly IWebConnectionStatusService _connectionStatusService;
    private readonly IElevenLabsCredentialsStore _credentialsStore;

    public ElevenLabsVoiceUsagePolicy(
        IElevenLabsCredentialsStore credentialsStore,
        IWebConnectionStatusService connectionStatusService)
    {
        _credentialsStore = credentialsStore;
        _connectionStatusService = connectionStatusService;
    }

    public VoiceUsageVerdict Check()
    {
        // Connectivity is checked first. With no connection the verdict is NotConnected, even when
        // no key is stored.
        if (!_connectionStatusService.IsWebConnectionAvailable())
        {
            return VoiceUsageVerdict.NotConnected;
        }

        // A failed read and a stored password that is null or empty both give NotAuthorized.
        if (!_credentialsStore.TryReadCredentials(out var credentials) || string.IsNullOrEmpty(credentials?.Password))
        {
            return VoiceUsageVerdict.NotAuthorized;
        }

        return VoiceUsageVerdict.Allowed;
    }
}
