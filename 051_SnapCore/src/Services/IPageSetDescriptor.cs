using System;
using System.Collections.Generic;
using Snap.Core.Common;

namespace Snap.Core.Services
{
    /// <summary>
    /// The .briteza file format defines:
    ///   { Unique Content id : { Content Version, File Format Version, Shipped(T/F), Timestamp }}
    ///   where content version is a 0-1000 tracked by our content team and file format version
    ///   is incremented when the zip file layout changes.  Can then have same set of content with different file formats which might be tricky...
    /// </summary>
    public interface IPageSetDescriptor : IEquatable<IPageSetDescriptor>
    {
        /// <summary>
        /// Which document within the .briteza file is the content we are interested in?
        /// </summary>
        string ContentIdentifier { get; }
        /// <summary>
        /// Which version of the content within the .briteza file is the one that we want?
        /// </summary>
        Version ContentVersion { get; }
        /// <summary>
        /// FriendlyName and Description can be changed through
        /// IUser.UpdatePageSetFriendlyNameAndDescription, which returns a new descriptor.
        /// </summary>
        string FriendlyName { get; }
        string Description { get; }
        string FilePath { get; }
        IEnumerable<GridDimensionInfo> PreferredGridDimensions { get; }
        /// <summary>
        /// GridDimension is the single current value, while PreferredGridDimensions lists
        /// candidates.
        /// </summary>
        GridDimension GridDimension { get; }
        Guid UniqueId { get; }
        /// <summary>
        /// SchemaVersion and ContentVersion vary independently, so the same content can appear
        /// under different schema versions.
        /// </summary>
        Version SchemaVersion { get; }
        /// <summary>
        /// Actual ASE pagesets store this info per page.  Our IPageSetDescriptors
        /// are specific to a page set so we store one language code per page set
        /// and enforce that all pages match the pageset descriptor language code
        /// on save/create.
        /// </summary>
        string IsoLanguageCode { get; }
        /// <summary>
        /// Held in UTC, so convert it before showing local time.
        /// </summary>
        DateTime TimestampUtc { get; }
    }
}
