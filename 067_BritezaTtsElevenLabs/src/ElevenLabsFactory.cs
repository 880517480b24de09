using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Briteza.Tts.ElevenLabs.Internal;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
/// Factory methods.
/// </summary>
public static class ElevenLabsFactory
{
    /// <summary>
    /// Create an ElevenLabs engine.
    /// </summary>
    /// <param name="audioStreamerFactory">A factory that creates an implementation of <see cref="ITtsAudioStreamerFactory" />.</param>
    /// <param name="jsonSettingsPath">Path to json settings.</param>
    /// <param name="decryptKeyFunc">A function that will be used to decrypt the API key.</param>
    /// <param name="loggerFactory">An optional logger factory.</param>
    /// <returns>A wrapped instance of the created engine.</returns>
    public static LifetimeContext<IElevenLabsEngine> CreateEngine(Func<ITtsAudioStreamerFactory> audioStreamerFactory, string jsonSettingsPath, Func<string, string>? decryptKeyFunc, ILoggerFactory? loggerFactory = null)
    {
        var serviceCollection = new ServiceCollection();

        // Registered before AddLogging, which only adds a logger factory when none is present, so
        // the one supplied here, or the null factory, is used.
        serviceCollection.AddSingleton(loggerFactory ?? NullLoggerFactory.Instance);

        serviceCollection.AddLogging();

        // The callback runs when the streamer factory is first resolved, and only once, because it
        // is a singleton.
        serviceCollection.AddSingleton<ITtsAudioStreamerFactory>(_ => audioStreamerFactory());

        serviceCollection.AddSingleton<IElevenLabsOptionsProvider, OptionsMonitorToProviderAdapter>();

        serviceCollection.AddElevenLabs(jsonSettingsPath, decryptKeyFunc);

        var serviceProvider = serviceCollection.BuildServiceProvider();

        // The engine is resolved right away. Disposing the context disposes the provider and the
        // singletons it created.
        return new LifetimeContext<IElevenLabsEngine>(serviceProvider.GetRequiredService<IElevenLabsEngine>(), _ => serviceProvider.Dispose());
    }

    /// <summary>
    /// Create an ElevenLabs engine.
    /// </summary>
    /// <param name="audioStreamerFactory">A factory that creates an implementation of <see cref="ITtsAudioStreamerFactory" />.</param>
    /// <param name="optionsProvider">A provider to adapt IOptionsMonitor to IElevenLabsOptionsProvider.</param>
    /// <param name="loggerFactory">An optional logger factory.</param>
    /// <returns>A wrapped instance of the created engine.</returns>
    public static LifetimeContext<IElevenLabsEngine> CreateEngine(Func<ITtsAudioStreamerFactory> audioStreamerFactory, Func<IElevenLabsOptionsProvider> optionsProvider, ILoggerFactory? loggerFactory = null)
    {
        var serviceCollection = new ServiceCollection();

        serviceCollection.AddSingleton(loggerFactory ?? NullLoggerFactory.Instance);

        serviceCollection.AddLogging();

        serviceCollection.AddSingleton<ITtsAudioStreamerFactory>(_ => audioStreamerFactory());

        // The provider callback runs once, on first resolution. AddElevenLabs without arguments
        // registers no options provider, so this registration is the one used.
        serviceCollection.AddSingleton(_ => optionsProvider());

        serviceCollection.AddElevenLabs();

        var serviceProvider = serviceCollection.BuildServiceProvider();

        return new LifetimeContext<IElevenLabsEngine>(serviceProvider.GetRequiredService<IElevenLabsEngine>(), _ => serviceProvider.Dispose());
    }
}
