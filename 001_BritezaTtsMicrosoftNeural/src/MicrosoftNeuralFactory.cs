using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Briteza.Tts.MicrosoftNeural
{
    /// <summary>
    /// Static helpers to assist in instantiating and lifetime management of <see cref="MicrosoftNeuralEngine"/> instances.
    /// Note that <see cref="LifetimeContext{T}"/> is also used to interop with other dependency injection mechanisms.
    /// </summary>
    /// <example>
    /// // create engine
    /// var engineLifetime = MicrosoftNeuralFactory.CreateEngine(...);
    /// var engine = engineLifetime.Object;
    /// // Access voices
    /// var voices = await engine.GetVoicesAsync(CancellationToken.None);
    /// var voice = voices.FirstOrDefault();
    /// </example>
    public static class MicrosoftNeuralFactory
    {
        /// <summary>
        /// Creates an <see cref="MicrosoftNeuralEngine"/> based on the given parameters.
        /// </summary>
        /// <returns>An <see cref="LifetimeContext{T}"/> containing the <see cref="MicrosoftNeuralEngine"/>
        /// instance in its <see cref="LifetimeContext{T}.Object"/> property.</returns>
        public static LifetimeContext<IMicrosoftNeuralEngine> CreateEngine(Func<IMicrosoftNeuralVoicePathProvider> pathProvider,
            Func<ITtsAudioStreamerFactory> audioStreamerFactory, ILoggerFactory loggerFactory = null)
        {
            var services = new ServiceCollection();
            // Registered before AddLogging, which only adds a logger factory when none exists, so
            // the caller's factory, or the null one, is used.
            services.AddSingleton(loggerFactory ?? NullLoggerFactory.Instance);
            services.AddLogging();

            // Each delegate runs at most once, when its service is first resolved from this
            // provider.
            services.AddSingleton<IMicrosoftNeuralVoicePathProvider>(_ => pathProvider());
            services.AddSingleton<ITtsAudioStreamerFactory>(_ => audioStreamerFactory());
            services.AddMicrosoftNeural();
            var serviceProvider = services.BuildServiceProvider();

            // The engine is resolved immediately. Disposing the returned context disposes the
            // provider and the singletons it created.
            return new LifetimeContext<IMicrosoftNeuralEngine>(serviceProvider.GetRequiredService<IMicrosoftNeuralEngine>(),
                obj => serviceProvider.Dispose());
        }
    }
}
