/*
 * Builds URIs for an embedded YouTube player page and for YouTube's watch and oEmbed endpoints. It
 * drives the player by sending JavaScript snippets through a caller-supplied JavaScriptEvaluator,
 * and parses numeric replies as invariant-culture floats truncated to whole seconds. Web view
 * navigations are routed here: ytplayer URIs become callbacks on an IYouTubePlayerDelegate, and
 * http(s) links outside an allowed set go to the delegate to launch. Video details come from an
 * oEmbed JSON request plus a thumbnail download over one lazily created HttpClient.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Snap.Core.Common;
namespace Snap.Core.Utilities
{
	/// <summary>
	/// Read-only pair of title and thumbnail image; both null, as from default or the failure paths
	/// below, means no details were obtained.
	/// </summary>
	public readonly struct YouTubeVideoDetails
	{
		public string VideoTitle { get; }

		public IBritezaImage VideoThumbnail { get; }

		public YouTubeVideoDetails(string videoTitle, IBritezaImage videoThumbnail)
		{
			VideoTitle = videoTitle;
			VideoThumbnail = videoThumbnail;
		}
	}
	public class YouTubeJavaScriptResult
	{
		private YouTubeJavaScriptResult()
		{
		}

		private YouTubeJavaScriptResult(string result, string errorMessage)
		{
			Result = result;
			ErrorMessage = errorMessage;
		}

		/// <summary>
		/// Success depends only on a non-null Result, so an evaluator that returns error text
		/// alongside a result still counts as success.
		/// </summary>
		public bool Success => Result != null;
		public string Result { get; }
		public string ErrorMessage { get; }

		/// <summary>
		/// Awaits the evaluator with the script text and wraps its (result, error) tuple; every
		/// player snippet below goes through here.
		/// </summary>
		public static async System.Threading.Tasks.Task<YouTubeJavaScriptResult> FactoryResult(string jsToExecute, JavaScriptEvaluator javaScriptEvaluator)
		{
			(string result, string error) evaluatorResult = await javaScriptEvaluator?.Invoke(jsToExecute);
			return new YouTubeJavaScriptResult(evaluatorResult.result, evaluatorResult.error);
		}
	}
	public static class YouTubeHelper
	{

		private const string _oEmbedTitleKey = "title";
		private const string _oEmbedThumbnailUrlKey = "thumbnail_url";

		private static readonly Uri _baseUri = new Uri("https://downloads.example/Snap/EmbeddedYtPlayer/YTPlayerView-iframe-player.html");
		private static readonly Uri _youTubeUri = new Uri("http://www.youtube.com");
		private static readonly string _youTubeWatchVideoUriFormat = "https://www.youtube.com/watch?v={0}";
		private static readonly Uri _youTubeOEmbedUri = new Uri("https://www.youtube.com/oembed");

		private static HttpClient _httpClient;

		/// <summary>
		/// Adds only the parameters that apply: a non-blank id, a positive start, and an end that
		/// is positive and later than the unrounded start. Times are rounded to whole seconds, so
		/// ("abc", 12.6, 30) gives ?videoid=abc&amp;starttime=13&amp;endtime=30, while ("abc", 0,
		/// 0) gives just ?videoid=abc.
		/// </summary>
		public static Uri CreateUri(string videoId, float startTime, float endTime)
		{
			var builder = new UriBuilder(_baseUri);
			var query = HttpUtility.ParseQueryString(string.Empty);

			if(!string.IsNullOrWhiteSpace(videoId))
			{
				query.Add("videoid", videoId);
			}

			if(startTime > 0)
			{
				query.Add("starttime", ((int)Math.Round(startTime)).ToString());
			}

			if(endTime > 0 && endTime > startTime)
			{
				query.Add("endtime", ((int)Math.Round(endTime)).ToString());
			}

			if(query.Count > 0)
			{
				builder.Query = query.ToString();
			}

			return builder.Uri;
		}

		/// <summary>
		/// Created on first use and then reused for every oEmbed and thumbnail request.
		/// </summary>
		private static HttpClient HttpClient => _httpClient ?? (_httpClient = new HttpClient());
		public static Uri GetWatchUri(string videoId)
		{
			// buid the URL from the YouTube scheme
			if(string.IsNullOrWhiteSpace(videoId))
			{
				// if the provided id is empty return the YouTube scheme URL
				return _youTubeUri;
			}

			string youtubeWatchVideoUrl = string.Format(_youTubeWatchVideoUriFormat, videoId);

			// ensure it's a valid URI
			Uri uri;
			if(!Uri.TryCreate(youtubeWatchVideoUrl, UriKind.Absolute, out uri))
			{
				// if the provided id is not valid anymore return the YouTube scheme URL
				return _youTubeUri;
			}

			// return the valid YouTube URL
			return uri;
		}

		public static System.Threading.Tasks.Task<YouTubeJavaScriptResult> PlayVideo(JavaScriptEvaluator javaScriptEvaluator)
		{
			return YouTubeJavaScriptResult.FactoryResult("player.playVideo();", javaScriptEvaluator);
		}

		public static System.Threading.Tasks.Task<YouTubeJavaScriptResult> PauseVideo(JavaScriptEvaluator javaScriptEvaluator)
		{
			return YouTubeJavaScriptResult.FactoryResult("player.pauseVideo();", javaScriptEvaluator);
		}

		/// <summary>
		/// Returns null when the script fails or its text isn't a float; otherwise truncates, so
		/// "212.9" gives 212.
		/// </summary>
		public async static System.Threading.Tasks.Task<int?> GetDuration(JavaScriptEvaluator javaScriptEvaluator)
		{
			var result = await YouTubeJavaScriptResult.FactoryResult("player.getDuration();", javaScriptEvaluator);
			if(!result.Success)
			{
				return default;
			}

			if(float.TryParse(result.Result,
							  System.Globalization.NumberStyles.Float,
							  System.Globalization.CultureInfo.InvariantCulture,
							  out float parsedValue))
			{
				return (int)parsedValue;
			}
			return default;
		}


		/// <summary>
		/// Reads the whole-second position first and sends no seek if it is unavailable; at 40,
		/// jumping back 10 seeks to 30.
		/// </summary>
		public static async System.Threading.Tasks.Task JumpVideo(bool forward, int seconds, JavaScriptEvaluator javaScriptEvaluator)
		{
			var curTime = await GetCurrentTime(javaScriptEvaluator);
			if(!curTime.HasValue)
			{
				return;
			}

			int newTime = curTime.Value;

			if(forward)
			{
				newTime += seconds;
			}
			else
			{
				newTime -= seconds;
			}

			await SetVideoTime(newTime, javaScriptEvaluator);
		}

		public static System.Threading.Tasks.Task SetVideoTime(int startTime, JavaScriptEvaluator javaScriptEvaluator)
		{
			return javaScriptEvaluator?.Invoke($"player.seekTo({startTime}, true);");
		}

		public static string ParseVideoIdFromUrl(string url)
		{
			if(string.IsNullOrEmpty(url))
			{
				return default;
			}

			var regex = new Regex(_videoIdRegexPattern);
			var match = regex.Match(url);
			if(!match.Success)
			{
				return default;
			}

			return match.Groups[7].Value;
		}

		/// <summary>
		/// Returns true when the helper handled the URI itself: a ytplayer callback, or an http(s)
		/// link outside the allowed set that was passed to the delegate. It returns false, doing
		/// nothing, for the player page's own host, URLs matching the YouTube patterns, and every
		/// other scheme.
		/// </summary>
		public static bool HandleNavigation(Uri uri, IYouTubePlayerDelegate youTubePlayerDelegate)
		{
			if(uri.Scheme == "ytplayer")
			{
				OnYouTubeCallback(uri, youTubePlayerDelegate);
				return true;
			}

			if(uri.Scheme == "http" || uri.Scheme == "https")
			{
				if(HandleHttpNavigationToUrl(_baseUri, uri, youTubePlayerDelegate))
				{
					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Drops the duration part once playback reaches it: (125, 61) gives "1:01 / 2:05" but
		/// (125, 125) gives "2:05".
		/// </summary>
		public static string CurrentVideoTimeToString(float duration, float currentTime)
		{
			string durationText = TotalSecondsToString(duration);
			return TotalSecondsToString(currentTime) + (currentTime >= duration ? "" : " / " + durationText);
		}

		/// <summary>
		/// Hours appear only from one hour up: 3725 gives "1:02:05" and 65 gives "1:05".
		/// </summary>
		public static string TotalSecondsToString(float seconds)
		{
			TimeSpan time = TimeSpan.FromSeconds(seconds);
			if(time.Hours > 0)
			{
				return string.Format("{0}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
			}

			return string.Format("{0}:{1:D2}", time.Minutes, time.Seconds);
		}

		#region YouTubePlayerState enum string

		/// <summary>
		/// Player state codes as they arrive in onstatechange data; PlayerStateForString maps them.
		/// </summary>
		private const string _kYTPlayerStateUnstartedCode = "-1";
		private const string _kYTPlayerStateEndedCode = "0";
		private const string _kYTPlayerStatePlayingCode = "1";
		private const string _kYTPlayerStatePausedCode = "2";
		private const string _kYTPlayerStateBufferingCode = "3";
		private const string _kYTPlayerStateCuedCode = "5";
		private const string _kYTPlayerStateUnknownCode = "unknown";

		private const string _kYTPlayerCallbackOnReady = "onready";
		private const string _kYTPlayerCallbackOnStateChange = "onstatechange";
		private const string _kYTPlayerCallbackOnPlaybackQualityChange = "onplaybackqualitychange";
		private const string _kYTPlayerCallbackOnError = "onerror";
		private const string _kYTPlayerCallbackOnPlayTime = "onplaytime";
		private const string _kYTPlayerCallbackOnYouTubeIframeAPIReady = "onyoutubeiframeapiready";
		private const string _kYTPlayerCallbackOnYouTubeIframeAPIFailedToLoad = "onyoutubeiframeapifailedtoload";
		#endregion

		#region YouTubeScheme method names strings

		/// <summary>
		/// A case-insensitive match against a destination's AbsoluteUri counts as allowed in
		/// HandleHttpNavigationToUrl, so the delegate is not asked to launch it.
		/// </summary>
		private const string _kYTPlayerEmbedUrlRegexPattern = "^http(s)://(www.)youtube.com/embed/(.*)$";
		private const string _kYTPlayerAdUrlRegexPattern = "^http(s)://pubads.g.doubleclick.net/pagead/conversion/";
		private const string _kYTPlayerOAuthRegexPattern = "^http(s)://accounts.google.com/o/oauth2/(.*)$";
		private const string _kYTPlayerStaticProxyRegexPattern = "^https://content.googleapis.com/static/proxy.html(.*)$";
		private const string _kYTPlayerSyndicationRegexPattern = "^https://tpc.googlesyndication.com/sodar/(.*).html$";
		//https://regex101.com/r/6TzD5R/1/ matches lots of extra but has a good capture group for just the video id
		private const string _videoIdRegexPattern = @"^(((?:https?:)?\/\/)?((?:www|m)\.)?((?:youtube(-nocookie|kids)?\.com|youtu.be))(\/(?:[\w\-]+\?v=|embed\/|v\/|live\/|shorts\/)?))?([\w\-]+)(\S+)?$";
		#endregion
		/// <summary>
		/// Fetches oEmbed JSON for the watch URL and reads title and thumbnail_url when present. It
		/// then downloads the thumbnail bytes, and a non-empty download becomes a UserImage. Any
		/// exception from the request, status check, parsing or download is logged and yields
		/// details with both fields null.
		/// </summary>
		private async static System.Threading.Tasks.Task<YouTubeVideoDetails> GetVideoDetailsAsync(string videoId, ILogger logger)
		{
			if(string.IsNullOrWhiteSpace(videoId)) {
				return new YouTubeVideoDetails(null, null);
			}
			try
			{
				var requestUri = CreateOEmbedUri(videoId);
				string title = null;
				string thumbnailUrl = null;
				IBritezaImage thumbnailImage = null;
				using(var response = await HttpClient.GetAsync(requestUri))
				{
					response.EnsureSuccessStatusCode();
					var content = await response.Content.ReadAsStringAsync();

					JObject embedData = JsonConvert.DeserializeObject<JObject>(content);
					if(embedData.ContainsKey(_oEmbedTitleKey)) {
						title = embedData[_oEmbedTitleKey].ToString();
					}
					if(embedData.ContainsKey(_oEmbedThumbnailUrlKey)) {
						thumbnailUrl = embedData[_oEmbedThumbnailUrlKey].ToString();
					}
				}
				byte[] thumbnailArray = await HttpClient.GetByteArrayAsync(thumbnailUrl);

				if(thumbnailArray != null && thumbnailArray.Length > 0) {
					thumbnailImage = new UserImage(thumbnailArray);
				}

				return new YouTubeVideoDetails(title, thumbnailImage);
			} catch(Exception e) {
				logger.LogError(e, "Failure in GetVideoDetailsAsync");
				return new YouTubeVideoDetails(null, null);
			}
		}

		/// <summary>
		/// Runs the async fetch on the thread pool and blocks on Result, so its awaits don't need
		/// the caller's synchronization context. A blank id returns default, which has the same
		/// null fields as the failure result.
		/// </summary>
		public static YouTubeVideoDetails GetVideoDetails(string videoId, ILogger logger)
		{
			if(string.IsNullOrWhiteSpace(videoId)) {
				logger?.LogWarning("GetVideoDetails - videoId is null or empty, returning empty YouTubeVideoDetails");
				return default;
			}

			YouTubeVideoDetails returnVal;
			try
			{
				returnVal = System.Threading.Tasks.Task.Run(() => GetVideoDetailsAsync(videoId, logger)).Result;
			} catch(Exception e) {
				logger?.LogError(e, "Failure in GetVideoDetails");
				returnVal = new YouTubeVideoDetails(null, null);
			}

			return returnVal;
		}

		#region private methods

		private async static System.Threading.Tasks.Task<int?> GetCurrentTime(JavaScriptEvaluator javaScriptEvaluator)
		{
			var result = await YouTubeJavaScriptResult.FactoryResult("player.getCurrentTime();", javaScriptEvaluator);
			if(!result.Success)
			{
				return default;
			}

			if(float.TryParse(result.Result,
							  System.Globalization.NumberStyles.Float,
							  System.Globalization.CultureInfo.InvariantCulture,
							  out float parsedValue))
			{
				return (int)parsedValue;
			}
			return default;
		}

		#region navigation and callback handling
		/// <summary>
		/// Returns true, with no delegate call, when the destination has the player page's host
		/// (compared case-insensitively) or matches one of the five patterns. Any other URL goes to
		/// the delegate's OnYtPlayerLaunchUri and false is returned.
		/// </summary>
		private static bool HandleHttpNavigationToUrl(Uri originUrl, Uri destinationUrl, IYouTubePlayerDelegate youTubePlayerDelegate)
		{
			if(destinationUrl.Host.ToLower() == originUrl.Host.ToLower())
			{
				return true;
			}

			string[] youTubeSchemes = {
				_kYTPlayerEmbedUrlRegexPattern,
				_kYTPlayerAdUrlRegexPattern,
				_kYTPlayerOAuthRegexPattern,
				_kYTPlayerStaticProxyRegexPattern,
				_kYTPlayerSyndicationRegexPattern };

			foreach(string youTubeScheme in youTubeSchemes)
			{
				var youTubeSchemeRegexp = new Regex(youTubeScheme, RegexOptions.IgnoreCase);
				if(youTubeSchemeRegexp.IsMatch(destinationUrl.AbsoluteUri))
				{
					return true;
				}
			}

			if(youTubePlayerDelegate != null)
			{
				youTubePlayerDelegate.OnYtPlayerLaunchUri(destinationUrl);
			}
			return false;
		}

		private static void OnYouTubeCallback(Uri url, IYouTubePlayerDelegate youTubePlayerDelegate)
		{
			// Grab the part after the scheme: e.g. ytplayer://<method>?data=<data>
			string method = url.Host;
			string[] queryFragments = url.Query?.Split('=');
			string data = null;
			if(queryFragments.Length >= 2)
			{
				data = queryFragments[1];
			}

			if(method != null)
			{
				if(method == _kYTPlayerCallbackOnReady ||
				   method == _kYTPlayerCallbackOnYouTubeIframeAPIReady)
				{
					if(youTubePlayerDelegate != null)
					{
						youTubePlayerDelegate.OnYtPlayerReady();
					}
				}
				else if(method == _kYTPlayerCallbackOnStateChange)
				{
					if(youTubePlayerDelegate != null)
					{
						youTubePlayerDelegate.OnYtPlayerStateChanged(PlayerStateForString(data));
					}
				}
				else if(method == _kYTPlayerCallbackOnError)
				{
					if(youTubePlayerDelegate != null)
					{
						youTubePlayerDelegate.OnYtPlayerError(data);
					}
				}
				else if(method == _kYTPlayerCallbackOnPlayTime)
				{
					// Play time uses the same float parse and truncation as GetDuration; data that
					// doesn't parse sends nothing.
					if(float.TryParse(data,
									  System.Globalization.NumberStyles.Float,
									  System.Globalization.CultureInfo.InvariantCulture,
									  out float parsedPlayTime) && youTubePlayerDelegate != null)
					{
						youTubePlayerDelegate.OnYtPlayerPlayTimeChanged((int)parsedPlayTime);
					}
				}
			}
		}
		/// <summary>
		/// Matches the codes above exactly; null or any other value, such as "4", gives Unknown.
		/// </summary>
		private static YouTubePlayerState PlayerStateForString(string state)
		{
			if(state == _kYTPlayerStateUnstartedCode)
			{
				return YouTubePlayerState.Unstarted;
			}
			else if(state == _kYTPlayerStateEndedCode)
			{
				return YouTubePlayerState.Ended;
			}
			else if(state == _kYTPlayerStatePlayingCode)
			{
				return YouTubePlayerState.Playing;
			}
			else if(state == _kYTPlayerStatePausedCode)
			{
				return YouTubePlayerState.Paused;
			}
			else if(state == _kYTPlayerStateBufferingCode)
			{
				return YouTubePlayerState.Buffering;
			}
			else if(state == _kYTPlayerStateCuedCode)
			{
				return YouTubePlayerState.Cued;
			}

			return YouTubePlayerState.Unknown;
		}

		/// <summary>
		/// Builds the oEmbed request with the watch URL url-encoded as the url parameter plus
		/// format=json. A blank id throws ArgumentNullException, which GetVideoDetailsAsync avoids
		/// by checking the id first.
		/// </summary>
		private static Uri CreateOEmbedUri(string videoId)
		{
			if(string.IsNullOrWhiteSpace(videoId))
			{
				throw new ArgumentNullException(nameof(videoId));
			}

			var builder = new UriBuilder(_youTubeOEmbedUri);
			var query = HttpUtility.ParseQueryString(string.Empty);
			query["url"] = GetWatchUri(videoId).OriginalString;
			query["format"] = "json";

			builder.Query = query.ToString();

			return builder.Uri;
		}
		#endregion
		#endregion

	}
}
