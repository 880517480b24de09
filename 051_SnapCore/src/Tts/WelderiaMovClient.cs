using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Ioc;
using Snap.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
using Snap.Core.Services.Impl;

namespace Snap.Core.Tts
{
    /// <summary>
    /// Exception thrown during interaction with the Welderia MOV webservice
    /// </summary>
    public class WelderiaMovException : Exception
    {
        public WelderiaMovException(string message) : base(message)
        {
        }

        public WelderiaMovException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Indicates if the exception is due to invalid credentials, as opposed to some
        /// other issue like lack of internet connectivity
        /// </summary>
        public bool InvalidCredentials { get; set; }

    }

    /// <summary>
    /// Result type from operation of <see cref="IWelderiaMovClient.TryLoginAsync"/>
    /// </summary>
    public class WelderiaMovLoginResult
    {
        /// <summary>
        /// Indicates success
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// When <see cref="Success"/> is negative, this will return the exception which caused the failure.
        /// </summary>
        public WelderiaMovException Exception { get; set; }
    }

    /// <summary>
    /// An implementation of <see cref="IWelderiaMovClient"/> which uses an HttpClient
    /// to make requests to the Welderia MOV web services.
    /// </summary>
    internal sealed class WelderiaMovClient : IWelderiaMovClient, IDisposable
    {
        /// <summary>
        /// This key is used both to look up stored credentials and as the Identifier on every
        /// VoiceAccountData this client produces.
        /// </summary>
        public string Identifier { get; } = "welderia-mov";

        private const string Mov5VoiceType = "MOV5";
        private const string Mov2VoiceType = "MOV2";
        private const string MovEvalVoiceType = "MOVEVAL";

        private static readonly string ApiKey = "YOUR-WELDERIA-API-KEY";

        private readonly ILogger _logger;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The stored-credentials lookup runs at most once per instance. The flag is cleared before
        /// reading, so a failed read is never retried.
        /// </summary>
        private bool _autologin;
        private string _baseUri;
        private string _password;
        private string _username;

        public WelderiaMovClient(ILogger<WelderiaMovClient> logger)
        {
            _logger = logger;
            _httpClient = new HttpClient();
            _baseUri = $"https://avs.britenia.com/{ApiKey}/GetVoiceList/";
            _autologin = true;
        }

        /// <summary>
        /// Dispose of implementation of <see cref="IWelderiaMovClient"/>
        /// </summary>
        public void Dispose()
        {
            _httpClient.Dispose();
        }

        /// <summary>
        /// Login to the voice repository
        /// </summary>
        /// <param name="username">The username supplied by the Welderia MOV service</param>
        /// <param name="password">The password associated with the supplied username</param>
        public async Task<bool> LoginAsync(string username, string password)
        {
            return (await TryLoginAsync(username, password)).Success;
        }

        /// <summary>
        /// Login to the voice repository
        /// </summary>
        /// <param name="username">The username supplied by the Welderia MOV service</param>
        /// <param name="password">The password associated with the supplied username</param>
        public async Task<WelderiaMovLoginResult> TryLoginAsync(string username, string password)
        {
            // Login is checked by fetching the voice list. An empty list still counts as success.
            try
            {
                // Only WelderiaMovException is caught. Others, such as a request timeout surfacing
                // as TaskCanceledException, propagate and leave the current credentials untouched.
                await GetVoicesAsync(username, password, CancellationToken.None);
            }
            catch (WelderiaMovException ex)
            {
                _logger.LogInformation("failed to login to voice server", ex);
                // Failure clears any credentials held in memory. A later GetVoicesAsync then falls
                // back to the stored credentials only if the one-time lookup has not run yet;
                // otherwise it throws not-logged-in.
                _username = null;
                _password = null;
                return new WelderiaMovLoginResult { Success = false, Exception = ex };
            }

            // Successful credentials are kept in memory only. Nothing here writes them to the
            // credentials store.
            _username = username;
            _password = password;

            return new WelderiaMovLoginResult { Success = true, Exception = null };
        }

