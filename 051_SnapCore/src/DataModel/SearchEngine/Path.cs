/*
 * An ordered list of button links, optionally initialised from an existing sequence.
 */
using System.Collections.Generic;

namespace Snap.Core.DataModel.SearchEngine;

public class Path : List<ButtonLink>
{
    public Path()
    {
    }

    public Path(IEnumerable<ButtonLink> path)
        : base(path)
    {
    }
}
