using System.Collections.Generic;

namespace Snap.Core.ContentGeneration;

/// <summary>
/// A path into the content tree: one data attribute per level, each naming the element (RootName)
/// and the attribute values it must have.
/// </summary>
public interface IAttributeCollection : IEnumerable<IDataAttribute>
{
}
