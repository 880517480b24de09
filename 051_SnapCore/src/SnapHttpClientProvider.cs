/*
 * Supplies HTTP clients for a fixed table of server environments, starting from the server in
 * global settings and switching whenever the power-user "CurrentServer" setting changes. Each
 * client built here gets its own authenticating message handler fed by the token callback, a JSON
 * Accept header, a User-Agent carrying the application version, and an Accept-Language header from
 * the current culture. Locale changes rewrite Accept-Language on whichever active and upload
 * clients exist, and the constructor runs that handler once itself. Both subscriptions are
 * released on disposal before the base class disposes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.EntityModel;
using Snap.Core.Http;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;

namespace Snap.Core
{
	public class SnapHttpClientProvider : HttpClientProvider<SnapServer>
	{
		/// <summary>
		/// Passed to the base as milliseconds; 120000 ms is two minutes.
		/// </summary>
		private const int _snapTimeoutInMs = 120000;

		/// <summary>
		/// Localhost is the only entry using plain http and a non-default port; every other
		/// environment is https on 443.
		/// </summary>
		private static readonly IReadOnlyDictionary<SnapServer, ServerInfo> _myZalreRiaServers =
			new Dictionary<SnapServer, ServerInfo>
			{
				{ SnapServer.New_Production, new ServerInfo("https", "services.vendor-portal.example", 443) },
				{ SnapServer.New_Staging, new ServerInfo("https", "staging-services.vendor-portal.example", 443) },
				{ SnapServer.New_Test, new ServerInfo("https", "test.services.vendor-portal.example", 443) },
				{ SnapServer.New_Test2, new ServerInfo("https", "test2.services.vendor-portal.example", 443) },
				{ SnapServer.Old_Production, new ServerInfo("https", "services-legacy.example", 443) },
				{ SnapServer.Old_Staging, new ServerInfo("https", "services-legacy-staging.example", 443) },
				{ SnapServer.Old_Test, new ServerInfo("https", "legacy-services-test.example", 443) },
				{ SnapServer.Old_Test2, new ServerInfo("https", "legacy-services-test2.example", 443) },
				{ SnapServer.Localhost, new ServerInfo("http", "localhost", 50367) }
			};

		private const string _userAgentSuffix = "snap";

		private readonly Func<CancellationToken, Task<string>> _getToken;
		private readonly IGlobalSettings _globalSettings;
		private IApplicationInfo _applicationInfo;

		/// <summary>
		/// Resolved from the container on first use rather than at construction, then cached in the
		/// field.
		/// </summary>
		private IApplicationInfo ApplicationInfo =>
			_applicationInfo ?? (_applicationInfo = CoreIoc.Provider.Resolve<IApplicationInfo>());

		private Localizer.LocaleChangedWeakSubscription _localeChangedWeakSubscription;
		private IDisposable _powerUserServerChangedEventSubscription;

		public SnapHttpClientProvider(ILogger logger, IGlobalSettings globalSettings, Func<CancellationToken, Task<string>> getToken)
			: base(
				logger,
				_snapTimeoutInMs,
				_myZalreRiaServers,
				globalSettings.GetCurrentSnapServer()
			)
		{
			_getToken = getToken;
			_globalSettings = globalSettings;

			_localeChangedWeakSubscription = new Localizer.LocaleChangedWeakSubscription(OnLocaleChanged);
			// Re-selects the server whenever the power-user "CurrentServer" property changes.
			_powerUserServerChangedEventSubscription = _globalSettings.PowerUser.SafeWeakSubscribe<SnapServer>("CurrentServer", OnPowerUserCurrentServerChanged);

			// Force the initialize of the accept language header
			OnLocaleChanged(this, new Localizer.LocaleChangedEventArgs { OldLocale = null, NewLocale = Strings.Culture?.Name });
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_localeChangedWeakSubscription?.Dispose();
				_localeChangedWeakSubscription = null;

				_powerUserServerChangedEventSubscription?.Dispose();
				_powerUserServerChangedEventSubscription = null;
			}

			base.Dispose(disposing);
		}

		protected override HttpClient FactoryClient(Uri baseAddress, TimeSpan timeout)
		{
			// A new handler is created per client, so clients never share authentication handler
			// state.
			var result = new HttpClient(FactoryHttpMessageHandler(_getToken)) { BaseAddress = baseAddress, Timeout = timeout };
			result.DefaultRequestHeaders.Accept.Clear();
			result.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			// With version "1.2.3" this sends "com.example.snap/1.2.3".
			result.DefaultRequestHeaders.Add("User-Agent", $"com.example.{_userAgentSuffix}/{ApplicationInfo.GetVersion()}");
			InitializeAcceptLanguageHeader(result);
			return result;
		}

		protected virtual HttpMessageHandler FactoryHttpMessageHandler(Func<CancellationToken, Task<string>> getToken)
		{
			// Initialize a new AuthenticatedHttpClientHandler for each HttpClient
			return new AuthenticatedHttpClientHandler(getToken);
		}

		private void OnPowerUserCurrentServerChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reads the setting again instead of using the event arguments, so the server set here
			// always matches global settings.
			SetServer(_globalSettings.GetCurrentSnapServer());
		}

		private void OnLocaleChanged(object sender, Localizer.LocaleChangedEventArgs localeChangedEventArgs)
		{
			// Either client may not exist yet, for instance when this runs from the constructor,
			// so each is updated only when present.
			if (_activeClient != null)
			{
				InitializeAcceptLanguageHeader(_activeClient);
			}

			if (_uploadActiveClient != null)
			{
				InitializeAcceptLanguageHeader(_uploadActiveClient);
			}
		}

		private static void InitializeAcceptLanguageHeader(HttpClient client)
		{
			// Cleared first so repeated locale changes replace the language rather than adding
			// another value.
			client.DefaultRequestHeaders.AcceptLanguage.Clear();
			client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(Strings.Culture.Name));
		}
	}
}
