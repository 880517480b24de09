/*
 * Declares an ElevenLabs credentials store, extending ICredentialsStore, whose read, write and
 * remove calls report success as a bool and which raises CredentialsChanged.
 */
using System;
using Briteza.Tts.ElevenLabs;
using Snap.Services.TobiiCloud;
using Snap.Core.Services;

namespace Snap.Core.Tts
{
    public interface IElevenLabsCredentialsStore : ICredentialsStore
    {
        string Identifier { get; }

        event EventHandler<ElevenLabsCredentialsChangedEventArgs> CredentialsChanged;

        bool TryReadCredentials(out Credentials credentials);

        bool TryWriteCredentials(Credentials credentials);

        bool TryRemoveCredentials();
    }
}
