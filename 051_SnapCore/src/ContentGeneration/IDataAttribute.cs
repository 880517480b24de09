/*
 * A string-to-string attribute dictionary that also carries a root name.
 */
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration;

public interface IDataAttribute : IDictionary<string, string>
{
    string RootName { get; set; }
}
