/*
 * Holds optional ElevenLabs text-to-speech choices; a null value means that option has not been
 * set.
 */
using Briteza.DataStructures;
using Briteza.Tts.ElevenLabs;

namespace Snap.Core.EntityModel
{
	public sealed class ElevenLabsSettings
	{
		public string SampleVoiceId { get; set; }
		public ElevenLabsEnvironment? Environment { get; set; }
		public string TtsModel { get; set; }
		public VoiceSettings VoiceSettings { get; set; }
		public bool? ZeroRetentionMode { get; set; }
	}
}
