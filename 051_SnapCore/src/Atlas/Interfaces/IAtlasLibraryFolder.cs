/*
 * Joins the item and folder descriptor interfaces, adding no members of its own.
 */
namespace Snap.Core.Atlas.Interfaces
{
   using Internal;

   public interface IAtlasLibraryFolder : IAtlasLibraryItem, IAtlasLibraryFolderDescriptor
   {
   }
}
