namespace Briteza.Tts.ElevenLabs;

/// <summary>
/// Voice settings for ElevenLabs.
/// </summary>
/// <param name="Stability">Stability value.</param>
/// <param name="UseSpeakerBoost">True to use speaker boots.</param>
/// <param name="SimilarityBoost">Similarity value.</param>
/// <param name="Style">Style value.</param>
public sealed record VoiceSettings(double Stability, bool UseSpeakerBoost, double SimilarityBoost, double Style);
