namespace Snap.Core.Atlas.Services
{
   using Http;

   /// <summary>
   /// HTTP clients for the Atlas player service hosts.
   /// </summary>
   public interface IAtlasSnapServicesHttpClientProvider : IHttpClientProvider
   {
   }
}
