namespace Snap.Core.Atlas.Services
{
   using System;
   using System.Threading;
   using System.Threading.Tasks;

   /// <summary>
   /// Builds the Atlas HTTP client providers; each sends the token the given function returns.
   /// </summary>
   public interface IAtlasServicesHttpClientProviderFactory
   {
      IAtlasSnapServicesHttpClientProvider CreateSnapServicesHttpClientProvider(Func<CancellationToken, Task<string>> getTokenAsync);

      IAtlasBmServicesHttpClientProvider CreateBmServicesHttpClientProvider(Func<CancellationToken, Task<string>> getTokenAsync);
   }
}
