/*
 * Pairs an enum value with settable string parameters.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration;

public interface IContentTagAttribute
{
    IEnumerable<string> AttributeParams { get; set; }
    Enum Enum { get; }
}