        /// <summary>
        /// Get the voices available to the current user
        /// </summary>
        /// <exception cref="WelderiaMovException">
        /// Thrown when the operation fails, commonly indicating login problems.
        /// </exception>
        public Task<IReadOnlyCollection<VoiceAccountData>> GetVoicesAsync(CancellationToken ct)
        {
            if (_autologin)
            {
                // The store is consulted only when no complete in-memory credentials exist. It is
                // resolved from the container at that moment.
                if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
                {
                    _autologin = false;
                    var store = CoreIoc.Provider.Resolve<ICredentialsStore>();
                    if (store.TryReadCredentials(Identifier, out var credentials))
                    {
                        _username = credentials.Username;
                        _password = credentials.Password;
                    }
                }
            }

            // Missing credentials are reported as InvalidCredentials so callers can tell them
            // apart from connection failures.
            if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
            {
                throw new WelderiaMovException(Strings.WelderiaMovNotLoggedIn)
                {
                    InvalidCredentials = true
                };
            }

            return GetVoicesAsync(_username, _password, ct);
        }

        /// <summary>
        /// Install a new voice.
        /// </summary>
        /// <param name="data">Data identifying the voice to install.</param>
        /// <param name="progressHandler">The progress handler to send status updates to.</param>
        /// <returns>The result of the operation.</returns>
        public Task<bool> InstallVoiceAsync(VoiceAccountData data, IOperationProgressCallback progressHandler)
        {
            throw new NotImplementedException(
                $"{nameof(WelderiaMovClient)} does not implement {nameof(InstallVoiceAsync)}. " +
                $"If necessary, it should be based off the {nameof(VoiceAccountInstallToken)} implementation");
        }

        private async Task<IReadOnlyCollection<VoiceAccountData>> GetVoicesAsync(string username, string password, CancellationToken ct)
        {
            // Voice types are tried in the order MOV5, MOV2, MOVEVAL, and the first non-empty list
            // wins. This costs up to three requests, and an empty result from all three yields an
            // empty list rather than an error.
            var response = await GetVoiceListFromServerAsync(username, password, Mov5VoiceType);
            if (response == null || response.Count == 0)
            {
                response = await GetVoiceListFromServerAsync(username, password, Mov2VoiceType);
            }
            if (response == null || response.Count == 0)
            {
                response = await GetVoiceListFromServerAsync(username, password, MovEvalVoiceType);
            }

            return response?.Select(ToVoiceAccountData).ToList() ?? new List<VoiceAccountData>();
        }

        private async Task<IReadOnlyCollection<WelderiaMovMetadata>> GetVoiceListFromServerAsync(string username, string password, string voiceType)
        {
            string payload;
            IReadOnlyCollection<WelderiaMovMetadata> result;
            try
            {
                var uri = BuildUri(_baseUri, username, password, voiceType);

                // A non-success status code makes GetStringAsync throw HttpRequestException, so it
                // is wrapped like a network failure.
                payload = await _httpClient.GetStringAsync(uri);
            }
            catch (HttpRequestException httpRequestException)
            {
                throw new WelderiaMovException(
                    "The request to the remote server failed.",
                    httpRequestException);
            }

            try
            {
                // The server answers with either a voice array or an object with an "error" field.
                // Parsing the object as a collection throws JsonException, which leads to the
                // error branch below.
                result = JsonConvert.DeserializeObject<IReadOnlyCollection<WelderiaMovMetadata>>(payload);
            }
            catch (JsonException deserializationException)
            {
                string error = null;
                try
                {
                    // Any failure in this second parse is swallowed, so the original
                    // deserialization error is the one reported.
                    error = JsonConvert.DeserializeObject<WelderiaMovError>(payload)?.Error;
                }
                catch (Exception)
                {
                }

                if (error != null)
                {
                    // InvalidCredentials is true only when the message, compared
                    // case-insensitively, mentions invalid credentials or a missing user and
                    // password. Other server errors leave it false.
                    throw new WelderiaMovException(error)
                    {
                        InvalidCredentials = error.ToUpperInvariant().Contains("INVALID CREDENTIALS") ||
                                             error.ToUpperInvariant().Contains("REQUIRES 'USER' AND 'PASSWORD'"),
                    };
                }

                _logger.LogError($"The remote server returned an unexpected response. '{payload}'");
                throw new WelderiaMovException(
                    "Unspecified error when parsing the response from the server.",
                    deserializationException);
            }

            return result;
        }

