// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
namespace Microsoft.CognitiveServices.Speech
{
    public sealed class SpeechSynthesisCancellationDetails
    {
        private SpeechSynthesisCancellationDetails(string errorDetails, string errorCode)
        {
            ErrorDetails = errorDetails;
            ErrorCode = errorCode;
        }

        public string ErrorDetails { get; }

        public string ErrorCode { get; }

        public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result)
        {
            return new SpeechSynthesisCancellationDetails($"Synthesis ended with {result.Reason}.", "NoError");
        }
    }
}
