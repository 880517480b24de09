/*
 * Builds the voice account collection from two clients resolved from the CoreIoc container.
 */
using Snap.Core.Ioc;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.Tts
{
    public static class VoiceAccountCollectionProvider
    {
        public static IVoiceAccountCollection Factory()
        {
            // ToList resolves both clients at once, on every Factory call, before the collection
            // is built.
            return new SnapVoiceAccountCollection(CreateClients().ToList());
        }

        internal static IEnumerable<IVoiceAccountClient> CreateClients()
        {
            yield return CoreIoc.Provider.Resolve<IWelderiaMovClient>();
            yield return CoreIoc.Provider.Resolve<QuadaDorVoiceAccountClient>();
        }
    }
}
