namespace Snap.Core.ViewModels
{
    using System;
    using global::Snap.Core.Tts;
    using System.Net.Http;
    using System.Net;

    /// <summary>
    /// Provides a way to view interpreted error information about exceptions that occur when 
    /// speaking with ElevenLabs.
    /// </summary>
    public sealed class ElevenLabsSpeechErrorAnalyzer : IElevenLabsSpeechErrorAnalyzer
    {
        /// <inheritdoc/>
        public ElevenLabsErrorKind GetErrorKind(Exception e)
        {
            // Only HTTP 400 and 401 are classified. Other status codes, a null StatusCode and all
            // other exception types map to Unknown.
            if (e is HttpRequestException httpRequestException)
            {
                return httpRequestException.StatusCode switch
                {
                    HttpStatusCode.BadRequest => ElevenLabsErrorKind.BadRequest,
                    HttpStatusCode.Unauthorized => ElevenLabsErrorKind.Unauthorized,
                    _ => ElevenLabsErrorKind.Unknown
                };
            }

            return ElevenLabsErrorKind.Unknown;
        }
    }
}
