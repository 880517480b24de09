/*
 * Wraps the ElevenLabs HTTP API: it probes which scopes an API key grants, reads the user and the
 * paged voice list, and streams text-to-speech with character timings. Speech results pass through
 * an ISpeechCache keyed by a hash of the voice and the request, so a repeated request replays
 * stored items instead of calling the service. Requests go through one HttpClient per environment,
 * taken from the options or inferred from the key's suffix and created on first use. An
 * options-change handler reapplies the key header, while key validation uses a separate client
 * with absolute URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Briteza.Tts.ElevenLabs.Caching;
using Briteza.Tts.ElevenLabs.Internal.Extensions;
using Briteza.Tts.ElevenLabs.Internal.Models.User;
using Briteza.Tts.ElevenLabs.Internal.Models.Voices;
using Briteza.Tts.ElevenLabs.Internal.Models.TextToSpeech;

namespace Briteza.Tts.ElevenLabs.Internal;

internal sealed class ElevenLabsClient : IDisposable {
  /// <summary>
  /// Output format shared by the validation probe and the streaming request.
  /// </summary>
  private const string _outputFormat = "pcm_16000";

  /// <summary>
  /// Filled lazily by GetHttpClient with one client per environment, each with its own base
  /// address; Dispose releases all of them.
  /// </summary>
  private readonly Dictionary<ElevenLabsEnvironment, HttpClient> _httpClients = new();
  private readonly ILogger _logger;
  private readonly ILoggerFactory _loggerFactory;
  private readonly IElevenLabsOptionsProvider _optionsProvider;
  /// <summary>
  /// Used only by ValidateApiKeyAsync, which builds absolute URLs, so this client needs no base
  /// address.
  /// </summary>
  private readonly HttpClient _validationHttpClient;
  private readonly ISpeechCache _speechCache;

  public ElevenLabsClient(ILoggerFactory loggerFactory, IElevenLabsOptionsProvider optionsProvider, ISpeechCache speechCache) {
    _loggerFactory = loggerFactory;
    _logger = loggerFactory.CreateLogger<ElevenLabsClient>();
    _optionsProvider = optionsProvider;
    _speechCache = speechCache;
    _validationHttpClient = new HttpClient();
    _optionsProvider.OptionsChanged += OnOptionsChanged;
  }

  #region IDisposable & disposal

  public void Dispose() {
    _optionsProvider.OptionsChanged -= OnOptionsChanged;

    foreach (var httpClient in _httpClients.Values) {
      httpClient.Dispose();
    }

    _validationHttpClient.Dispose();
  }

  #endregion

  public async Task<ElevenLabsApiScopes> ValidateApiKeyAsync(CancellationToken cancellationToken) {
    var apiKey = _optionsProvider.Value.ApiKey;
    // With no key there is nothing to probe, so no scopes are reported and no request is sent.
    if (string.IsNullOrWhiteSpace(apiKey)) {
      return ElevenLabsApiScopes.None;
    }

    var baseUrl = (_optionsProvider.Value.Environment ?? DetermineEnvironmentFromApiKey(apiKey)).AsUrl();
    var sampleVoiceId = _optionsProvider.Value.SampleVoiceId;
    // Removed first because Add would otherwise append a second value when the key has changed
    // since the last validation.
    _validationHttpClient.DefaultRequestHeaders.Remove("xi-api-key");
    _validationHttpClient.DefaultRequestHeaders.Add("xi-api-key", apiKey);
    _validationHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

    // Each probe pairs one endpoint with the scope it proves; the text-to-speech probe targets the
    // voice named by SampleVoiceId.
    var validationTargets = new[]
    {
      ($"{baseUrl}v1/user", HttpMethod.Get, ElevenLabsApiScopes.User),
      ($"{baseUrl}v2/voices", HttpMethod.Get, ElevenLabsApiScopes.Voices),
      ($"{baseUrl}v1/text-to-speech/{sampleVoiceId}?output_format={_outputFormat}", HttpMethod.Post,
        ElevenLabsApiScopes.TextToSpeech),
    };

    var availableScopes = ElevenLabsApiScopes.None;
    foreach (var (url, method, scope) in validationTargets) {
      cancellationToken.ThrowIfCancellationRequested();
      var request = new HttpRequestMessage(method, url);
      if (scope == ElevenLabsApiScopes.TextToSpeech) {
        // Only the speech probe is a POST and needs a JSON body; it sends an object whose text is
        // empty.
        request.Content = new StringContent(JsonSerializer.Serialize(new { text = "" }), Encoding.UTF8, "application/json");
      }

      var response = await _validationHttpClient
                           .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                           .ConfigureAwait(false);
      // A 401 means the key lacks this scope, so the scope is skipped and probing continues; any
      // other failure status throws from EnsureSuccessStatusCode and ends validation.
      if (response.StatusCode == HttpStatusCode.Unauthorized) {
        _logger.LogWarning(
          "Given API key does not provide access to the \"{scope}\" scope: {reasonPhrase} ({statusCode})",
          scope, response.ReasonPhrase, response.StatusCode);
        continue;
      }

      response.EnsureSuccessStatusCode();

      // Flags accumulate: a key that passes the user and voices probes but gets a 401 on speech
      // returns User | Voices.
      availableScopes |= scope;
    }

    return availableScopes;
  }

  public async Task<IElevenLabsUserInfo> GetUserAsync(CancellationToken cancellationToken) {
    try {
      var httpClient = GetHttpClient();
      var getUserResponse = await httpClient.GetAsync("v1/user", cancellationToken).ConfigureAwait(false);
      getUserResponse.EnsureSuccessStatusCode();
      var responseJson = await getUserResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

      var userData = JsonSerializer.Deserialize<UserData>(responseJson);
      if (userData == null) {
        throw new InvalidOperationException("Failed to deserialize user data.");
      }

      return new ElevenLabsUserInfo(userData);
    } catch (Exception ex) {
      _logger.LogError(ex, "Failed to retrieve user info.");
      throw;
    }
  }

  public async Task<List<VoiceData>> GetVoicesAsync(CancellationToken cancellationToken) {
    try {
      var voices = new List<VoiceData>();

      // Pages are fetched 25 at a time and chained through NextPageToken until HasMore is false.
      var page = await InternalGetVoices(cancellationToken: cancellationToken).ConfigureAwait(false);
      // A null page, from a missing key or a JSON null body, discards any voices already collected
      // and yields an empty list.
      if (page == null) {
        return new List<VoiceData>();
      }

      voices.AddRange(page.Voices);
      while (page.HasMore) {
        cancellationToken.ThrowIfCancellationRequested();

        page = await InternalGetVoices(page.NextPageToken, cancellationToken).ConfigureAwait(false);
        if (page == null) {
          return new List<VoiceData>();
        }

        voices.AddRange(page.Voices);
      }

      return voices;
    } catch (OperationCanceledException) {
      return new List<VoiceData>();
    } catch (Exception ex) {
      _logger.LogError(ex, "Failed to retrieve voices.");
      return new List<VoiceData>();
    }
  }

  public async Task ProcessTextToSpeechAsync(TtsRequestData speechRequest, string voiceId, Action<TtsResponseData> onItem,
    CancellationToken cancellationToken) {
    // The same voice and the same serialized request give the same key, so a change to any request
    // field misses the cache.
    var cacheKey = GenerateCacheKey(speechRequest, voiceId);

    var cachedResponse = await _speechCache.GetAsync(cacheKey, cancellationToken).ConfigureAwait(false);
    if (cachedResponse != null) {
      _logger.LogDebug("Returning cached TTS response for key: {cacheKey}", cacheKey);

      // A hit replays the stored items synchronously through onItem in their original order and
      // sends no request.
      foreach (var cachedItem in cachedResponse.Items) {
        var response = ConvertFromCached(cachedItem);
        onItem(response);
      }

      return;
    }

    var responseItems = new List<TtsResponseData>();
    // Items are forwarded as they arrive, so the caller can act before the stream ends, and they
    // are also collected for the cache.
    await FetchTextToSpeechStreamAsync(speechRequest, voiceId, cancellationToken, item => {
      responseItems.Add(item);
      onItem(item);
    }).ConfigureAwait(false);

    // Reached only after the stream ended without an exception, so a cancelled or failed stream is
    // never cached; an empty stream is not cached either.
    if (responseItems.Count > 0) {
      var newCachedResponse = new CachedTtsResponse(responseItems.Select(ConvertToCached).ToArray());
      await _speechCache.SetAsync(cacheKey, newCachedResponse, cancellationToken).ConfigureAwait(false);
      _logger.LogDebug("Cached TTS response with {count} items for key: {cacheKey}", responseItems.Count, cacheKey);
    }
  }

  private async Task FetchTextToSpeechStreamAsync(TtsRequestData speechRequest, string voiceId,
    CancellationToken cancellationToken, Action<TtsResponseData> onItem) {
    try {
      // Relative path, resolved against the BaseAddress of the client picked by GetHttpClient.
      var request = new HttpRequestMessage(HttpMethod.Post,
        $"v1/text-to-speech/{voiceId}/stream/with-timestamps?output_format={_outputFormat}");

      request.Content = new StringContent(JsonSerializer.Serialize(speechRequest));
      request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
      request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));

      // ResponseHeadersRead returns once the headers arrive, so the body is read line by line
      // while the service is still sending.
      var response = await GetHttpClient().SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                                          .ConfigureAwait(false);
      response.EnsureSuccessStatusCode();

      var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
      using var reader = new StreamReader(stream);
      while (!reader.EndOfStream) {
        cancellationToken.ThrowIfCancellationRequested();

        var responseLine = await reader.ReadLineAsync().ConfigureAwait(false);
        // Each non-blank line holds one JSON item; blank separator lines are skipped, and a line
        // that deserializes to null aborts the stream.
        if (!string.IsNullOrWhiteSpace(responseLine)) {
          var responseItem = JsonSerializer.Deserialize<TtsResponseData>(responseLine) ??
                             throw new InvalidOperationException("Unable to deserialize response from stream");
          onItem(responseItem);
        }
      }
    } catch (OperationCanceledException) {
      _logger.LogTrace("TTS stream was canceled.");
      throw;
    } catch (Exception ex) {
      _logger.LogError(ex, "Unable to create TTS stream.");
      throw;
    }
  }

  private static string GenerateCacheKey(TtsRequestData speechRequest, string voiceId) {
    var jsonString = JsonSerializer.Serialize(speechRequest);
    // The key is the SHA-256 of "voiceId:json" in UTF-8, Base64-encoded, so every key is 44
    // characters long whatever the text length.
    var keyInput = $"{voiceId}:{jsonString}";

    using var sha256 = SHA256.Create();
    var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(keyInput));
    return Convert.ToBase64String(hashBytes);
  }

  private static CachedTtsResponseItem ConvertToCached(TtsResponseData data) {
    // A null alignment stays null, so items without timing data round-trip unchanged.
    var cachedAlignmentInfo = data.Alignment == null
                                ? null
                                : new CachedAlignmentInfo(data.Alignment.Characters, data.Alignment.CharacterStartTimes,
                                  data.Alignment.CharacterEndTimes);

    return new CachedTtsResponseItem(data.Audio, cachedAlignmentInfo);
  }

  private static TtsResponseData ConvertFromCached(CachedTtsResponseItem cachedItem) {
    AlignmentInfoData? alignmentInfo = null;
    if (cachedItem.AlignmentInfo != null) {
      alignmentInfo = new AlignmentInfoData {
        Characters = cachedItem.AlignmentInfo.Characters,
        CharacterStartTimes = cachedItem.AlignmentInfo.CharacterStartTimesSeconds,
        CharacterEndTimes = cachedItem.AlignmentInfo.CharacterEndTimesSeconds
      };
    }

    return new TtsResponseData {
      Audio = cachedItem.Audio, Alignment = alignmentInfo
    };
  }

  private async Task<VoicesPageData?> InternalGetVoices(string? pageToken = null, CancellationToken cancellationToken = default) {
    // Returns null rather than calling the service when no key is set; GetVoicesAsync turns that
    // into an empty result.
    if (string.IsNullOrWhiteSpace(_optionsProvider.Value.ApiKey)) {
      return null;
    }

    var httpClient = GetHttpClient();
    var requestUrl = "v2/voices?include_total_count=false&page_size=25";
    // The first call has no token; each later call passes the token from the previous page.
    if (pageToken != null) {
      requestUrl = $"{requestUrl}&next_page_token={pageToken}";
    }

    var response = await httpClient.GetAsync(requestUrl, cancellationToken).ConfigureAwait(false);
    response.EnsureSuccessStatusCode();
    var responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
    return JsonSerializer.Deserialize<VoicesPageData>(responseJson);
  }

  private void OnOptionsChanged(object? sender, ElevenLabsOptions opts) {
    var apiKey = opts.ApiKey;
    // Only the client for the environment the provider's current options resolve to is updated;
    // clients already created for other environments keep the key they were built with.
    SetupHttpClientHeaders(GetHttpClient(), apiKey);
  }

  private HttpClient GetHttpClient() {
    var apiKey = _optionsProvider.Value.ApiKey;
    // Re-evaluated on each call, so changing the environment or the key's suffix switches to
    // another cached client.
    var environment = _optionsProvider.Value.Environment ?? DetermineEnvironmentFromApiKey(apiKey);
    if (!_httpClients.TryGetValue(environment, out var httpClient)) {
      httpClient = FactoryHttpClient(environment.AsUrl(), apiKey, _loggerFactory);
      _httpClients.Add(environment, httpClient);
    }

    return httpClient;
  }

  private static HttpClient FactoryHttpClient(Uri baseAddress, string? apiKey, ILoggerFactory loggerFactory) {
    // TimingHandler wraps the plain HttpClientHandler, so every request made through these clients
    // passes through it.
    var httpClient = new HttpClient(new TimingHandler(loggerFactory.CreateLogger<TimingHandler>())
                                      .WithInnerHandler(new HttpClientHandler())) {
      BaseAddress = baseAddress
    };

    SetupHttpClientHeaders(httpClient, apiKey);
    return httpClient;
  }

  private static void SetupHttpClientHeaders(HttpClient httpClient, string? apiKey) {
    // Remove before Add keeps exactly one key header when the same client is set up again after an
    // options change.
    httpClient.DefaultRequestHeaders.Remove("xi-api-key");
    httpClient.DefaultRequestHeaders.Add("xi-api-key", apiKey);
    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
  }

  private static ElevenLabsEnvironment DetermineEnvironmentFromApiKey(string? apiKey) {
    if (!string.IsNullOrWhiteSpace(apiKey)) {
      // The suffix match ignores case: a key ending in "_RESIDENCY_EU" maps to ProductionEU, and a
      // null, blank or unsuffixed key falls through to Production.
      if (apiKey.EndsWith("_residency_eu", StringComparison.OrdinalIgnoreCase)) {
        return ElevenLabsEnvironment.ProductionEU;
      }

      if (apiKey.EndsWith("_residency_in", StringComparison.OrdinalIgnoreCase)) {
        return ElevenLabsEnvironment.ProductionIndia;
      }
    }

    return ElevenLabsEnvironment.Production;
  }
}
