/*
 * Exposes a tree's contents, its matching sub-elements and checks for whether an attribute is
 * present.
 */
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration;

public interface IContentTree<out TData>
{
    IEnumerable<TData> GetSubElements(IAttributeCollection searchAttribs);

    bool HasAttribute(string key, string value = null, IAttributeCollection pathToElement = null);

    TData Contents { get; }
}
