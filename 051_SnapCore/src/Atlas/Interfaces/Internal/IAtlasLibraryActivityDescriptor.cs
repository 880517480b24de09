/*
 * Describes a library activity; a server update time newer than the offline copy's marks it for
 * download again.
 */
namespace Snap.Core.Atlas.Interfaces.Internal
{
   using System;

   public interface IAtlasLibraryActivityDescriptor : IAtlasLibraryItemDescriptor
   {
      DateTime LastUpdatedEst { get; }
   }
}
