namespace Snap.Core.Atlas.Interfaces.Internal
{
   using System;
   using System.Collections.Generic;
   using System.Threading;
   using System.Threading.Tasks;

   /// <summary>
   /// A source of the whole library's items (the server, or the local copy).
   /// </summary>
   public interface IAtlasLibraryItemDescriptorProvider
   {
      Task<IEnumerable<IAtlasLibraryItemDescriptor>> FetchAllContents(bool allowLoginPrompt, Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken);
   }
}
