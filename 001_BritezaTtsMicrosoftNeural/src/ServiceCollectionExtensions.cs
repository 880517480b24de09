/*
 * Registers logging and the metadata reader and engine as singletons, so one instance of each
 * serves the container. Returns the same collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Briteza.Tts.MicrosoftNeural;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddMicrosoftNeural(this IServiceCollection services)
    {
        services.AddLogging();
        services.AddSingleton<IMicrosoftNeuralVoiceInfoFileReader, MicrosoftNeuralVoiceInfoFileReader>();
        services.AddSingleton<IMicrosoftNeuralEngine, MicrosoftNeuralEngine>();

        return services;
    }
}
