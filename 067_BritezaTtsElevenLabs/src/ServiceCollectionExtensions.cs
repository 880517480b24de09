using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Briteza.Tts.ElevenLabs.Caching;
using Briteza.Tts.ElevenLabs.Internal;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
/// Extension methods for IServiceCollection.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Add the Eleven Labs TTS engine and voice service.
    /// </summary>
    /// <param name="services">Service descriptors.</param>
    /// <param name="jsonSettingsPath">Path to json settings.</param>
    /// <param name="decryptKeyFunc">A function that will be used to decrypt the API key.</param>
    /// <returns>Service descriptors.</returns>
    public static IServiceCollection AddElevenLabs(this IServiceCollection services, string jsonSettingsPath, Func<string, string>? decryptKeyFunc)
    {
        services.AddSingleton<IElevenLabsOptionsProvider, OptionsMonitorToProviderAdapter>();

        // The file is not optional, so Build throws if it is missing. Reload on change is on, so
        // edits are picked up while running.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(jsonSettingsPath, false, true)
            .Build();

        services.Configure<ElevenLabsOptions>(configuration.GetSection(ElevenLabsOptions.SectionName));

        // PostConfigure runs after binding each time the options are built, including after a
        // reload, so the key is always decrypted from the value just bound. A null function passes
        // the key through unchanged.
        services.AddOptions<ElevenLabsOptions>()
            .PostConfigure(opts =>
            {
                opts.ApiKey = (decryptKeyFunc ?? (s => s))(opts.ApiKey);
            });

        return services.AddElevenLabs();
    }

    /// <summary>
    /// Add the Eleven Labs TTS engine and voice service.
    /// </summary>
    /// <remarks>
    /// The implementation registers an implementation of <see cref="IElevenLabsOptionsProvider" /> that can be injected into the service collection as a singleton.
    /// </remarks>
    /// <param name="services">Service descriptors.</param>
    /// <returns>Service descriptors.</returns>
    public static IServiceCollection AddElevenLabs(this IServiceCollection services)
    {
        services.AddLogging();

        // TryAdd lets a cache or normalizer that the caller registered earlier take precedence.
        services.TryAddSingleton<ISpeechCache, InMemorySpeechCache>();

        services.TryAddSingleton<IElevenLabsSpeechTextNormalizer, ElevenLabsSpeechTextNormalizer>();

        // A plain AddSingleton, so each call to this method adds another engine registration.
        services.AddSingleton<IElevenLabsEngine, ElevenLabsEngine>();

        return services;
    }
}
