/*
 * Defines a read-only, change-notifying list of Voice entries that can also be read, added and
 * removed by language string.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Snap.Core.EntityModel
{
    public interface IVoiceCollection : IReadOnlyList<Voice>, INotifyCollectionChanged
    {
        Voice this[string language] { get; }

        bool Add(string language, Voice voice);

        bool Remove(string language);

        Voice FactoryEmptyVoice();
    }
}
