/*
 * Supplies ElevenLabs options built from the stored credentials and the current user's ElevenLabs
 * settings. It rebuilds them whenever the credentials store raises CredentialsChanged. Value
 * returns the most recently built snapshot, and OptionsChanged is raised with the new snapshot
 * after each rebuild. Dispose detaches the handler from the store.
 */
using System;
using Snap.Core.Services;
using Briteza.Tts.ElevenLabs;

namespace Snap.Core.Tts;

internal sealed class ElevenLabsOptionsProvider : IElevenLabsOptionsProvider
{
    private readonly IElevenLabsCredentialsStore _credentialsStore;
    private readonly IUserService _userService;
    private ElevenLabsOptions _options;

    public ElevenLabsOptionsProvider(IElevenLabsCredentialsStore credentialsStore, IUserService userService)
    {
        _credentialsStore = credentialsStore;
        _userService = userService;
        _options = BuildOptions();
        _credentialsStore.CredentialsChanged += OnCredentialsChanged;
    }

    public ElevenLabsOptions Value => _options;

    public event EventHandler<ElevenLabsOptions>? OptionsChanged;

    public void Dispose()
    {
        _credentialsStore.CredentialsChanged -= OnCredentialsChanged;
    }

    private ElevenLabsOptions BuildOptions()
    {
        // The read result is ignored. If no credentials come back, the API key falls back to an
        // empty string.
        _ = _credentialsStore.TryReadCredentials(out var credentials);
        var snapSettings = _userService.CurrentUser?.Settings.ElevenLabsSettings;
        // This default instance provides the fallback for each setting the user has left null, and
        // for all settings when there is no current user.
        var d = new ElevenLabsOptions { ApiKey = string.Empty };
        return new ElevenLabsOptions
        {
            ApiKey = credentials?.Password ?? string.Empty,
            SampleVoiceId = snapSettings?.SampleVoiceId ?? d.SampleVoiceId,
            Environment = snapSettings?.Environment ?? d.Environment,
            TtsModel = snapSettings?.TtsModel ?? d.TtsModel,
            VoiceSettings = snapSettings?.VoiceSettings ?? d.VoiceSettings,
            ZeroRetentionMode = snapSettings?.ZeroRetentionMode ?? d.ZeroRetentionMode
        };
    }

    private void OnCredentialsChanged(object? sender, ElevenLabsCredentialsChangedEventArgs e)
    {
        // The key carried in the event args is not used. The options are rebuilt by reading the
        // store again, so the user settings are refreshed as well.
        _options = BuildOptions();
        OptionsChanged?.Invoke(this, _options);
    }
}
