using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// One level of a content tree path: the element name and the attribute values to match.
    /// </summary>
    public class SnapDataAttribute : Dictionary<string, string>, IDataAttribute
    {
        public SnapDataAttribute(string rootName)
        {
            RootName = rootName;
        }

        public string RootName { get; set; }
    }
}
