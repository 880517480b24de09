using JetBrains.Annotations;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
///     Represents the regional ElevenLabs environment for API endpoints.
/// </summary>
[PublicAPI]
public enum ElevenLabsEnvironment
{
    /// <summary>
    ///     Global production environment with standard performance.
    /// </summary>
    Production,

    /// <summary>
    ///     United States production environment with optimized latency.
    /// </summary>
    ProductionUS,

    /// <summary>
    ///     European Union production environment with GDPR data residency compliance.
    /// </summary>
    ProductionEU,

    /// <summary>
    ///     India production environment with regional optimization.
    /// </summary>
    ProductionIndia
}
