namespace Snap.Core.Atlas.Interfaces.Internal
{
   /// <summary>
   /// A set of activities, shown as a folder.
   /// </summary>
   public interface IAtlasLibraryActivitySetDescriptor : IAtlasLibraryItemDescriptor
   {
   }
}
