namespace Snap.Core.Atlas.Services
{
   using Http;

   /// <summary>
   /// HTTP clients for the Atlas library service hosts.
   /// </summary>
   public interface IAtlasBmServicesHttpClientProvider : IHttpClientProvider
   {
   }
}
