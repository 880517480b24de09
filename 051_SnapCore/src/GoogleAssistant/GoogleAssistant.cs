/*
 * Sends a text command to the Google Assistant embedded API and plays back the spoken reply. The
 * request is serialized as protobuf inside a StreamBody and posted with the authorizer's
 * HttpClient. The audio chunks in the reply are joined into one MP3 buffer and queued on the
 * default Sas sequencer as a single token. A list of two-letter language codes the Assistant does
 * not support is fetched as JSON; the fetch starts when the object is built and is retried
 * whenever the list is still null. Culture names are mapped to Assistant language codes by exact
 * name first, then by two-letter language, and otherwise fall back to en-US.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Google.Assistant.Embedded.V1Alpha2;
using Google.Protobuf;
using Google.Rpc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.GoogleAuthorization;
using Snap.Core.Http;
using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Briteza.Sas;
using Snap.Core.Storage;

namespace Snap.Core.GoogleAssistant
{
	public class GoogleAssistant : IGoogleAssistant
	{
		// Whilst this is the complete list of supported languages, there is no definitive place to get this.
		private static readonly Dictionary<string, string> SupportedCultures = new Dictionary<string, string>
		{
			{ "en-AU", "en-AU" },
			{ "en-CA", "en-CA" },
			{ "en-GB", "en-GB" },
			{ "en-IN", "en-IN" },
			{ "en", "en-US" },
			{ "de", "de-DE" },
			{ "fr-CA", "fr-CA" },
			{ "fr", "fr-FR" },
			{ "it", "it-IT" },
			{ "ja", "ja-JP" },
			{ "es-ES", "es-ES" },
			{ "es", "es-MX" },
			{ "ko", "ko-KR" },
			{ "pt", "pt-BR" },
		};

		private readonly ILogger _logger;
		private readonly IStaticUriHandler _staticUriHandler;
		private readonly ISnapSas _sas;
		private readonly IHttpClientProvider _httpClientProvider;
		private readonly IWebConnectionStatusService _webConnectionStatusService;
		/// <summary>
		/// Null means the list has not been fetched yet, or the last fetch was skipped for being
		/// offline or failed. It is assigned both by the fetch started in the constructor and by
		/// IsLanguageSupportedAsync.
		/// </summary>
		private List<string> _unsupportedLanguages;

		public GoogleAssistant(ILogger<GoogleAssistant> logger,
			IStaticUriHandler staticUriHandler,
			ISnapSas snapSas,
			IHttpClientProvider httpClientProvider,
			IWebConnectionStatusService webConnectionStatusService)
		{
			_logger = logger;
			_staticUriHandler = staticUriHandler;
			_sas = snapSas;
			_httpClientProvider = httpClientProvider;
			_webConnectionStatusService = webConnectionStatusService;

			// The fetch is not awaited, so building the object never waits on the network, and the
			// list fills in whenever the fetch completes.
			InitializeUnsupportedLanguages().FireAndForget(_logger);
		}

		public async Task SendCommandAsync(GoogleAuthorizer authorizer, string command, CultureInfo cultureInfo)
		{
			// If the token refresh for the Assistant SDK scope reports failure, the command is
			// dropped and nothing is played.
			if (!await authorizer.RefreshTokenIfNecessary(GoogleAuthScope.AssistantSdk))
			{
				return;
			}

			// As the audio response from the Assistant comes in as a list of bytes, we cannot play it until it is finished being received.
			// To ensure we do not buffer when playing long responses, we need to create single Sas tokens and then send that to Sas for playing all as one response.
			var data = new List<byte>();

			try
			{
				var uri = await _staticUriHandler.GetStaticUri(SnapStaticUri.GoogleAssistantRpcEndpoint);

				var request = FactoryAssistRequest(command, cultureInfo);

				// The request goes in as the only entry of the repeated Message field, and the
				// reply is parsed back with the same StreamBody framing.
				var streamBody = new StreamBody { Message = { request.ToByteString() } };

				byte[] content;
				using (var memoryStream = new MemoryStream())
				{
					streamBody.WriteTo(memoryStream);
					content = memoryStream.ToArray();
				}

				var byteArrayContent = new ByteArrayContent(content);
				byteArrayContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-protobuf");
				var response = await authorizer.HttpClient.PostAsync(uri.UriString, byteArrayContent);
				var stream = await response.Content.ReadAsStreamAsync();
				var responseStreamBody = StreamBody.Parser.ParseFrom(stream);

				// A status in the reply is only logged, and any audio messages that came with it
				// are still played.
				if (responseStreamBody.Status != null)
				{
					_logger.LogWarning(responseStreamBody.Status.Message ?? "");
				}

				// The Message property can contain many messages due to how streaming is done over GRPC/protobuf.
				foreach (var message in responseStreamBody.Message)
				{
					// Chunks are appended in arrival order, so together they form one continuous
					// MP3. Entries that have no audio are skipped.
					var responseAssist = AssistResponse.Parser.ParseFrom(message);
					var audioData = responseAssist?.AudioOut?.AudioData.ToByteArray();

					if (audioData is null)
					{
						continue;
					}

					data.AddRange(audioData);
				}
			}
			catch (System.Exception e)
			{
				// The collected data is kept, so audio received before a failure part-way through
				// the messages is still played.
				_logger.LogError(e, "Exception thrown sending command to Google Assistant");
			}

			if (data.Count == 0)
			{
				_logger.LogInformation("No audio data was returned from the sent Google Assistant command: " + command);
				return;
			}

			// The playback context is built from the user passed to the query. When
			// SpeechInterruptsSpeech is set, the token halts all other playback; otherwise it just
			// joins the queue.
			_sas.Play(SnapSas.DefaultSequencer,
				new SnapSas.SasHelperPlaybackQuery((PlaybackState state, IUser user) => new PlaybackContext
				{
					PlaybackMode = PlaybackMode.Queue,
					// Whilst Google do offer a volume option, which we could map to our userVoiceVolume setting, this requires the user to enable this option which I don't think we can do.
					HaltMode = user.Settings.SpeechInterruptsSpeech ? HaltMode.All : HaltMode.None,
					Token = new AudioDataToken
					{
						AudioData = data.ToArray(),
						PlaybackDeviceId = user.Settings.GetAudioFeedbackDeviceId(),
						Volume = user.GetVolume(false)
					}
				}));
		}

		private async Task InitializeUnsupportedLanguages() => _unsupportedLanguages = await FetchUnsupportedLanguages();

		private async Task<List<string>> FetchUnsupportedLanguages()
		{
			// Returning null while offline leaves the list unset, so the next call to
			// IsLanguageSupportedAsync tries again.
			if (!_webConnectionStatusService.IsWebConnectionAvailable())
			{
				return null;
			}

			try
			{
				var uri = await _staticUriHandler.GetStaticUri(SnapStaticUri.UnsupportedGoogleLanguages);
				var serializedData = await _httpClientProvider.ActiveClient.GetStringAsync(uri.UriString);
				// The endpoint is expected to return a JSON array of language code strings.
				var unsupportedLanguages = JsonConvert.DeserializeObject<List<string>>(serializedData);
				return unsupportedLanguages;
			}
			catch (System.Exception e)
			{
				_logger.LogError(e, "Failure during GoogleAssistant.FetchUnsupportedLanguages");
				return null;
			}
		}

		/// <summary>
		/// Example: de-DE gives "de", and if the list holds "DE" the case-insensitive match returns
		/// false. If the list is still null after the retry, the check compares null with true and
		/// returns true, as it does for an empty list.
		/// </summary>
		public async Task<bool> IsLanguageSupportedAsync(CultureInfo cultureInfo, HttpClient client)
		{
			var currentCountryIsoCode = cultureInfo.TwoLetterISOLanguageName;

			if (_unsupportedLanguages == null)
			{
				_unsupportedLanguages = await FetchUnsupportedLanguages();
			}
			return _unsupportedLanguages?.Any(countryCode =>
				currentCountryIsoCode.Equals(countryCode,
					System.StringComparison.OrdinalIgnoreCase)) != true;
		}

		/// <summary>
		/// Builds a text query that asks for MP3 audio at 16000 Hz, uses "default" device ids and
		/// sends no conversation state from earlier turns.
		/// </summary>
		private static AssistRequest FactoryAssistRequest(string command, CultureInfo cultureInfo)
		{
			var languageCode = MapToSupportedCultureCode(cultureInfo);
			var audioOutConfig = new AudioOutConfig
			{
				Encoding = AudioOutConfig.Types.Encoding.Mp3,
				SampleRateHertz = 16000,
				VolumePercentage = 1
			};
			var assistConfig = new AssistConfig
			{
				TextQuery = command,
				AudioOutConfig = audioOutConfig,
				DeviceConfig = new DeviceConfig
				{
					DeviceModelId = "default",
					DeviceId = "default"
				},
				DialogStateIn = new DialogStateIn
				{
					ConversationState = ByteString.Empty,
					LanguageCode = languageCode
				}
			};
			return new AssistRequest
			{
				Config = assistConfig
			};
		}

		/// <summary>
		/// Example: fr-CA matches its exact entry; en-NZ misses, then maps "en" to en-US; nl-NL
		/// matches neither lookup and falls back to en-US.
		/// </summary>
		private static string MapToSupportedCultureCode(CultureInfo cultureInfo)
		{
			if (SupportedCultures.TryGetValue(cultureInfo.Name, out var cultureCode))
			{
				return cultureCode;
			}

			return SupportedCultures.TryGetValue(cultureInfo.TwoLetterISOLanguageName,
				out cultureCode)
				? cultureCode
				: "en-US";
		}
	}
}
