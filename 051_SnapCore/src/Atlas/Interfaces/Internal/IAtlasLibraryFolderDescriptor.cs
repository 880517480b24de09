/*
 * A library folder item that also carries its parent folder's name.
 */
namespace Snap.Core.Atlas.Interfaces.Internal
{
   public interface IAtlasLibraryFolderDescriptor : IAtlasLibraryItemDescriptor
   {
      string ParentFolderName { get; }
   }
}
