/*
 * Gathers voices from several voice account clients and installs a voice through the client whose
 * Identifier equals the voice's Identifier. A failure from one client is logged at Information
 * level and does not stop the others: listing skips that client, and installing returns false.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SnapVoiceAccountCollection : IVoiceAccountCollection
    {
        private readonly IReadOnlyCollection<IVoiceAccountClient> _clients;

        /// <summary>
        /// Resolved from CoreIoc as a field initializer, before the constructor body runs.
        /// </summary>
        private readonly ILogger<SnapVoiceAccountCollection> _logger = CoreIoc.Provider.Resolve<ILogger<SnapVoiceAccountCollection>>();

        public SnapVoiceAccountCollection(IReadOnlyCollection<IVoiceAccountClient> clients)
        {
            _clients = clients ?? throw new ArgumentNullException(nameof(clients));
        }

        public async Task<IReadOnlyCollection<VoiceAccountData>> GetVoicesAsync(System.Threading.CancellationToken ct)
        {
            var collection = new List<VoiceAccountData>();
            // Clients are queried one after another, so the list follows client order. A
            // cancellation exception is caught like any other, so cancelling can yield a partial
            // list instead of throwing.
            foreach (var client in _clients)
            {
                try
                {
                    var voices = await client.GetVoicesAsync(ct);
                    collection.AddRange(voices);
                }
                catch (Exception e)
                {
                    _logger.LogInformation(e, $"Failed to get voices for client:{client}");
                }
            }
            return collection;
        }

        public async Task<bool> InstallVoiceAsync(VoiceAccountData voice, IOperationProgressCallback progressHandler)
        {
            // A null voice returns false before any client is consulted.
            if(voice == null)
            {
                return false;
            }
            
            // The first client whose Identifier equals the voice's wins; no match returns false.
            var client = _clients.FirstOrDefault(c => c.Identifier.Equals(voice.Identifier));
            if (client == null)
            {
                return false;
            }
            try
            {
                return await client.InstallVoiceAsync(voice, progressHandler);
            }
            catch(Exception e)
            {
                _logger.LogInformation(e, "Failed to install voice for client:" + client.Identifier);
                return false;
            }
        }
    }
}
