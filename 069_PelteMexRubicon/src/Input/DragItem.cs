using System;
using PelteMex.Rubicon.Container;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Plain data carrier for a dragged asset. Nothing is validated, so any property may be null.
    /// </summary>
    public class DragItem
    {
        /// <summary>
        /// Gets or sets the unique identifier for the dragged asset.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the type (EXO) of the dragged asset.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the name / title of the dragged asset.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the source of the dragged asset.
        /// </summary>
        /// <example>
        /// mp, gf, std
        /// </example>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the binary data (image) of the dragged asset.
        /// </summary>
        public Byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the direct URL of the dragged asset.
        /// </summary>
        public String Url { get; set; }

        /// <summary>
        /// Gets or sets the URL of the thumbnail image (CRI) of the dragged asset.
        /// </summary>
        public String ThumbnailUrl { get; set; }
    }
}
