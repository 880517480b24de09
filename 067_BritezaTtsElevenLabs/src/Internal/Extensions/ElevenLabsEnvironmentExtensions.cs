/*
 * Maps each ElevenLabsEnvironment value to an API base address. ProductionUS, ProductionEU and
 * ProductionIndia get regional hosts, and any other value falls back to the default host.
 */
using System;
namespace Briteza.Tts.ElevenLabs.Internal.Extensions
{
  internal static class ElevenLabsEnvironmentExtensions
  {
    public static Uri AsUrl(this ElevenLabsEnvironment environment)
    {
      return environment switch
      {
        ElevenLabsEnvironment.ProductionUS => new Uri("https://api.us.elevenlabs.io/"),
        ElevenLabsEnvironment.ProductionEU => new Uri("https://api.eu.residency.elevenlabs.io/"),
        ElevenLabsEnvironment.ProductionIndia => new Uri("https://api.in.residency.elevenlabs.io/"),
        _ => new Uri("https://api.elevenlabs.io/")
      };
    }
  }
}