        private static string BuildUri(string root, string username, string password, string voiceType)
        {
            const string product = "uwp";
            const string version = "10.0.2";
            // Only the username and password are URL-encoded; for example "a&b" becomes "a%26b".
            // The voice type and the constants are inserted as they are.
            return
                $"{root}?Type={voiceType}&Product={product}&Version={version}&user={HttpUtility.UrlEncode(username)}&password={HttpUtility.UrlEncode(password)}";
        }

        private VoiceAccountData ToVoiceAccountData(WelderiaMovMetadata metadata)
        {
            // Each url must be absolute, because new Uri(string) throws for relative or malformed
            // values.
            DownloadableFile ToDownloadableFile(string url) => new DownloadableFile(new Uri(url), "");

            var result = new VoiceAccountData
            {
                Identifier = Identifier,
                EngineId = "5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42",
                DisplayName = metadata.User,
                Age = "", // MOV server does not provide Voice Age
                Gender = "", // MOV server does not provide Voice Gender
                Locale = metadata.Locale,
                VoiceVersion = metadata.VoiceVersion,
                Expiry = metadata.Expire?.ToString() ?? string.Empty,
                Files = metadata.Urls.Select(ToDownloadableFile).ToList(),
                Sample = null
            };

            return result;
        }

        /// <summary>
        /// Simple object representing an account within the Welderia MOV system.
        /// This object contains the properties available over JSON from the
        /// endpoint, which are a subset of what <see cref="VoiceAccountData"/>
        /// holds.
        /// </summary>
        private class WelderiaMovMetadata
        {
            /// <summary>
            /// Gets or sets the product under which the voice will be used (should be "uwp")
            /// </summary>
            [JsonProperty(PropertyName = nameof(Product))]
            public string Product { get; set; }

            /// <summary>
            /// Gets or sets the version of the application where this source code is being used (should be 10.0.2)
            /// </summary>
            [JsonProperty(PropertyName = nameof(Version))]
            public string Version { get; set; }

            /// <summary>
            /// Gets or sets the product version
            /// </summary>
            [JsonProperty(PropertyName = nameof(ProdVer))]
            public string ProdVer { get; set; }

            [JsonProperty(PropertyName = nameof(Format))]
            public string Format { get; set; }

            [JsonProperty(PropertyName = nameof(Language))]
            public string Language { get; set; }

            [JsonProperty(PropertyName = nameof(Locale))]
            public string Locale { get; set; }

            [JsonProperty(PropertyName = nameof(Type))]
            public string Type { get; set; }

            [JsonProperty(PropertyName = nameof(VoiceVersion))]
            public string VoiceVersion { get; set; }

            [JsonProperty(PropertyName = nameof(Voice))]
            public string Voice { get; set; }

            /// <summary>
            /// Several JSON names differ from the property names, so these attributes carry the
            /// exact wire names.
            /// </summary>
            [JsonProperty(PropertyName = "VoiceID")]
            public int VoiceId { get; set; }

            [JsonProperty(PropertyName = nameof(User))]
            public string User { get; set; }

            [JsonProperty(PropertyName = "VoiceSDK")]
            public string VoiceSdk { get; set; }

            [JsonProperty(PropertyName = "GUID")]
            public string Id { get; set; }

            [JsonProperty(PropertyName = "expire")]
            public object Expire { get; set; }

            [JsonProperty(PropertyName = "size")]
            public int Size { get; set; }

            [JsonProperty(PropertyName = "url")]
            public IReadOnlyCollection<string> Urls { get; set; }
        }

        /// <summary>
        /// This is the shape of the server's error reply, used only after the voice-list parse has
        /// failed.
        /// </summary>
        private sealed class WelderiaMovError
        {
            [JsonProperty(PropertyName = "error")]
            public string Error { get; set; }
        }
    }
}
