/*
 * Pairs a folder with the items it contains, as one immutable value.
 */
namespace Snap.Core.Atlas.Models
{
    using System.Collections.Generic;
    using Interfaces;

    public struct AtlasLibraryFolderInfo
    {
        public AtlasLibraryFolderInfo(IAtlasLibraryFolder folder, IEnumerable<IAtlasLibraryItem> contents)
        {
            Folder = folder;
            Contents = contents;
        }

        public IAtlasLibraryFolder Folder { get; }
        /// <summary>
        /// Kept as a plain IEnumerable, so if a lazy sequence is passed in, it is evaluated each
        /// time it is enumerated.
        /// </summary>
        public IEnumerable<IAtlasLibraryItem> Contents { get; }
    }
}
