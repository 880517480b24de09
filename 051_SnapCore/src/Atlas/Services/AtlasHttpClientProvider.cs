/*
 * Builds the HTTP clients that talk to the two Atlas services, one provider for each service. Each
 * provider passes its own table of servers for Production, Staging and Test to the shared base.
 * The base maps the app's selected server to one of those three, and it follows later changes to
 * that selection and to the UI locale. Each client gets a token-adding handler, JSON Accept, a
 * User-Agent, an API key header and an Accept-Language header taken from the current culture.
 */
namespace Snap.Core.Atlas.Services
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Net.Http;
   using System.Net.Http.Headers;
   using System.Threading;
   using System.Threading.Tasks;
   using EntityModel;
   using Http;
   using Ioc;
   using Locale;
   using Microsoft.Extensions.Logging;
   using Snap.Core.Services;
   using WeakSubscription;

   public class AtlasSnapServicesHttpClientProvider : AtlasHttpClientProviderBase, IAtlasSnapServicesHttpClientProvider
   {
      /// <summary>
      /// The server table for this provider. The base selects one entry by AtlasServer.
      /// </summary>
      private static readonly IReadOnlyDictionary<AtlasServer, ServerInfo> _servers = new Dictionary<AtlasServer, ServerInfo>
      {
         { AtlasServer.Production, new ServerInfo(scheme: "https", host: "player.platform.example", port: 443) },
         { AtlasServer.Staging, new ServerInfo(scheme: "https", host: "stage-player.platform.example", port: 443) },
         { AtlasServer.Test, new ServerInfo(scheme: "https", host: "test-player.platform.example", port: 443) }
      };

      public AtlasSnapServicesHttpClientProvider(ILogger logger, IGlobalSettings globalSettings, Func<CancellationToken, Task<string>> getToken)
         : base(logger, globalSettings, _servers, getToken)
      {
      }
   }

   public class AtlasBmServicesHttpClientProvider : AtlasHttpClientProviderBase, IAtlasBmServicesHttpClientProvider
   {
      /// <summary>
      /// The same three environments as the other provider, but pointing at this service's hosts.
      /// </summary>
      private static readonly IReadOnlyDictionary<AtlasServer, ServerInfo> _servers = new Dictionary<AtlasServer, ServerInfo>
         {
            { AtlasServer.Production, new ServerInfo(scheme: "https", host: "library.platform.example", port: 443) },
            { AtlasServer.Staging, new ServerInfo(scheme: "https", host: "stage-library.platform.example", port: 443) },
            { AtlasServer.Test, new ServerInfo(scheme: "https", host: "test-library.platform.example", port: 443) }
         };

      public AtlasBmServicesHttpClientProvider(ILogger logger, IGlobalSettings globalSettings, Func<CancellationToken, Task<string>> getToken)
         : base(logger, globalSettings, _servers, getToken)
      {
      }
   }

   public abstract class AtlasHttpClientProviderBase : HttpClientProvider<AtlasServer>
   {
      /// <summary>
      /// The default request timeout, passed to the base. Upload clients do not use it.
      /// </summary>
      private const int SnapTimeoutInMs = 15000;
      private const string UserAgentSuffix = "snap";
      private readonly Func<CancellationToken, Task<string>> _getToken;
      private readonly IGlobalSettings _globalSettings;
      private IApplicationInfo _applicationInfo;
      private Localizer.LocaleChangedWeakSubscription _localeChangedWeakSubscription;
      private IDisposable _powerUserServerChangedEventSubscription;

      /// <summary>
      /// The initial server comes from the current global setting, mapped before the base is built.
      /// </summary>
      protected AtlasHttpClientProviderBase(ILogger logger, IGlobalSettings globalSettings, IReadOnlyDictionary<AtlasServer, ServerInfo> servers, Func<CancellationToken, Task<string>> getToken)
         : base(logger, SnapTimeoutInMs, servers, SnapServerToAtlasServer(logger, globalSettings.GetCurrentSnapServer()))
      {
         _globalSettings = globalSettings;
         _getToken = getToken;

         _localeChangedWeakSubscription = new Localizer.LocaleChangedWeakSubscription(OnLocaleChanged);

         // Listens for changes to the power-user server selection so that the active server is
         // switched at run time.
         _powerUserServerChangedEventSubscription = globalSettings.PowerUser.SafeWeakSubscribe<SnapServer>(nameof(PowerUserSettings.CurrentServer), OnCurrentServerChanged);
         // Applies the current culture to any clients that already exist when the provider is
         // built. OldLocale is left as default.
         OnLocaleChanged(this, new Localizer.LocaleChangedEventArgs { OldLocale = default, NewLocale = Strings.Culture?.Name });
      }

      private IApplicationInfo ApplicationInfo => _applicationInfo ?? (_applicationInfo = CoreIoc.Provider.Resolve<IApplicationInfo>());

      /// <summary>
      /// Drops both subscriptions before the base is disposed, so no locale or server change
      /// reaches a disposed provider.
      /// </summary>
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
         // Every request goes through AuthenticatedHttpClientHandler, which is given the token
         // delegate.
         var client = new HttpClient(new AuthenticatedHttpClientHandler(_getToken))
         {
            BaseAddress = baseAddress,
            Timeout = timeout,
         };
         client.DefaultRequestHeaders.Accept.Clear();
         client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
         // The User-Agent is a fixed prefix, then the "snap" suffix, then the application version.
         client.DefaultRequestHeaders.Add("User-Agent", $"{"com.zalreria"}.{UserAgentSuffix}/{ApplicationInfo.GetVersion()}");
         client.DefaultRequestHeaders.Add("x-api-key", new[] { "YOUR_API_KEY" });
         // Set last so that each new client starts with the culture in effect at creation.
         InitializeAcceptLanguageHeader(client);
         return client;
      }

      protected override HttpClient FactoryClient(bool isUploadClient)
      {
         var uriBuilder = new UriBuilder(
            ActiveServer.Scheme,
            ActiveServer.Host,
            ActiveServer.Port,
            ActiveServer.Path);

         // Upload clients never time out, because they get InfiniteTimeSpan. Other clients use the
         // base's Timeout, in milliseconds.
         return FactoryClient(uriBuilder.Uri, isUploadClient ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds(Timeout));
      }

      private void OnCurrentServerChanged(object sender, PropertyChangedEventArgs e)
      {
         // Ignores the event arguments and re-reads the current setting, then maps it the same way
         // the constructor did.
         SetServer(SnapServerToAtlasServer(Logger, _globalSettings.GetCurrentSnapServer()));
      }

      private void OnLocaleChanged(object sender, Localizer.LocaleChangedEventArgs localeChangedEventArgs)
      {
         // Only clients that already exist are updated; clients created later pick up the locale
         // in FactoryClient.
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
         // Clears the list first so that a locale change replaces the language rather than adding
         // a second one.
         client.DefaultRequestHeaders.AcceptLanguage.Clear();
         client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(Strings.Culture.Name));
      }

      /// <summary>
      /// Folds the many app server choices into three Atlas environments. For example, New_Test2
      /// and Localhost both map to Test, and Old_Staging maps to Staging.
      /// </summary>
      private static AtlasServer SnapServerToAtlasServer(ILogger logger, SnapServer snapServer)
      {
         switch (snapServer)
         {
            case SnapServer.New_Production:
            case SnapServer.Old_Production:
               return AtlasServer.Production;

            case SnapServer.New_Staging:
            case SnapServer.Old_Staging:
               return AtlasServer.Staging;

            case SnapServer.New_Test:
            case SnapServer.New_Test2:
            case SnapServer.Old_Test:
            case SnapServer.Old_Test2:
            case SnapServer.Localhost:
               return AtlasServer.Test;

            // Any value not listed is logged and falls back to Production rather than throwing.
            default:
               logger.LogError("Handling for SnapServer {SnapServer} is not defined.", snapServer);
               return AtlasServer.Production;
         }
      }
   }
}
