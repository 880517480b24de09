/*
 * Inflectors sit in named groups, and the collection is a list of those groups with lookups from
 * inflector to group and from name to inflector, plus one flat sequence of all inflectors.
 */
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
    public interface IInflectorGroup : IReadOnlyList<IInflector>
    {
        string Name { get; }
    }

    public interface IInflectorCollection : IReadOnlyList<IInflectorGroup>
    {
        IReadOnlyDictionary<IInflector, IInflectorGroup> GroupForInflector { get; }
        IReadOnlyDictionary<string, IInflector> InflectorForName { get; }
        IEnumerable<IInflector> Inflectors { get; }
    }
}
